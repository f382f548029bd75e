using System;
using OSGeo.MapGuide;
using System.Text;

using System.Collections.Specialized;
using System.Web;
using System.IO;

using System.Globalization;
using System.Xml.Xsl;


namespace GalveNix.Extensions.markup
{
    /// <summary>
    /// Common functions used for the viewers.
    /// </summary>
    public class common
    {
        /// <summary>
        /// Initializes the web tier.
        /// </summary>
        private void InitializeWebTier()
        {
            // Reads webconfig.ini from one folder above the application's physical path.
            MapGuideApi.MgInitializeWebTier(HttpContext.Current.Request.ServerVariables["APPL_PHYSICAL_PATH"] + "../webconfig.ini");
        }


        /// <summary>
        /// Gets the default locale.
        /// </summary>
        /// <returns>Returns the default locale for the viewer.</returns>
        private string GetDefaultLocale()
        {
            // The locale is fixed and never depends on the request.
            return "he";
        }

        /// <summary>
        /// Replaces instances of "%s" within a given string with ordered values provided in a string array.
        /// </summary>
        /// <param name="templ">The string to perform the substitutions on.</param>
        /// <param name="vals">The substitution values provided in the form of a string array.</param>
        /// <returns>Returns a new string where the instances of "%s" within templ have been replaced with the ordered values in vals.</returns>
        private string Substitute(string templ, string[] vals)
        {
            // For example, "a%sb%%" with ["X"] gives "aXb%". Any other character after '%' gives
            // '@'. There must be at least as many values as "%s" markers, or indexing throws.
            StringBuilder result = new StringBuilder();

            int cur = 0;
            int valueIndex = 0;
            bool found;

            do
            {
                found = false;
                int idx = templ.IndexOf('%', cur);

                if (idx != -1)
                {
                    found = true;
                    result.Append(templ.Substring(cur, idx - cur));

                    // A '%' as the last character is not consumed. The loop stops there, and the
                    // final append emits it as '%'.
                    if (idx < templ.Length - 1)
                    {
                        if (templ[idx + 1] == '%')
                            result.Append('%');
                        else if (templ[idx + 1] == 's')
                            result.Append(vals[valueIndex++]);
                        else
                            result.Append('@');

                        // Skips the '%' and the character after it.
                        cur = idx + 2;
                    }
                    else
                    {
                        cur = idx;
                        found = false;
                    }
                }
            } while (found);

            // Appends the text after the last marker.
            result.Append(templ.Substring(cur));

            return result.ToString();
        }

        /// <summary>
        /// Checks to see whether a given parameter is present in a NameValueCollection.  
        /// Useful for checking GET and POST requests.
        /// </summary>
        /// <param name="parameters">The collection of GET or POST parameters.</param>
        /// <param name="name">The name of the parameter to search for.</param>
        /// <returns>Returns true or false depending on whether it is present in the collection.</returns>
        private bool IsParameter(NameValueCollection parameters, string name)
        {
            return (parameters[name] != null);
        }

        /// <summary>
        /// Retrieves a string based parameter from a collection.  Useful for handling POST and GET requests.
        /// </summary>
        /// <param name="parameters">The collection of GET or POST parameters.</param>
        /// <param name="name">The name of the parameter value to be retrieved.</param>
        /// <returns>Returns the contents of the value specified by name within the collection provided.</returns>
        private string GetParameter(NameValueCollection parameters, string name)
        {
            string result = parameters[name];

            // A missing parameter and a blank one both give "", so callers cannot tell them apart.
            if (result == null)
                return "";
            else
                return result.Trim();
        }

        /// <summary>
        /// Retrieves an integer based parameter from a collection.  Useful for handling POST and GET requests.
        /// </summary>
        /// <param name="parameters">The collection of GET or POST parameters.</param>
        /// <param name="name">The name of the parameter value to be retrieved.</param>
        /// <returns>Returns the contents of the value specified by name within the collection provided in integer form.</returns>
        private int GetIntParameter(NameValueCollection parameters, string name)
        {
            string inString = GetParameter(parameters, name);

            // A missing or blank value gives 0. Non-numeric text throws FormatException.
            if ("" == inString)
                return 0;
            else
                return Convert.ToInt32(inString);
        }

        /// <summary>
        /// Retrieves a double parameter from a collection.  Useful for handling POST and GET requests.
        /// </summary>
        /// <param name="parameters">The collection of GET or POST parameters.</param>
        /// <param name="name">The name of the parameter value to be retrieved.</param>
        /// <returns>Returns the contents of the value specified by name within the collection provided in double form.</returns>
        private double GetDoubleParameter(NameValueCollection parameters, string name)
        {
            string inString = GetParameter(parameters, name);

            if ("" == inString)
                return 0.0;
            else
                return Convert.ToDouble(inString, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Loads a template from the relative path specified.
        /// </summary>
        /// <param name="request">The HTTP request containing ServerVariables.</param>
        /// <param name="filePath">The file path to the template.</param>
        /// <returns>Returns the contents of the template files specified at filePath.</returns>
        private string LoadTemplate(HttpRequest request, string filePath)
        {
            StreamReader sr = File.OpenText(request.ServerVariables["APPL_PHYSICAL_PATH"] + filePath);
            string result = sr.ReadToEnd();
            sr.Close();
            return result;
        }

        /// <summary>
        /// Returns the relative path from the server root to the current page.  
        /// For example, if index.aspx is located at the server root directly, this will return "/".  
        /// If index.aspx is located within the folder "ajaxviewer", this function will return "/ajaxviewer/".
        /// </summary>
        /// <param name="request">The HTTP request containing ServerVariables.</param>
        /// <returns>Returns the relative path from the server root to the current page.</returns>
        private string GetSurroundVirtualPath(HttpRequest request)
        {
            string path = request.ServerVariables["SCRIPT_NAME"];

            // For example, "/a/b/index.aspx" gives "/a/b/".
            return path.Substring(0, path.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// Returns the virtual folder at the root of the site.  This may or may not be the immediate parent of the
        /// current page.  For example, index.aspx might be within the folder "http://www.myserver.example/fusion/ajaxviewer/", 
        /// but, perhaps, under a virtual path.  If "fusion" is the virtual path response to the server root, this
        /// function will return "/fusion".
        /// </summary>
        /// <param name="request">The HTTP request containing ServerVariables.</param>
        /// <returns>Returns the root virtual folder in String form.</returns>
        private string GetRootVirtualFolder(HttpRequest request)
        {
            string path = request.ServerVariables["URL"];

            // For example, "/fusion/x/index.aspx" gives "/fusion". A URL with no second '/' makes
            // IndexOf return -1, and Substring throws.
            return path.Substring(0, path.IndexOf('/', 1));
        }

        /// <summary>
        /// Given the HTTP request, returns a constant integer mapping to
        /// the client OS.
        /// </summary>
        /// <param name="request">The HTTP request containing headers passed in from the client.</param>
        /// <returns>0 if Windows, 1 if Macintosh, or 2 otherwise.</returns>
        private int GetClientOS(HttpRequest request)
        {
            string agent=request.Headers["User-Agent"];

            if (agent != null)
            {
                if (agent.IndexOf("Windows") != -1)
                    return (int)ClientOS.Windows;
                else if (agent.IndexOf("Macintosh") != -1)
                    return (int)ClientOS.Macintosh;
                else
                    return (int)ClientOS.Other;
            }
            else
            {
                // A request with no User-Agent header is treated as Windows.
                return (int)ClientOS.Windows;
            }
        }

        /// <summary>
        /// Replaces characters in a string that are specifically problematic
        /// in HTML contexts.  Namely, it replaces newlines with spaces and
        /// replaces apostrophes, quotes and angle brackets with HTML entities.
        /// This should be called on all user-entered strings before being added
        /// to HTML output to avoid cross-site scripting vulnerabilities.
        /// </summary>
        /// <param name="str">String containing characters to escape.</param>
        /// <returns>Returns an escaped version of str, without any HTML control code susceptible to scripting.</returns>
        private string EscapeForHtml(string str)
        {
            // Each replacement is a single pass. Ampersands are not escaped.
            str = str.Replace("'", "&#39;");
            str = str.Replace("\"", "&quot;");
            str = str.Replace("\n", " ");
            str = str.Replace("<", "&lt;");
            str = str.Replace(">", "&gt;");
            return str;
        }
    }

    /// <summary>The client operating systems GetClientOS tells apart.</summary>
    public enum ClientOS
    {
        Windows,
        Macintosh,
        Other
    }
}
