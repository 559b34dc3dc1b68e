/*
 * Holds the agent's shared services: two logs, the startup settings, and the registry and page
 * checks used around a session. The activity log is plain text appended line by line. The capture
 * log is one XML document whose writer is created by WriteCaptureFile with iFirstCall set to 1,
 * which must come before any other capture write. That writer is closed only by QuitWebAgent,
 * which then ends the process. Every capture step is written under a lock on the writer, so the
 * main thread and the dialog helper threads can log at the same time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Win32;

namespace WebEcs
{
    public class WebEcsBase
    {
        public string sUsername, sPassword;
        public XmlWriter XmlCaptureWriter;
        /// <summary>
        /// Static, so every instance shares it; LoadStartupScript must fill it before any WebScript
        /// is built.
        /// </summary>
        public static Dictionary<string, string> startupScript = new Dictionary<string, string>();
        bool bIs64BitOs;

        public void WriteActivityFile(string sMessage)
        {
            lock (this)
            {
                File.AppendAllText("WebEcsActivity.log", DateTime.Now.ToString("s") + " " + sMessage + Environment.NewLine);
            }
        }

        public void WriteCaptureFile(string sMessage, int iFirstCall)
        {
            if (iFirstCall == 1)
            {
                XmlCaptureWriter = XmlWriter.Create("WebEcsCapture.xml", new XmlWriterSettings { Indent = true });
                XmlCaptureWriter.WriteStartElement("WebEcsCapture");
            }
            WriteCaptureStep(XmlCaptureWriter, sMessage);
        }

        // Shared with IeDriver and the helper threads.
        internal static void WriteCaptureStep(XmlWriter xmlWriter, string sMessage)
        {
            lock (xmlWriter)
            {
                xmlWriter.WriteStartElement("Step");
                xmlWriter.WriteAttributeString("Time", DateTime.Now.ToString("s"));
                xmlWriter.WriteString(sMessage);
                xmlWriter.WriteEndElement();
                // Flushing after each step keeps the file current if the process ends without
                // QuitWebAgent, though the root element is then left open.
                xmlWriter.Flush();
            }
        }

        public void WriteBothLogs(string sMessage)
        {
            WriteActivityFile(sMessage);
            WriteCaptureFile(sMessage, 0);
        }

        public void WriteExceptionError(string sMessage, Exception e)
        {
            WriteBothLogs(sMessage + ": " + e.Message);
        }

        public void LoadStartupScript()
        {
            foreach (string sLine in File.ReadAllLines("StartupScript.txt"))
            {
                // Splits at the first '=' only, so 'a=b=c' gives key a and value 'b=c'. Lines with
                // no '=', or that start with one, are skipped, and a repeated key keeps its last
                // value.
                int iEquals = sLine.IndexOf('=');
                if (iEquals > 0)
                {
                    startupScript[sLine.Substring(0, iEquals).Trim()] = sLine.Substring(iEquals + 1).Trim();
                }
            }
        }

        public void InitializeOsSpecifics()
        {
            // DisableIePopupBlocker reads this flag, so this must run before it.
            bIs64BitOs = Environment.Is64BitOperatingSystem;
            WriteCaptureFile("Operating system " + Environment.OSVersion + (bIs64BitOs ? " 64 bit" : " 32 bit"), 0);
        }

        // IE's first run page would stop the agent.
        public void InitializeIeSpecifics()
        {
            SetRegistryValue(RegistryView.Default, @"Software\Microsoft\Internet Explorer\Main", "DisableFirstRunCustomize", 1);
        }

        public void SetWebsiteAsTrustedSiteInRegistry(string sHost, string sDomain)
        {
            // Host h and domain d give a key ending in Domains\d\h.
            string sKey = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains\" + sDomain + @"\" + sHost;
            // 2 is the Trusted sites zone.
            SetRegistryValue(RegistryView.Default, sKey, "http", 2);
            SetRegistryValue(RegistryView.Default, sKey, "https", 2);
        }

        public void DisableIePopupBlocker()
        {
            string sKey = @"Software\Microsoft\Internet Explorer\New Windows";
            // Always written to the 32-bit registry view, and also to the 64-bit view on 64-bit
            // Windows.
            SetRegistryValue(RegistryView.Registry32, sKey, "PopupMgr", "no");
            if (bIs64BitOs)
            {
                SetRegistryValue(RegistryView.Registry64, sKey, "PopupMgr", "no");
            }
        }

        static void SetRegistryValue(RegistryView view, string sKey, string sName, object value)
        {
            // CreateSubKey opens the key or creates the missing parts of its path, always under
            // HKEY_CURRENT_USER.
            RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, view).CreateSubKey(sKey).SetValue(sName, value);
        }

        public void CheckIfAndMakeIeVisible(IeDriver ieDriver)
        {
            if (!ieDriver.ie.Visible)
            {
                ieDriver.ie.Visible = true;
            }
        }

        public void CheckForIe7SecurityCertificateError(IeDriver ieDriver)
        {
            // Clicking overridelink on that page, then waiting, goes on to the site.
            if (ieDriver.GetLocationName().Equals("Certificate Error: Navigation Blocked"))
            {
                WriteBothLogs("IE7 security certificate error, continuing to website");
                ieDriver.ClickElementById("overridelink", true);
            }
        }

        public bool CheckForUrlNotRetrievedError(IeDriver ieDriver, string sUrl)
        {
            if (ieDriver.GetLocationName().Equals("Internet Explorer cannot display the webpage"))
            {
                WriteBothLogs("URL '" + sUrl + "' was not retrieved");
                return true;
            }
            return false;
        }

        public void QuitWebAgent(string sAgentName)
        {
            WriteBothLogs(sAgentName + " Web ECS Finished");
            // Held until the process ends: no thread writes after the close.
            lock (XmlCaptureWriter)
            {
                XmlCaptureWriter.WriteEndElement();
                XmlCaptureWriter.Close();
                Environment.Exit(0);
            }
        }
    }
}
