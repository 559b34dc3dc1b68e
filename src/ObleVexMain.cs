/*
 * Drives a browser through a fixed sequence: log in to a website, open its upload page, submit
 * each file in a local folder, then go back to the start URL, logging every step to activity and
 * capture files. The constructor runs the whole session. It builds the script settings, prepares
 * registry and browser state, creates the driver and its helpers, then calls the step methods.
 * Each step runs only when the one before returned true, except logout, which follows any
 * successful login. The driver and script objects are shared fields that every step reads, and
 * QuitWebAgent ends the constructor after the steps.
 */
using System;
using System.IO;
using System.Threading;
using AutoDialog;

namespace WebEcs
{
    public class ObleVexMain : WebEcsBase
    {
        /// <summary>
        /// Created in the constructor before any step method runs; every step calls through it, so
        /// a step called earlier would fail on a null field.
        /// </summary>
        public IeDriver ieDriver;
        public WebScript webScript;
        public AutoIePopUp autoIePopUp;
        public CheckForUserAbort checkUserAbort;
        
        /// <summary>
        /// Keeps the main thread in a single-threaded apartment; because the whole session runs
        /// inside the constructor, the program ends once it returns.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            new ObleVexMain();
        }
        
        public ObleVexMain()
        {
            WriteActivityFile("ObleVex Web ECS Started");
            WriteCaptureFile("ObleVex Web ECS Started", 1);
            
            // Username / Password are hard coded
            sUsername = "YOUR_USERNAME";
            sPassword = "YOUR_PASSWORD";
            
            // load startup script file beginning at Websites Start Page
            LoadStartupScript();
            
            // initialize web script objects and web automation objects
            WriteCaptureFile("Initializing Web Script", 0);
            // Supplies every URL, page title, element ID and the upload folder used below, so it
            // must exist before the folder check and the registry calls that read it.
            webScript = new WebScript();
            
            // check if upload directory exists, if not create it
            if (!Directory.Exists(webScript.sUploadDirectory))
            {
                // Created so the file listing in UploadTaltevanReport does not throw on a first
                // run.
                Directory.CreateDirectory(webScript.sUploadDirectory);
            }
            
            // setup the operating systems
            InitializeOsSpecifics();
            // Both setup calls come before the driver is created, so the driver starts against the
            // prepared settings.
            InitializeIeSpecifics();
            
            // Set the url being accessed as a trusted URL in the registry
            SetWebsiteAsTrustedSiteInRegistry(webScript.sHost, webScript.sDomain);
            
            // disable IE popup blocker in 32 bit and 64 bit registry
            DisableIePopupBlocker();

            // Instantiate the IE driver and automation objects
            WriteCaptureFile("Initializing IE driver", 0);
            // The driver is given the same XML capture writer so its own entries land in this
            // run's capture log.
            ieDriver = new IeDriver();
            ieDriver.InitializeCaptureLog(XmlCaptureWriter);
            CheckIfAndMakeIeVisible(ieDriver);
            // Both helpers take this instance and the driver, which is why they are built only
            // after the driver exists.
            autoIePopUp = new AutoIePopUp(this, ieDriver);
            checkUserAbort = new CheckForUserAbort(this, ieDriver);
            
            // A failed check at any level skips the deeper steps; for example, when the upload
            // page title does not match, no files are sent but logout still runs because login
            // succeeded.
            if (NavigateToWebsiteLogin())
            {
                if (LoginToWebsite())
                {
                    if (NavigateToUploadPage())
                    {
                        UploadTaltevanReport();
                    }
                    LogoutFromWebsite();
                }
            }
            QuitWebAgent("ObleVex");
        }
        
        /// <summary>
        /// Succeeds only when the page reached has exactly the expected login title. An unreachable
        /// URL, a different title or any exception is logged and yields false, which stops the
        /// whole session before login.
        /// </summary>
        public bool NavigateToWebsiteLogin()
        {
            try
            {
                WriteActivityFile("Navigating to URL " + webScript.sUrl);
                WriteCaptureFile("Navigating to URL " + webScript.sUrl, 0);
                ieDriver.NavigateToUrl(webScript.sUrl, true);
                // Fixed pauses, one here and one before the title read, give the page at least two
                // seconds to settle.
                Thread.Sleep(1000);
                
                CheckForIe7SecurityCertificateError(ieDriver);
                // A true result means the URL could not be retrieved, so the method returns before
                // the title is read.
                if (CheckForUrlNotRetrievedError(ieDriver, webScript.sUrl))
                {
                    return false;
                }
                
                Thread.Sleep(1000);
                // The page title is the only proof of where the browser is; string.Equals is
                // ordinal and case-sensitive, so "Login" and "login" do not match.
                string sTitleLogin = ieDriver.GetLocationName();

                //check if login page is the 1st expected page
                if (sTitleLogin.Equals(webScript.sLoginPageTitle))
                {
                    WriteCaptureFile("Successfully navigated to " + sTitleLogin, 0);
                    return true;
                }
                else
                {
                    WriteCaptureFile("Navigated to " + sTitleLogin, 0);
                    return false;
                }
            }
            catch (Exception e)
            {
                WriteExceptionError("Cannot access '" + webScript.sUrl + "' ", e);
                return false;
            }
        }

        /// <summary>
        /// Fills the two edit boxes, ticks the agree box and clicks the login element, then waits
        /// two seconds. It treats login as successful only when the resulting title equals the
        /// expected main page title. Any exception is logged and returns false.
        /// </summary>
        public bool LoginToWebsite()
        {
            try
            {
                WriteActivityFile("Logging in to Taltevan Health website");
                
                //set username
                WriteCaptureFile("Setting login edit box '" + webScript.sUsernameEditBox
                          + "' with username '" + sUsername + "'", 0);
                ieDriver.SetEditBoxValue(webScript.sUsernameEditBox, sUsername);
                
                //set password
                WriteCaptureFile("Setting password edit box '" + webScript.sPasswordEditBox
                          + "' with password '********'", 0);
                ieDriver.SetEditBoxValue(webScript.sPasswordEditBox, sPassword);

                //set checkbox
                WriteCaptureFile("Checking Agree CheckBox'" + webScript.sAgreeCheckBox
                         + "' to login to website", 0);
                ieDriver.ClickCheckbox(webScript.sAgreeCheckBox, false);
                
                //click login button
                WriteCaptureFile("Clicking button by Element Id'" + webScript.sLoginElementID + "' to login to website", 0);
                ieDriver.ClickElementById(webScript.sLoginElementID, true);
                Thread.Sleep(2000);
                
                //check if main page loaded
                string sTitleMain = ieDriver.GetLocationName();
                WriteCaptureFile("Page after login " + sTitleMain, 0);
                if (sTitleMain.Equals(webScript.sMainPageTitle))
                {
                    WriteActivityFile("Login was successful, loaded main page " + webScript.sMainPageTitle);
                    WriteCaptureFile("Login was successful, loaded main page " + webScript.sMainPageTitle, 0);
                    return true;
                }
                else
                {
                    WriteActivityFile("Login failed");
                    WriteCaptureFile("Login failed", 0);
                    return false;
                }
            }
            catch (Exception e)
            {
                WriteExceptionError("Cannot login to website", e);
                return false;
            }
        }
        
        /// <summary>
        /// Loads the upload page by direct URL after login and confirms it by exact title match; a
        /// mismatch or exception returns false, so no upload is attempted.
        /// </summary>
        public bool NavigateToUploadPage()
        {
            try
            {
                WriteActivityFile("Navigating to file upload page '" + webScript.sUploadPageUrl + "'");
                WriteCaptureFile("Navigating to file upload page '" + webScript.sUploadPageUrl + "'", 0);
                ieDriver.NavigateToUrl(webScript.sUploadPageUrl, true);
                Thread.Sleep(1000);
                
                string sTitleUpload = ieDriver.GetLocationName();
                WriteCaptureFile("Page navigated to " + sTitleUpload, 0);
                
                if (sTitleUpload.Equals(webScript.sUploadPageTitle))
                {
                    WriteActivityFile("Successfully loaded Claims File Upload page " + webScript.sUploadPageTitle);
                    WriteCaptureFile("Successfully loaded Claims File Upload page " +
                              webScript.sUploadPageTitle , 0);
                    return true;
                }
                else
                {
                    WriteActivityFile("Claims File Upload page " + webScript.sUploadPageTitle + " failed to load");
                    WriteCaptureFile("Claims File Upload page " + webScript.sUploadPageTitle +
                              " failed to load", 0);
                    return false;
                }
            }
            catch (Exception e)
            {
                WriteExceptionError("Cannot navigate to claims file upload page", e);
                return false;
            }
        }
        
        /// <summary>
        /// Sends each file found in the upload folder, one at a time, and deletes a file once the
        /// page shows the expected success message. An empty folder skips the loop and still
        /// returns true. Files that show no message are kept, and the loop moves on. An exception
        /// ends the loop and returns false, and files uploaded before it are already deleted.
        /// </summary>
        public bool UploadTaltevanReport()
        {
            try
            {
                int successCount = 0;

                //Get the Files that need to be uploaded
                DirectoryInfo dirInfo = new DirectoryInfo(webScript.sUploadDirectory);
                // "*.*" takes every file in the folder itself, not in subfolders.
                FileInfo[] files = dirInfo.GetFiles("*.*");
                foreach (FileInfo file in files)
                {
                    string filename = file.FullName;
                    WriteActivityFile("Attempting to upload file '" + filename + "'");
                    WriteCaptureFile("Attempting to upload file '" + filename + "'", 0);

                    // Automate windows dialog to upload the desired file name
                    Thread.Sleep(1000);
                    // Built with the full path before the edit box is set, so the dialog
                    // automation is already running when the path is entered.
                    AutoFileUpload autoUploadFile = new AutoFileUpload(this, ieDriver, filename);
                    
                    //set the edit box to file to upload
                    WriteCaptureFile("Setting edit box value by ID'" + webScript.sUploadFileEditBoxId + "' with upload file '" + filename + "'", 0);
                    ieDriver.SetEditBoxValueById(webScript.sUploadFileEditBoxId, filename);
                    
                    Thread.Sleep(1000);
                    // Waits up to 30 seconds for the file dialog automation to finish before the
                    // upload button is pressed.
                    autoUploadFile.WaitForFileUpload(30);
                    
                    Thread.Sleep(1000);
                    //click upload button
                    WriteCaptureFile("Clicking UPLOAD button" + webScript.sUploadFileButtonId + "' to upload file", 0);
                    ieDriver.ClickButtonById(webScript.sUploadFileButtonId, true);
                    
                    // Each file costs at least eight seconds of fixed sleeps, nine when it
                    // succeeds; for example, three successful files spend at least 27 seconds
                    // sleeping, plus any dialog wait.
                    Thread.Sleep(5000);
                    if (ieDriver.CheckPageForMessage(webScript.sUploadSuccessMessage))
                    {
                        WriteActivityFile("File '" + filename + "' was successfully uploaded");
                        WriteCaptureFile("File '" + filename + "' was successfully uploaded", 0);
                        successCount++;
                        Thread.Sleep(1000);
                        
                        WriteActivityFile("Deleting '" + filename + "' from Norrimex upload folder");
                        WriteCaptureFile("Deleting '" + filename + "' from Norrimex upload folder", 0);
                        // Deleting only after the success message keeps unconfirmed files in the
                        // folder for the next run.
                        file.Delete();
                    }
                    else
                    {
                        WriteCaptureFile("File upload may not have been successful", 0);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                WriteExceptionError("Could not upload file via post", e);
                return false;
            }
        }
        
        /// <summary>
        /// Logging out here means navigating back to the start URL, with no element clicked. It
        /// uses the one-argument NavigateToUrl overload and returns true unless navigation throws.
        /// </summary>
        public bool LogoutFromWebsite()
        {
            try
            {
                WriteActivityFile("Logging out from Taltevan website");
                
                WriteCaptureFile("Navigating to URL '" + webScript.sUrl + "' to logout", 0);
                ieDriver.NavigateToUrl(webScript.sUrl);
                Thread.Sleep(1000);
                
                return true;
            }
            catch (Exception e)
            {
                WriteExceptionError("Cannot logout from website", e);
                return false;
            }
        }
    }
}
