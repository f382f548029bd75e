using System;
using OSGeo.MapGuide;
using System.Text;

namespace GalveNix
{
  /**
   * This class contains various helper functions that include
   * requests for session identifiers, simple JSON encoding and
   * request parameter validation routines.
   */
  public class common
  {
    /** Initializes the web tier by calling MgInitializeWebTier. */
    public void InitializeWebTier() 
    {
      // Must path the configuration ini file.
      MapGuideApi.MgInitializeWebTier(System.Web.HttpContext.Current.Request.ServerVariables["APPL_PHYSICAL_PATH"] + "../webconfig.ini");
    }

    /** Obtains the default locale from the current site server. */
    public string GetDefaultLocale()
    {
      //For timebeing assume english locale is supported by site. This service
      //operation GetDefaultLocale is not supported by server at present.
      return "en";
    }

    /**
     * Simple substitution of the patter '%s' with the values given
     * in the vals array. '%%' is expanded to '%' and counts but is 
     * ignored in the substitution and thus has no effect
     * on the array indices.
     * 
     * @param string $templ is the string that contains
     *                      replacement patterns.
     * @param string $vals contains the values that are to be
     *                     substituted in place of the '%s'
     *                     patterns and is therefore expected
     *                     to have as many elements as there are
     *                     '%s' patterns in $templ.
     */
    public string Substitute(string templ, string[] vals)
    {
      // Example: templ "a%sb%%c%x" with vals {"1"} gives "a1b%c@". An unknown pair becomes '@'.
      // vals needs at least as many items as there are "%s", or the index runs past the array.
      StringBuilder sb = new StringBuilder();
    
      int sPos = 0;
      int valPos = 0;
      bool bFound;
      do
      {
        bFound = false;
        int fPos = templ.IndexOf('%', sPos);
        if (fPos != -1)
        {
          bFound = true;

          sb.Append(templ.Substring(sPos, fPos - sPos));
        
          if (fPos < templ.Length - 1)
          {
            if (templ[fPos + 1] == '%')
            {
              sb.Append('%');
            }
            else if (templ[fPos + 1] == 's')
            {
              sb.Append(vals[valPos++]);
            }
            else
            {
              sb.Append('@');
            }

            // Both characters of the pair are skipped, so "%%s" yields the text "%s" and uses no
            // value.
            sPos = fPos + 2;
          }
          else
          {
            // A lone '%' at the end is kept as text by the final append.
            sPos = fPos;
            bFound = false;
          }
        }
      } while (bFound);

      // Text after the last pair, including a lone trailing '%', is copied unchanged.
      sb.Append(templ.Substring(sPos));    

      return sb.ToString();
    }

    /** 
     * Returns whether a parameter has been specified in the current request.
     * 
     * @param parameters Collection of parameters to check.
     * 
     * @param name       Name of parameter to check on.
     * 
     * @returns true if the named parameter exists in the collection.
     */
    public bool IsParameter(System.Collections.Specialized.NameValueCollection parameters, string name)
    {
      // A parameter sent with an empty value still counts as present.
      return (parameters[name] != null);
    }

    /** 
     * Returns a requested HTTP parameter as a string but treats all unset parameters as the empty string, thus, no error handling.
     * 
     * @param parameters Collection of parameters to check.
     *
     * @param name Name of the parameter to get.
     * 
     * @returns The parameter value converted to a string, "" if the parameter
     * is unset.
     */
    public string GetParameter(System.Collections.Specialized.NameValueCollection parameters, string name)
    {
      string res = parameters[name];
      if (res == null)
      {
        return "";
      }
      
      // Values are trimmed, so one made only of whitespace comes back as "".
      return res.Trim();
    }

    /** 
     * Returns a requested HTTP parameter as an integer but
     * * treats all unset parameters as "0", thus, no error handling.
     * 
     * @param parameters Collection of parameters to check.
     * 
     * @param name Name of the parameter to get.
     * 
     * @returns The parameter value converted to an integer, 0 if the
     * parameter is unset or is not in ([0-9])*.
     */
    public int GetIntParameter(System.Collections.Specialized.NameValueCollection parameters, string name)
    {
      string param = GetParameter(parameters, name);
      
      if ("" == param)
      {
        return 0;
      }

      // Digits only: "-5" or "+5" gives 0. A digit string beyond the Int32 range makes
      // Convert.ToInt32 throw an OverflowException.
      if (System.Text.RegularExpressions.Regex.IsMatch(param, "^[0-9]*$"))
      {
        return Convert.ToInt32(param);
      }

      return 0;
    }

    /** 
     * Returns a requested HTTP parameter as a double
     * but treats all unset parameters as "0", thus, no error handling.
     * 
     * @param parameters Collection of parameters to check.
     * 
     * @param name Name of the parameter to get.
     * 
     * @returns The parameter value converted to a double, 0 if the
     * parameter is unset or not matching ([-]{0,1})(\d+)([.]{0,1})(\d*)
     */
    public double GetDoubleParameter(System.Collections.Specialized.NameValueCollection parameters, string name)
    {
      string param = GetParameter(parameters, name);
      
      if ("" == param)
      {
        return 0.0;
      }

      // Accepts "-3", "2." and "0.5", but not ".5", "+1" or exponents. The invariant culture makes
      // '.' the decimal mark whatever the server culture is.
      if (System.Text.RegularExpressions.Regex.IsMatch(param, "^([-]{0,1})(\\d+)([.]{0,1})(\\d*)$"))
      {
        return Convert.ToDouble(param, System.Globalization.NumberFormatInfo.InvariantInfo);
      }

      return 0.0;
    }

    /** 
     * Returns a requested HTTP parameter as a double
     * with locale specific parsing, but
     * treats all unset parameters as "0", thus, no error handling.
     * 
     * @param parameters Collection of parameters to check.
     * 
     * @param name Name of the parameter to get.
     *
     * @param locale Locale to parse the input according to.
     * 
     * @returns The parameter value converted to a double, 0 if the
     * parameter is unset.
     */
    public double GetLocalizedDoubleParameter(System.Collections.Specialized.NameValueCollection parameters, string name, string locale)
    {
      // There is no pattern check here, so text that still isn't a number after the replacements
      // throws a FormatException.
      string param = GetParameter(parameters, name);

      if ("" == param)
      {
        return 0.0;
      }

      // Example: with group "." and decimal ",", "1.234,5" becomes "1234,5" and then "1234.5".
      // Group separators must go first, or a "." produced from the decimal mark would be stripped
      // with them.
      if (locale != null && locale.Length > 0)
      {
        // Get the locale-specific thousands (group) separator.
        string groupSeparator = MgLocalizer.GetString("THOUSANDSEPARATOR", locale);

        if (groupSeparator != null && groupSeparator.Length > 0)
        {
          // Remove all occurrences of group separators from the input string.
          param = param.Replace(groupSeparator, "");
        }

        // Get the locale-specific decimal separator.
        string decimalSeparator = MgLocalizer.GetString("DECIMALSEPARATOR", locale);

        if (decimalSeparator != null && decimalSeparator.Length > 0 && decimalSeparator != ".")
        {
          // Substitute a "." for the locale's decimal seperator so that
          // the string can be correctly parsed as a double.
          param = param.Replace(decimalSeparator, ".");
        }
      }

      // The string is assumed to be formatted correctly according to
      // the current locale. No other sanity checks done here.
      return Convert.ToDouble(param, System.Globalization.NumberFormatInfo.InvariantInfo);
    }

    /** 
     * Load a template from a file below the applications main path and return it as a string.
     *
     * @param HttpRequest current request
     *
     * @param string Name of the file to load.
     *
     * @returns Returns the loaded template and dies if the template could
     * not be found.
     */
    public string LoadTemplate(System.Web.HttpRequest request, string filePath)
    {
      // filePath is appended to the physical application path as given. A missing file throws
      // FileNotFoundException.
      System.IO.StreamReader sr = System.IO.File.OpenText(request.ServerVariables["APPL_PHYSICAL_PATH"] + filePath);
      string res = sr.ReadToEnd();
      sr.Close();
      return res;
    }

    /**
     * Returns the virtual folder and script name for this request.
     * 
     * @param HttpRequest current request
     *
     * @returns The server script name, e.g. /mapguide1/index.php is the application is running at http://localhost/mapguide1/index.php. 
     */
    public string GetSurroundVirtualPath(System.Web.HttpRequest request)
    {
      string strScriptName = request.ServerVariables["SCRIPT_NAME"];
      // Example: "/app/sub/page.aspx" gives "/app/sub/", with the trailing slash kept.
      return strScriptName.Substring(0, strScriptName.LastIndexOf('/') + 1);
    }

    /** 
     * Returns the virtual folder where this application is running, e.g. /mapguide if
     * the application is running at http://localhost/mapguide1/index.php for PHP
     * and /ajaxviewer if the application is at http://localhost/ajaxviewer/index.aspx for .NET.
     *
     * @param HttpRequest Current HTTP request
     *
     * @returns The root virtual folder of the application
     */
    public string GetRootVirtualFolder(System.Web.HttpRequest request)
    {
      string strUrl = request.ServerVariables["URL"];
      // The search starts at index 1 to skip the leading slash: "/ajaxviewer/index.aspx" gives
      // "/ajaxviewer".
      return strUrl.Substring(0, strUrl.IndexOf('/', 1));
    }

    /** 
     * Guess client OS in order to provide right keyboard modifiers.
     *
     * @param HttpRequest Current HTTP request
     *
     * @returns Returns 0 for Windows, 1 for Macintosh and 2 for X11
     */
    public int GetClientOS(System.Web.HttpRequest request)
    {
      string strUserAgent = request.Headers["User-Agent"];
      if (strUserAgent != null)
      {
        // Windows is tested first, so an agent naming both Windows and Macintosh counts as
        // Windows. A missing header also yields Windows.
        if (strUserAgent.IndexOf("Windows") != -1)
        {
          return (int)Extensions.markup.ClientOS.Windows;
        }
        else if (strUserAgent.IndexOf("Macintosh") != -1)
        {
          return (int)Extensions.markup.ClientOS.Macintosh;
        }
        else
        {
          return (int)Extensions.markup.ClientOS.Other;
        }
      }
      return (int)Extensions.markup.ClientOS.Windows;       
    }

    /** 
     * Escape a string for use in HTML.
     * Translates special HTML characters to entities and..
     * '\n' to '<br />'
     */
    public string EscapeForHtml(string str)
    {
      // '&' must be replaced first, or the entities added below would be escaped again ("&lt;"
      // would become "&amp;lt;"). Newlines become "<br>" only after '<' and '>' are escaped, so
      // that tag stays markup.
      str = str.Replace("&", "&amp;");
      str = str.Replace("'", "&#39;");
      str = str.Replace("\"", "&quot;");
      str = str.Replace("<", "&lt;");
      str = str.Replace(">", "&gt;");      
      str = str.Replace("\n", "<br>");
      return str;
    }

    /**
     * returns The real IP address of the client that is connected to the APS.
     * If the client is using a proxy, the request will contain HTTP_XFORWARDED
     * information. We can the client IP address from that information. 
     *
     * @param HttpRequest current request
     *
     * @return IP address of the current client.
     */
    public string GetClientIp(System.Web.HttpRequest request)
    {
      string ipaddress = "";   

      string HTTP_CLIENT_IP = request.ServerVariables["HTTP_CLIENT_IP"];
      string HTTP_XFORWARDED = request.ServerVariables["HTTP_X_FORWARDED_FOR"];
      string REMOTE_ADDR = request.ServerVariables["REMOTE_ADDR"];

      // The order is HTTP_CLIENT_IP, then X-Forwarded-For, then REMOTE_ADDR. "unknown" in any
      // letter case is skipped. The forwarded value is returned whole, even when it lists several
      // addresses.
      if (HTTP_CLIENT_IP != null &&
          "" != HTTP_CLIENT_IP &&
          String.Compare(HTTP_CLIENT_IP, "unknown", true) != 0
          ) 
      {
        ipaddress = HTTP_CLIENT_IP;
      } 
      else if (HTTP_XFORWARDED != null &&
               "" != HTTP_XFORWARDED &&
               String.Compare(HTTP_XFORWARDED, "unknown", true) != 0
               )
      {
        ipaddress = HTTP_XFORWARDED;
      } 
      else if (REMOTE_ADDR != null)
      {
        ipaddress = REMOTE_ADDR;
      }

      return ipaddress;
    }

    /**
     * @returns The AJAX Viewer's user agent string.
     */
    public string GetClientAgent()
    {    
      return "Ajax Viewer"; // NOXLATE
    }

    /**
     * Perform validation on a provided session identifier.
     *
     * @param proposedSessionID is the string that contains
     *                          the seesion identifier
     *
     * @return Returns proposedsessionID when the argument has a valid form
     *         and an empty string otherwise.
     */
    public string ValidateSessionId(string proposedSessionId)
    {
      // A rejected id gives "", never null.
      string validatedString = "";

      // A MapGuide session identifier has the form:
      // 01234567-0123-0123-0123-012345678901_jp_0123456789ABCDEFGHIJ
      // so we are looking for a regular expression that
      // describes strings of that form
      if (proposedSessionId != null &&
          System.Text.RegularExpressions.Regex.IsMatch(proposedSessionId,
             "^[A-Fa-f0-9]{8}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{12}_[A-Za-z]{2}_[A-Fa-f0-9]{20}$"
             ))
      {
        validatedString = proposedSessionId;
      }
      return validatedString;
    }

    /**
     * Does validation on a provided locale string.
     *
     * @param proposedLocaleString Is the string that contains
     *        the locale information.
     *
     * @return If the local has the correct form it will simply
     * return a validated form of the provided locale. Otherwise
     * it will return a default locale.
     */
    public string ValidateLocaleString(string proposedLocaleString)
    {
      string validatedString = GetDefaultLocale();

      if (proposedLocaleString != null)
      {
        // Accepts forms like "en" or "en-US" and returns them unchanged, case included. Anything
        // else gives the default locale.
        if (System.Text.RegularExpressions.Regex.IsMatch(proposedLocaleString, "^[A-Za-z]{2}$") ||
            System.Text.RegularExpressions.Regex.IsMatch(proposedLocaleString, "^[A-Za-z]{2}-[A-Za-z]{2}$"))
        {
          validatedString = proposedLocaleString;
        }
      }

      return validatedString;
    }

    /**
     * Ensures that a codified hyperlink target value is valid
     *
     * @param proposedHyperlinkTargetValue The proposed value
     *
     * @return Returns proposedHyperlinkTargetValue if the value is among
     *         the valid values and 1 otherwise.
     */
    public string ValidateHyperlinkTargetValue(string proposedHyperlinkTarget)
    {
      string validatedString = "1";

      // Only "1", "2" or "3" pass.
      if (proposedHyperlinkTarget != null &&
          System.Text.RegularExpressions.Regex.IsMatch(proposedHyperlinkTarget, "^[1-3]$")
          )
      {
        validatedString = proposedHyperlinkTarget;
      }

      return validatedString;
    }

    /**
     * Ensures that a frame name conforms to the coding convention.
     *
     * @param proposedFrameName Is the proposed frame name.
     *
     * @return Returns proposedFrameName if it is alphanumeric and
     * empty otherwise.
     */
    public string ValidateFrameName(string proposedFrameName)
    {
      string validatedString = "";

      // The pattern allows zero characters, so "" passes and is returned as "".
      if (proposedFrameName != null &&
          System.Text.RegularExpressions.Regex.IsMatch(proposedFrameName, "^[a-zA-Z0-9_]*$")
          )
      {
        validatedString = proposedFrameName;
      }

      return validatedString;
    }

    /**
     * Ensures that a string (typically a request parameter)
     * represents an integer and otherwise returns empty string.
     *
     * @param proposedNumberString Is the proposed number.
     *
     * @return proposedNumberString if it is an integer, empty string if not
     */
    public string ValidateIntegerString(string proposedNumberString)
    {
      string validatedString = "";

      // The pattern allows zero characters, so "" passes. Signs and decimal points are refused.
      if (proposedNumberString != null &&
          System.Text.RegularExpressions.Regex.IsMatch(proposedNumberString, "^[0-9]*$")
          )
      {
        validatedString = proposedNumberString;
      }

      return validatedString;
    }

    /**
     * Validates well-formedness of MapGuide Studio's resource identifier.
     *
     * @param proposedResourceId Is the resource identifier string
     *
     * @return Returns the proposed resource identifier if it is well-formed
     *         and empty string otherwise.
     */
    public string ValidateResourceId(string proposedResourceId)
    {
      string validatedString = "";
      try
      {
        // The string returned is the identifier's own ToString form, not necessarily the input
        // text. Any MgException gives "".
        MgResourceIdentifier convResourceIdentifier = new MgResourceIdentifier(proposedResourceId);
        {
          validatedString = convResourceIdentifier.ToString();
        }
      }
      catch(MgException)
      {
        validatedString = "";
      }

      return validatedString;
    }

    /**
     * Ensures that a map name does not contain illegal characters.
     *
     * @param proposedMapName Is the proposed map name.
     *
     * @return   Returns proposedMapName if it has no illegal characters
     *           and an empty string otherwise.
     */
    public string ValidateMapName(string proposedMapName)
    {
      string validatedMapName = "";

      // Only the listed characters are refused; everything else passes.
      if (proposedMapName.IndexOfAny("*:|?<'&\">=".ToCharArray()) < 0)
      {
        validatedMapName = proposedMapName;
      }

      return validatedMapName;
    }

    /**
     * Validates the hexadecimal RGB color string to ensure
     * it conforms to the specified pattern.
     *
     * @param proposedColorString Is the proposed color string.
     * 
     * @return   Returns proposedColorString if it conforms to the pattern, and a
     *           default color string ("000000") otherwise.
     */
    public string ValidateColorString(string proposedColorString)
    {
      string validatedColor = "000000";

      // Exactly six hex digits with no '#', so "#FF0000" falls back to "000000".
      if (proposedColorString != null &&
          System.Text.RegularExpressions.Regex.IsMatch(proposedColorString, "^[A-Fa-f0-9]{6}$")
          )
      {
        validatedColor = proposedColorString;
      }

      return validatedColor;
    }
  }
}
