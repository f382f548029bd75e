/*
 * Helpers for pages that use the MapGuide web API: starting the web tier, reading request
 * parameters, filling "%s" templates, reading client details from the request, and checking
 * proposed values against fixed patterns. The numeric parameter readers go through GetParameter,
 * so a missing value reads as empty and then as zero. Most validators return the input when it
 * matches and a fallback otherwise. The class holds no fields, so its methods can be called in any
 * order.
 */
using System;
using System.Web;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using OSGeo.MapGuide;
namespace CALVETIA
{
    public class common
    {
        public void InitializeWebTier()
        {
            // The ini path is built from the application's physical folder and points one level
            // above it.
            MapGuideApi.MgInitializeWebTier(HttpContext.Current.Request.ServerVariables["APPL_PHYSICAL_PATH"] + "../webconfig.ini");
        }

        public string GetDefaultLocale()
        {
            return "en";
        }

        #region validation routines
        /// <summary>
        /// Works left to right: "%%" gives '%', "%s" takes the next entry of vals, any other
        /// character after '%' gives '@', and a '%' at the very end is kept. Example: "a %s b %% c
        /// %x" with {"Z"} gives "a Z b % c @". vals must have at least as many entries as there are
        /// "%s" markers.
        /// </summary>
        public string Substitute(string templ, string[] vals)
        {
            StringBuilder tb = new StringBuilder();  //temp string builder
            int i = 0;
            int j = 0;
            bool bDone;
            do
            {
                bDone = true;
                int k = templ.IndexOf('%', i);
                if (k != -1)
                {
                    bDone = false;
                    tb.Append(templ.Substring(i, k - i));
                    if (k < templ.Length - 1)
                    {
                        if (templ[k + 1] == '%')
                            tb.Append('%');
                        else if (templ[k + 1] == 's')
                            tb.Append(vals[j++]);
                        else
                            tb.Append('@');
                        i = k + 2;
                    }
                    else
                    {
                        tb.Append('%');
                        i = k + 1;
                    }
                }
            } while (!bDone);
            tb.Append(templ.Substring(i));
            return tb.ToString();
        }

        public bool IsParameter(NameValueCollection parameters, string name)
        {
            // An empty value still counts as present; only an absent name gives false.
            return (null != parameters[name]);
        }

        public string GetParameter(NameValueCollection parameters, string name)
        {
            string s = parameters[name];
            if (null == s) return "";
            return s.Trim();
        }

        public int GetIntParameter(NameValueCollection parameters, string name)
        {
            string s = GetParameter(parameters, name);
            // Only plain digits pass, so "-3" or "4.0" read as 0. A digit string too large for
            // Int32 makes Convert.ToInt32 throw.
            if ("" == s) return 0;
            else if (Regex.IsMatch(s, @"^[0-9]*$")) return Convert.ToInt32(s);
            else return 0;
        }

        public double GetDoubleParameter(NameValueCollection parameters, string name)
        {
            string s = GetParameter(parameters, name);
            // The pattern allows an optional minus, digits, and an optional dot followed by
            // digits. So "-2.5" and "3." parse, while ".5" and "1e3" give 0.0.
            if ("" == s) return 0.0;
            else if (Regex.IsMatch(s, @"^([-]{0,1})(\d+)([.]{0,1})(\d*)$")) return Convert.ToDouble(s, NumberFormatInfo.InvariantInfo);
            else return 0.0;
        }

        public double GetLocalizedDoubleParameter(NameValueCollection parameters, string name, string locale)
        {
            string s = GetParameter(parameters, name);
            if ("" == s) return 0.0;

            // Thousands separators are removed before the decimal separator becomes '.'. In the
            // other order, with '.' and ',' as separators, "1.234,5" would turn into "1.234.5" and
            // then "12345" instead of "1234.5".
            if (locale != null && locale.Length > 0)
            {
                string thousandsep = MgLocalizer.GetString("THOUSANDSEPARATOR", locale);
                if (thousandsep != null && thousandsep.Length > 0)
                {
                    s = s.Replace(thousandsep, "");
                }
                string decimalsep = MgLocalizer.GetString("DECIMALSEPARATOR", locale);
                if (decimalsep != null && decimalsep.Length > 0 && decimalsep != ".")
                {
                    s = s.Replace(decimalsep, ".");
                }
            }

            return Convert.ToDouble(s, NumberFormatInfo.InvariantInfo);
        }

        public string LoadTemplate(HttpRequest request, string filePath)
        {
            StreamReader sr = File.OpenText(request.ServerVariables["APPL_PHYSICAL_PATH"] + filePath);
            string htmlContent = sr.ReadToEnd();
            sr.Close();
            return htmlContent;
        }

        #endregion

        #region server-side tool routines

        public string GetSurroundVirtualPath(HttpRequest request)
        {
            // Example: "/app/viewer/page.aspx" gives "/app/viewer/".
            string surroundPath = request.ServerVariables["SCRIPT_NAME"];

            //remove script file name portion of the url, leaving only virtual folders
            return surroundPath.Substring(0, surroundPath.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// Example: "/app/viewer/page.aspx" gives "/app". A URL with no second '/' makes Substring
        /// throw.
        /// </summary>
        public string GetRootVirtualFolder(HttpRequest request)
        {
            //get virtual path to web extensions root
            string rootPath = request.ServerVariables["URL"];

            //remove subsequent virtual folders so only the root remains
            return rootPath.Substring(0, rootPath.IndexOf('/', 1));
        }

        public int GetClientOS(HttpRequest request)
        {
            string userAgent = request.Headers["User-Agent"];
            if (userAgent != null)
            {
                // Windows is checked before Macintosh, and any other agent counts as Linux. A
                // missing header counts as Win32.
                if (userAgent.IndexOf("Windows") != -1)
                    return (int)Extensions.markup.ClientOS.Win32;
                else if (userAgent.IndexOf("Macintosh") != -1)
                    return (int)Extensions.markup.ClientOS.Mac;
                else
                    return (int)Extensions.markup.ClientOS.Linux;
            }
            else
                return (int)Extensions.markup.ClientOS.Win32;
        }

        public string EscapeForHtml(string str)
        {
            // '&' must be replaced first, or the '&' in each entity added below would be escaped
            // again. Newlines become <br> last, so that tag itself stays unescaped.
            str = str.Replace("&", "&amp;");
            str = str.Replace("'", "&#39;"); //&apos; not supported in IE..
            str = str.Replace("\"", "&quot;");
            str = str.Replace("<", "&lt;");
            str = str.Replace(">", "&gt;");
            str = str.Replace("\n", "<br>");

            return str;
        }

        public string GetClientIp(HttpRequest request)
        {
            string ip = "";

            //try to get client ip address using various request fields - in order
            //of desirability
            string ip1 = request.ServerVariables["HTTP_CLIENT_IP"];
            string ip2 = request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            string ip3 = request.ServerVariables["REMOTE_ADDR"];
            // An empty value, or "unknown" in any case, falls through to the next source.
            // REMOTE_ADDR is used as is, so the result is "" only when it is null as well.
            if (ip1 != null && "" != ip1 && String.Compare(ip1, "unknown", true) != 0)
                ip = ip1;
            else if (ip2 != null && "" != ip2 && String.Compare(ip2, "unknown", true) != 0)
                ip = ip2;
            else if (ip3 != null)
                ip = ip3;

            return ip;
        }

        public string GetClientAgent()
        {
            return "Ajax Viewer";
        }
        #endregion

        #region general functions
        public string ValidateSessionId(string proposedSessionId)
        {
            string s = "";

            // Accepts only a hyphenated 8-4-4-4-12 hex group, '_', two letters, '_', then 20 hex
            // digits. Anything else, null included, gives "".
            if (proposedSessionId != null && Regex.IsMatch(proposedSessionId, @"^[A-Fa-f0-9]{8}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{12}_[A-Za-z]{2}_[A-Fa-f0-9]{20}$"))
            {
                s = proposedSessionId;
            }

            return s;
        }

        public string ValidateLocaleString(string proposedLocaleString)
        {
            string s = GetDefaultLocale();

            // Accepts two letters, or two letters, a hyphen and two more letters, such as "en-US".
            // Anything else falls back to GetDefaultLocale.
            if (proposedLocaleString != null && (Regex.IsMatch(proposedLocaleString, @"^[A-Za-z]{2}$") || Regex.IsMatch(proposedLocaleString, @"^[A-Za-z]{2}-[A-Za-z]{2}$")))
            {
                s = proposedLocaleString;
            }

            return s;
        }

        public string ValidateHyperlinkTargetValue(string proposedHyperlinkTarget)
        {
            string s = "1"; //default is self

            // Only "1", "2" or "3" pass.
            if (proposedHyperlinkTarget != null && Regex.IsMatch(proposedHyperlinkTarget, @"^[1-3]$"))
            {
                s = proposedHyperlinkTarget;
            }

            return s;
        }

        public string ValidateFrameName(string proposedFrameName)
        {
            string s = "";

            // The pattern also matches "", so an empty name passes.
            if (proposedFrameName != null && Regex.IsMatch(proposedFrameName, @"^[a-zA-Z0-9_]*$"))
            {
                s = proposedFrameName;
            }

            return s;
        }

        public string ValidateIntegerString(string proposedNumberString)
        {
            string s = "";

            // Empty strings pass, while signs, spaces and decimal points are rejected.
            if (proposedNumberString != null && Regex.IsMatch(proposedNumberString, @"^[0-9]*$"))
            {
                s = proposedNumberString;
            }

            return s;
        }

        public string ValidateResourceId(string proposedResourceId)
        {
            string s = "";

            try
            {
                // The string is parsed by MgResourceIdentifier and rebuilt with ToString, so the
                // result is the identifier's own string form. Any MgException gives "".
                MgResourceIdentifier resourceId = new MgResourceIdentifier(proposedResourceId);
                s = resourceId.ToString();
            }
            catch (MgException)
            {
                s = "";
            }

            return s;
        }

        /// <summary>
        /// The name is used without a null check, so callers must pass a non-null string. A name
        /// containing any of the listed characters gives "".
        /// </summary>
        public string ValidateMapName(string proposedMapName)
        {
            string s = "";

            //Test for invalid characters *:|?<'&\">=
            //Otherwise, filename parsing will be messed up
            if (proposedMapName.IndexOfAny("*:|?<'&\">=".ToCharArray()) < 0)
            {
                s = proposedMapName;
            }

            return s;
        }

        public string ValidateColorString(string proposedColorString)
        {
            string s = "000000";

            // Exactly six hex digits are required, with no leading '#'. Anything else becomes
            // "000000".
            if (proposedColorString != null && Regex.IsMatch(proposedColorString, @"^[A-Fa-f0-9]{6}$"))
            {
                s = proposedColorString;
            }

            return s;
        }
        #endregion
    }
}
