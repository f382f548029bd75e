/*
 * Applies one markup edit, chosen by the EDITCOMMAND request parameter, through MarkupEditor and
 * then reads back the selected feature's properties. Page_Load initialises the web tier, builds
 * the editor from the request parameters, dispatches the command, and stores MapGuide errors in
 * errorMsg and errorDetail instead of failing.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Specialized;
using System.Collections.Generic;
using OSGeo.MapGuide;
using CALVETIA.Extensions.findlocation;
using GalveNix.Extensions.markup;


namespace CALVETIA.Extensions.markup
{
    public class editmarkup : utilityfunctions
    {
        #region Controls
        protected System.Web.UI.WebControls.Literal UnSuccessText;
        #endregion

        #region Data Members
        public string errorMsg = null;              // error message text
        public string errorDetail = null;           // detail error message
        public NameValueCollection args = null;     // request parameters
        public MarkupEditor markupEditor = null;    // Markup Editor class
        /// <summary>
        /// Property name/value pairs of the selected markup feature, read after any edit so they
        /// include its effect.
        /// </summary>
        public Dictionary<String, String> markupFeatures = null;
        // markup features stored in properties <key, value> pair

        public EditCommand _editcomm = new EditCommand();
        /// <summary>
        /// Set to true for every recognised edit command, including a failed delete; an unknown
        /// command number leaves it false.
        /// </summary>
        public bool refreshMap = false;

        #endregion

        #region Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // do the work only if there are no errors ...
                InitializeWebTier();

                // ... get the request parameters, if any.
                args = GetRequestParameters();
                markupEditor = new MarkupEditor(args);

                // Hidden at the start of each request; only a failed delete shows it.
                UnSuccessText.Visible = false;

                // Is there an edit command for this post request and 
                // take action accordingly. 
                string editCommand = GetParameter(args, "EDITCOMMAND");
                // Without EDITCOMMAND no edit runs, but the feature properties are still read
                // below.
                if (editCommand != null && editCommand.Length > 0)
                {
                    // Non-numeric text throws FormatException, which is not an MgException.
                    int nCmdType = int.Parse(editCommand);
                    switch (nCmdType)
                    {
                        // For example, EDITCOMMAND=5 maps to AddPolygon, as does 4; 2 and 3 both
                        // map to AddLineString, and 8 adds a buffer.
                        case EditCommand.AddPoint:
                            markupEditor.AddPoint();
                            refreshMap = true;
                            break;
                        case EditCommand.AddLine:
                        case EditCommand.AddLineString:
                            markupEditor.AddLineString();
                            refreshMap = true;
                            break;

                        case EditCommand.AddRectangle:
                        case EditCommand.AddPolygon:
                            markupEditor.AddPolygon();
                            refreshMap = true;
                            break;
                        case EditCommand.AddBuffer:
                            markupEditor.AddBuffer();
                            refreshMap = true;
                            break;
                        case EditCommand.Delete:
                            // DeleteMarkup reports failure by returning false rather than by
                            // throwing; the message text is shown exactly as stored.
                            bool success = markupEditor.DeleteMarkup();
 
                            if (!success)
                            {
                                UnSuccessText.Visible = true;
                                UnSuccessText.Text = "<div style='background-color:#F5D0D9; border:solid 1px #000000; width:200px; text-align:center;'>÷ééîú øùåîú úçæå÷ä, ÷ùåøä ìøëéá äæä.<br/>ìà ðéúï ìîçå÷ àú äøëéá.</div>";
                            }
                            refreshMap = true;
                            break;

                        case EditCommand.Update:
                            markupEditor.UpdateMarkup();
                            refreshMap = true;
                            break;
                    }
                }
                
                // Get properties of selected feature
                markupFeatures = markupEditor.GetMarkupFeatures();
            }
            catch (MgException ex)
            {                
                // if there are problems with this process. It could be
                // i/o error, mapname error, etc.
                errorMsg = ex.GetExceptionMessage();
                errorDetail = ex.GetDetails();
            }
        }

        #endregion
    
    }
}
