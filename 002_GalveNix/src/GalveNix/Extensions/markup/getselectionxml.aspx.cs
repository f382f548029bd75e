/*
 * Returns the current map selection as XML. It initializes the MapGuide web tier, passes the
 * request parameters to MarkupEditor, and writes that editor's selection XML as the whole
 * response.
 */
using System;
using System.Collections.Specialized;

namespace GalveNix.Extensions.markup
{
    public class getselectionxml : utilityfunctions
    {
        private NameValueCollection args;
        private MarkupEditor markupEditor;

        protected void Page_Load(object sender, EventArgs e)
        {
            InitializeWebTier();
            args = GetRequestParameters();
            markupEditor = new MarkupEditor(args);
            string selectionXml = markupEditor.GetSelectionXML();

            //send the selection back as xml
            Response.Clear();
            Response.ContentType = "text/xml";
            Response.Write(selectionXml);
        }
    }
}
