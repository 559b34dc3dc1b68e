/*
 * Drives one Internet Explorer instance: navigating, filling inputs and clicking elements found by
 * name, id or tag in the current document. Each click or navigation can wait until the browser is
 * idle and then record the loaded page as a step in the capture log. InitializeCaptureLog must be
 * called first, because a waiting call writes through that writer and locks on it.
 */
using System.Threading;
using System.Xml;
using mshtml;
using SHDocVw;

namespace WebEcs
{
    public class IeDriver
    {
        public InternetExplorer ie = new InternetExplorer();
        XmlWriter xmlCaptureWriter;

        public void InitializeCaptureLog(XmlWriter xmlWriter)
        {
            xmlCaptureWriter = xmlWriter;
        }

        public void NavigateToUrl(string sUrl, bool bWait = false)
        {
            object oEmpty = null;
            ie.Navigate(sUrl, ref oEmpty, ref oEmpty, ref oEmpty, ref oEmpty);
            WaitForPage(bWait);
        }

        public string GetLocationName()
        {
            return ie.LocationName;
        }

        public void SetEditBoxValue(string sName, string sValue)
        {
            // Sets every element that shares the name, and does nothing when none match.
            foreach (IHTMLInputElement input in Document().getElementsByName(sName))
            {
                input.value = sValue;
            }
        }

        public void SetEditBoxValueById(string sId, string sValue)
        {
            IHTMLInputElement input = (IHTMLInputElement)Document().getElementById(sId);
            // IE lets no program set a file input; clicking it opens the file dialog.
            if (input.type == "file")
            {
                ((IHTMLElement)input).click();
            }
            else
            {
                input.value = sValue;
            }
        }

        public void ClickCheckbox(string sName, bool bWait)
        {
            foreach (IHTMLElement element in Document().getElementsByName(sName))
            {
                element.click();
            }
            WaitForPage(bWait);
        }

        public void ClickElementById(string sId, bool bWait)
        {
            Document().getElementById(sId).click();
            WaitForPage(bWait);
        }

        public void ClickButtonById(string sId, bool bWait)
        {
            // Looks only at input elements and clicks the first one whose id matches; when none
            // match, nothing is clicked but the wait still runs.
            foreach (IHTMLElement element in Document().getElementsByTagName("input"))
            {
                if (element.id == sId)
                {
                    element.click();
                    break;
                }
            }
            WaitForPage(bWait);
        }

        public bool CheckPageForMessage(string sMessage)
        {
            // A plain substring test on the body's text, so it is case-sensitive and ignores
            // markup.
            return Document().body.innerText.Contains(sMessage);
        }

        HTMLDocument Document()
        {
            return (HTMLDocument)ie.Document;
        }

        void WaitForPage(bool bWait)
        {
            if (bWait)
            {
                // Polls Busy every 100 ms with no timeout.
                while (ie.Busy)
                {
                    Thread.Sleep(100);
                }
                WebEcsBase.WriteCaptureStep(xmlCaptureWriter, "Page loaded '" + ie.LocationName + "' " + ie.LocationURL);
            }
        }
    }
}
