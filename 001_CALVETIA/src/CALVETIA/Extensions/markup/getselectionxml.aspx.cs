/*
 * Returns the markup editor's selection as an XML response: Page_Load initialises the web tier,
 * builds MarkupEditor from the request parameters and writes the GetSelectionXML string as the
 * whole body.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Specialized;
using OSGeo.MapGuide;
using CALVETIA.Extensions.findlocation;
using GalveNix.Extensions.markup;


namespace CALVETIA.Extensions.markup
{
    public class getselectionxml : utilityfunctions
    {
        #region Data Members
        NameValueCollection args = null;        // request parameters
        MarkupEditor markupEditor = null;       // Markup Editor class
        #endregion
        
        #region Events Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
            InitializeWebTier();

            // ... get the request parameters, if any.
            args = GetRequestParameters();
            markupEditor = new MarkupEditor(args);
            string strXML = markupEditor.GetSelectionXML();

            // response is in XML format
            Response.Clear();
            // Clearing first discards any output buffered so far, so the body holds only the XML.
            Response.ContentType = "text/xml";
            Response.Write(strXML);

        }
        #endregion
    }
}
