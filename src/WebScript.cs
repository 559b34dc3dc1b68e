/*
 * Fills each public string field, through reflection, from the startup setting whose key equals
 * the field's name; fields with no matching key stay null, and LoadStartupScript must run first.
 */
using System.Reflection;

namespace WebEcs
{
    public class WebScript
    {
        public string sUrl, sHost, sDomain, sLoginPageTitle, sUsernameEditBox, sPasswordEditBox, sAgreeCheckBox,
            sLoginElementID, sMainPageTitle, sUploadPageUrl, sUploadPageTitle, sUploadFileEditBoxId,
            sUploadFileButtonId, sUploadSuccessMessage, sUploadDirectory;

        public WebScript()
        {
            foreach (FieldInfo field in GetType().GetFields())
            {
                string sValue;
                if (WebEcsBase.startupScript.TryGetValue(field.Name, out sValue))
                {
                    field.SetValue(this, sValue);
                }
            }
        }
    }
}
