using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.IO;
using System.Collections.Specialized;
using System.Globalization;
using OSGeo.MapGuide;


namespace CALVETIA.Extensions.markup
{
    /// <summary>
    /// Private helpers that turn request parameters and IIS server variables into values and paths.
    /// All members are private, so only code inside this class can call them.
    /// </summary>
    public class common
    {

        #region Implementation

        /// <summary>
        /// Performs web tier initialization. Should be  called before any other web tier API methods are used.
        /// This method can be called multiple times without ill effect.
        /// </summary>
        private void InitializeWebTier()
        {
            // Resolves webconfig.ini one folder above the application's physical root. Per the
            // summary above, repeated calls are harmless.
            MapGuideApi.MgInitializeWebTier(HttpContext.Current.Request.ServerVariables["APPL_PHYSICAL_PATH"] + "../webconfig.ini");
        }

        /// <summary>
        /// Gets a string representing the locale to use when no locale is
        /// specified in the HTTP request.
        /// </summary>
        /// <returns>
        /// A string in the form "xx" or "xx-xx" where 'x' is a character from
        /// the ISO locale set. If the locale is a variation of another locale,
        /// for example en-us, also return the core locale "en"
        /// </returns>
        private string GetDefaultLocale()
        {
            // Always "he", whatever the request carries.
            return "he";
        }

        /// <summary>
        /// Example: templ "a%sb%%c%x" with vals {"1"} gives "a1b%c@". A lone trailing % is kept, so
        /// "50%" stays "50%".
        /// </summary>
        private String Substitute(String templ, String[] vals)
        {
            // %% is a single %. %s is replaced by the next value, in order.

            StringBuilder sbuf = new StringBuilder();
            int srcPos = 0;
            int valPos = 0;

            bool anotherPct;
            do
            {
                anotherPct = false;
                int pctPos = templ.IndexOf('%', srcPos);      //do not copy % char.
                if (pctPos != -1)
                {
                    anotherPct = true;

                    // everything from previous %-something up to this % isn't
                    // interesting; just append it and skip it in the input string.
                    sbuf.Append(templ.Substring(srcPos, pctPos - srcPos));

                    // A % as the last character has no code letter after it, so it is not consumed
                    // here.
                    if (pctPos < templ.Length - 1)
                    {
                        // Each %s takes the next value in order; more %s than values throws
                        // IndexOutOfRangeException. Any other letter after % becomes '@' and uses
                        // no value.
                        if (templ[pctPos + 1] == '%')
                            sbuf.Append('%');
                        else if (templ[pctPos + 1] == 's')
                            sbuf.Append(vals[valPos++]);
                        else
                            sbuf.Append('@');          // error message
                        srcPos = pctPos + 2;
                    }
                    else
                    {
                        // Leaving srcPos on the % lets the final append copy it as literal text.
                        srcPos = pctPos;
                        anotherPct = false;
                    }
                }
            } while (anotherPct);

            // Anything left over is worth appending
            sbuf.Append(templ.Substring(srcPos));

            return sbuf.ToString();
        }


        //
        // 
        // Utility methods for converting HTTP request
        // parameters to appropriate native data types.
        //
        //

        /// <summary>
        /// Determines whether the specified parameters collection contains a
        /// value for the specified name.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="name">The name of the parameter</param>
        /// <returns>true if the parameter exists, false otherwise</returns>
        private bool IsParameter(NameValueCollection parameters, String name)
        {
            // A parameter sent with an empty value counts as present; only a missing name gives
            // false.
            return (parameters[name] != null);
        }

        /// <summary>
        /// Gets the value of the named parameter as a string.
        /// If the requested parameter has no value an empty string ("") is
        /// returned.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="name">The name of the parameter</param>
        /// <returns>the value of the requested parameter, or "" if it has
        /// no value</returns>
        private String GetParameter(NameValueCollection parameters, String name)
        {
            String val = parameters[name];
            // The value is trimmed, so a whitespace-only value reads as "" and the numeric getters
            // return 0 for it.
            if (null == val)
                return "";
            else
                return val.Trim();
        }

        /// <summary>
        /// Gets the value of the named parameter as an int.
        /// If the requested parameter has no value 0 is returned.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="name">The name of the parameter</param>
        /// <returns>the request parameter value as an int</returns>
        /// <exception cref="FormatException">if the parameter has an unsupported
        /// format</exception>
        private int GetIntParameter(NameValueCollection parameters, String name)
        {
            String val = GetParameter(parameters, name);
            // Convert.ToInt32 uses the current culture. Non-numeric text throws FormatException;
            // values beyond Int32 throw OverflowException.
            if ("" == val)
                return 0;
            else
                return System.Convert.ToInt32(val);
        }

        /// <summary>
        /// Gets the value of the named parameter as a double.
        /// If the requested parameter has no value 0 is returned.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="name">The name of the parameter</param>
        /// <returns>the request parameter value as a double</returns>
        /// <exception cref="FormatException">if the parameter has an unsupported
        /// format</exception>
        private double GetDoubleParameter(NameValueCollection parameters, String name)
        {
            String val = GetParameter(parameters, name);
            // Parsed with the invariant culture, so "1.5" reads as 1.5 on any server. The comma is
            // a group separator there, so "1,5" reads as 15.
            if ("" == val)
                return 0.0;
            else
                return System.Convert.ToDouble(val, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Loads the Text file residing at the specified path into a string.
        /// </summary>
        /// <param name="request">The web client request that corresponds
        /// to a particular communication session with the browser</param>
        /// <param name="filePath">The physical path of the file to load</param>
        /// <returns>the Text file contents as a string</returns>
        private String LoadTemplate(HttpRequest request, String filePath)
        {
            // filePath is appended directly to the application's physical root, so it must be
            // relative to that folder.
            StreamReader tempStreamReader = File.OpenText(request.ServerVariables["APPL_PHYSICAL_PATH"] + filePath);
            String fileText = tempStreamReader.ReadToEnd();
            tempStreamReader.Close();

            return fileText;
        }

        /// <summary>
        /// Gets the portion of the request virtual path that excludes the
        /// script name. For example, if the SCRIPT_NAME server variable
        /// has the value '/mapguide/webapp/aggregator.aspx', the returned
        /// value is '/mapguide/webapp/'.
        /// </summary>
        /// <param name="request">The web client request that corresponds
        /// to a particular communication session with the browser</param>
        /// <returns>string containing the virtual path up to but excluding
        /// the script name.</returns>
        private String GetSurroundVirtualPath(HttpRequest request)
        {
        // cut off the script name from the request path

            String scriptVPath = request.ServerVariables["SCRIPT_NAME"];
            // With no '/' in SCRIPT_NAME, LastIndexOf returns -1 and the result is "".
            return scriptVPath.Substring(0,scriptVPath.LastIndexOf('/')+1);
        }

        /// <summary>
        /// Gets the virtual site path as understood by IIS. 
        ///
        /// Given a URL of the form
        /// http://host:port/site/folder/file?parameters
        /// 
        /// This method will return /site
        /// </summary>
        /// <param name="request">The web client request that corresponds
        /// to a particular communication session with the browser</param>
        private String GetRootVirtualFolder(HttpRequest request)
        {
            String path = request.ServerVariables["URL"];
            // A URL with no second '/', such as "/page.aspx", makes IndexOf return -1 and
            // Substring throws ArgumentOutOfRangeException.
            return path.Substring(0, path.IndexOf('/', 1));
        }

        /// <summary>
        /// Gets the client operating system - left overs from jsviewer
        /// </summary>
        private int GetClientOS(HttpRequest request)
        {
            string userAgent = request.Headers["User-Agent"];
            if (null != userAgent)
            {
                // Windows is tested first. Any agent naming neither Windows nor Macintosh is
                // reported as Linux.
                if (-1 != userAgent.IndexOf("Windows"))
                    return (int)ClientOS.Win32;
                else if (-1 != userAgent.IndexOf("Macintosh"))
                    return (int)ClientOS.Mac;
                else
                    return (int)ClientOS.Linux;
            }
            // A request with no User-Agent header counts as Win32.
            return (int)ClientOS.Win32;
        }

        /// <summary>
        /// No replacement output contains a later search character, so reordering these lines does
        /// not change the result.
        /// </summary>
        private String EscapeForHtml(String str)
        {
            str = str.Replace("'", "&#39;");
            str = str.Replace("\"", "&quot;");
            // A newline becomes a space, so the value stays on one line.
            str = str.Replace("\n", " ");
            str = str.Replace("<", "&lt;");
            str = str.Replace(">", "&gt;");
            return str;
        }

        #endregion

    }

    /// <summary>
    /// These are the EDITCOMMAND numbers that editmarkup parses, and they are not in declaration
    /// order: Delete 6, Update 7, AddBuffer 8. Renumbering one changes what every request posting
    /// that number does.
    /// </summary>
    public class EditCommand
    {
        public const int AddPoint = 1;
        public const int AddLine = 2;
        public const int AddLineString = 3;
        public const int AddRectangle = 4;
        public const int AddPolygon = 5;
        public const int AddBuffer = 8;
        public const int Delete = 6;
        public const int Update = 7;
    }

    /// <summary>
    /// None is 7 rather than 0, so an unset int matches no command.
    /// </summary>
    public class MarkupCommand
    {
        public const int Create = 1;
        public const int Open = 2;
        public const int Delete = 3;
        public const int Refresh = 4;
        public const int Edit = 5;
        public const int Close = 6;
        public const int None = 7;
    }

    /// <summary>The client operating systems GetClientOS tells apart.</summary>
    public enum ClientOS
    {
        Win32,
        Mac,
        Linux
    }
}
