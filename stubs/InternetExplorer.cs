// Stand-in for Internet Explorer's automation objects (SHDocVw, mshtml): the members that IeDriver
// calls, over HTTP, with IE's file dialog and alert() boxes opened through the User32 stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using AutoDialog;
using mshtml;

namespace SHDocVw
{
    public class InternetExplorer
    {
        public bool Visible, Busy;
        public string LocationName, LocationURL;
        public object Document;
        HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });

        public void Navigate(string sUrl, ref object oFlags, ref object oTarget, ref object oPost, ref object oHeaders)
        {
            // This stub ignores the four ref arguments and loads synchronously, so Busy is already
            // false when it returns, unlike IE, where navigation runs asynchronously.
            Load(new Uri(sUrl), null);
        }

        internal void Load(Uri uri, HttpContent postContent)
        {
            Busy = true;
            // On a failed request this stub builds a page that has only IE's error title, where IE
            // shows its own error page.
            string sHtml = "<title>Internet Explorer cannot display the webpage</title>";
            try
            {
                HttpResponseMessage response = (postContent == null ? client.GetAsync(uri) : client.PostAsync(uri, postContent)).Result;
                sHtml = response.Content.ReadAsStringAsync().Result;
                uri = response.RequestMessage.RequestUri;
            }
            catch (AggregateException)
            {
            }
            Document = new HTMLDocument(this, sHtml);
            LocationName = WebUtility.HtmlDecode(Regex.Match(sHtml, "<title>(.*?)</title>").Groups[1].Value);
            LocationURL = uri.ToString();
            Busy = false;
            if (sHtml.Contains("alert("))
            {
                User32.ShowDialog("Message from webpage", "OK", false);
            }
        }
    }
}

namespace mshtml
{
    public interface IHTMLElement
    {
        string id { get; }
        string innerText { get; }
        void click();
    }

    public interface IHTMLInputElement
    {
        string value { get; set; }
        string type { get; }
    }

    public class HTMLDocument
    {
        public IHTMLElement body;
        SHDocVw.InternetExplorer ie;
        string sForm;
        List<HTMLElement> inputs = new List<HTMLElement>();

        internal HTMLDocument(SHDocVw.InternetExplorer ie, string sHtml)
        {
            this.ie = ie;
            sForm = Regex.Match(sHtml, "<form[^>]*>").Value;
            foreach (Match input in Regex.Matches(sHtml, "<input[^>]*>"))
            {
                inputs.Add(new HTMLElement { document = this, id = Attribute(input.Value, "id"), name = Attribute(input.Value, "name"),
                    type = Attribute(input.Value, "type"), value = Attribute(input.Value, "value") ?? "" });
            }
            body = new HTMLElement { innerText = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(sHtml, "<(script|title)>.*?</\\1>", ""), "<[^>]*>", " ")) };
        }

        public IHTMLElement getElementById(string sId)
        {
            // This stub searches only input elements, while mshtml's getElementById looks at every
            // element.
            return inputs.Find(e => e.id == sId);
        }

        public IEnumerable<IHTMLElement> getElementsByName(string sName)
        {
            return inputs.FindAll(e => e.name == sName);
        }

        public IEnumerable<IHTMLElement> getElementsByTagName(string sTag)
        {
            // This stub returns all inputs when the tag is 'input' and nothing for any other tag,
            // unlike mshtml, which returns the elements that have that tag.
            return inputs.FindAll(e => sTag == "input");
        }

        internal void Submit(HTMLElement button)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            MultipartFormDataContent multipart = new MultipartFormDataContent();
            foreach (HTMLElement e in inputs)
            {
                if (e.type == "file")
                {
                    multipart.Add(new ByteArrayContent(File.ReadAllBytes(e.value)), e.name, Path.GetFileName(e.value));
                }
                else if (e.name != null && (e.type == "checkbox" ? e.bChecked : e.type != "submit" || e == button))
                {
                    fields[e.name] = e.value;
                    multipart.Add(new StringContent(e.value), e.name);
                }
            }
            ie.Load(new Uri(new Uri(ie.LocationURL), Attribute(sForm, "action")), sForm.Contains("multipart") ? multipart : (HttpContent)new FormUrlEncodedContent(fields));
        }

        static string Attribute(string sTag, string sName)
        {
            Match match = Regex.Match(sTag, "\\s" + sName + "=\"([^\"]*)\"");
            return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value) : null;
        }
    }

    public class HTMLElement : IHTMLElement, IHTMLInputElement
    {
        public string id { get; set; }
        public string innerText { get; set; }
        public string value { get; set; }
        public string type { get; set; }
        internal string name;
        internal bool bChecked;
        internal HTMLDocument document;

        public void click()
        {
            if (type == "checkbox")
            {
                bChecked = !bChecked;
            }
            else if (type == "file")
            {
                value = User32.ShowDialog("Choose File to Upload", "&Open", true);
            }
            else if (type == "submit")
            {
                document.Submit(this);
            }
        }
    }
}
