/*
 * Shows the selected feature's properties in a DetailsView and, when the request asks for it, lets
 * the user edit them and write them back. On the first request, Page_Load saves the project,
 * session, layer name, selection filter and lookup file name in ViewState. On every request it
 * builds a property collection from those values and adds one template field per property, plus an
 * edit/update footer in edit mode, and then binds. DataBound fills the controls with values and
 * lookup text. ModeChanging switches between read-only and edit, and ItemUpdating copies the
 * edited values into the collection and saves the feature.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Linq;

using OSGeo.MapGuide;
using System.Collections.Specialized;
using GalveNix;


  
namespace CALVETIA.Extensions.FeatureEdit
{
    /// <summary>
    /// Feature Editor
    /// </summary>        
    public partial class FeatureEdit : System.Web.UI.Page
    {
        #region Fields

        Boolean iseditmode = false;
        FeatPropertyCollection fpCollection;

        #endregion

        #region ...

        /// <summary>
        /// To override the Init
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            _FeatureCard.ModeChanging += new DetailsViewModeEventHandler(_FeatureCard_ModeChanging);
            _FeatureCard.ItemUpdating += new DetailsViewUpdateEventHandler(_FeatureCard_ItemUpdating);
            _FeatureCard.DataBound += new EventHandler(_FeatureCard_DataBound);
        }

        /// <summary>
        /// Get request parameters
        /// </summary>
        /// <returns></returns>
        public NameValueCollection GetRequestParameters()
        {
            if ("POST" == HttpContext.Current.Request.HttpMethod)
            {
                return HttpContext.Current.Request.Form;
            }
            else
            {
                return HttpContext.Current.Request.QueryString;
            }
        }


        #endregion //...

        #region Page Events

        /// <summary>
        /// Page Load
        /// </summary>       
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                int mgProjectId;
                if (!IsPostBack)
                {
                    #region we are not in postback
                    // Only the exact value "1" turns on edit mode. The ViewState key is added only
                    // in that case, and its presence later decides whether the footer buttons are
                    // added.
                    if (GetRequestParameters()["isedit"] == "1")
                    {
                        iseditmode = true;
                        ViewState.Add("isedit", GetRequestParameters()["isedit"]);
                    }
                    else
                    {
                        iseditmode = false;
                    }

                    if (!int.TryParse(GetRequestParameters()["mgProjectId"], out mgProjectId))
                        return;

                    ViewState.Add("mgProjectId", mgProjectId);

                    // On a first load the session value always comes from the request, replacing
                    // whatever the session held before.
                    Session["SESSION"] = GetRequestParameters()["SESSION"];

                    // A copy is kept in ViewState so a postback can put the session value back if
                    // the session has lost it.
                    ViewState.Add("mgSessionId", GetRequestParameters()["SESSION"]);
                    #endregion
                }

                else
                {
                    if (Session["SESSION"] == null)
                    {
                        Session["SESSION"] = ViewState["mgSessionId"];
                    }

                    mgProjectId = (int)ViewState["mgProjectId"];
                }

                // Built on every request from the project id, and used for the selection, the map
                // and the property collection.
                SiteUtilities siteUtilities = new SiteUtilities(new MapSettings(mgProjectId));

                if (!IsPostBack)
                {
                    #region we are not in postback

                    // With nothing selected there is no layer, and the empty filter below says so.
                    MgLayer layer = siteUtilities.Selection.GetLayers() == null ? null : (MgLayer)siteUtilities.Selection.GetLayers()[0];

                    // Get filter from selection

                    string filter = layer == null ? "" : siteUtilities.Selection.GenerateFilter(layer, layer.FeatureClassName);

                    // Response.End stops the page here, so the lines below run only with a
                    // non-empty filter, which also means a layer was found.
                    if (filter == "")
                    {
                        Response.Write("האופציה הזו לא קיימת לפרית הזה.");
                        Response.End();
                    }

                    ViewState.Add("LayerName", layer.Name);
                    ViewState.Add("Filter", filter);
                    // This must run after LayerName is in ViewState, because getSdfFile reads it.
                    getSdfFile(siteUtilities);
                    #endregion
                }

                // Get properties from selection

                fpCollection = new FeatPropertyCollection(siteUtilities, ViewState["LayerName"].ToString(), ViewState["Filter"].ToString());

                // SDF file editor include
                if (ViewState["SdfFile"] != null)
                {
                    // The lookup file name goes into a hidden field for the page, and the
                    // collection loads its lookup values from that file.
                    SdfFileName.Value = ViewState["SdfFile"].ToString();
                    fpCollection.FillLookUpValues(ViewState["SdfFile"].ToString());
                }

                // Sets the feature details card
                _HeaderText.Text = fpCollection.LegendLabel;

                // Create property fields
                _FeatureCard.Fields.Clear();

                // Fields added in code are not kept by the DetailsView, so they are cleared and
                // rebuilt on every request, with one template field per property.
                foreach (var kvp in fpCollection.PropertiesCollection)
                {
                    // create template field
                    TemplateField templateField = new TemplateField();

                    // ViewState["SdfFile"] is always set on the first load, as an empty string
                    // when no file matches, so it is present here.
                    editPropertyFieldTemplate editTemplate = new editPropertyFieldTemplate(kvp.Value, ViewState["SdfFile"].ToString());
                    viewPropertyFieldTemplate viewTemplate = new viewPropertyFieldTemplate(kvp.Value);

                    templateField.EditItemTemplate = editTemplate;
                    templateField.ItemTemplate = viewTemplate;

                    templateField.HeaderText = kvp.Value.Alias;
                    _FeatureCard.Fields.Add(templateField);
                }

                // Add buttons footer
                if (ViewState["isedit"] != null)
                {
                    // The footer shows an Edit button in read-only mode and Update/Cancel in edit
                    // mode. These built-in DetailsView command names raise ModeChanging and
                    // ItemUpdating.
                    System.Web.UI.WebControls.TemplateField footerTemplate = new System.Web.UI.WebControls.TemplateField();
                    viewFooterTemplate footerEditTemplate = new viewFooterTemplate();
                    editFooterTemplate footerUpdateTemplate = new editFooterTemplate();

                    footerTemplate.ItemTemplate = footerEditTemplate;
                    footerTemplate.EditItemTemplate = footerUpdateTemplate;
                    footerTemplate.ShowHeader = false;

                    _FeatureCard.Fields.Add(footerTemplate);
                }

                // Feature View and properties
                _FeatureCard.AutoGenerateRows = false;
                // Binding raises DataBound, which fills the field controls from the property
                // collection.
                _FeatureCard.DataSource = fpCollection.FeatureDataSet;
                _FeatureCard.DataBind();
            }

            catch (InvalidOperationException ex)
            {
                // log exception to database
                ErrorLog log = new ErrorLog(System.Configuration.ConfigurationManager.ConnectionStrings["ErrorLogConnectionString"].ConnectionString);
                // Only InvalidOperationException is logged, through the ErrorLogConnectionString
                // connection. Other exceptions propagate.
                log.AddError(ex);
            }
        }

        /// <summary>
        /// Load Sdf layer and sets the lookup values
        /// </summary> 
        private void getSdfFile(SiteUtilities siteUtilities)
        {
            // The layer saved under LayerName is looked up in the map to get its feature source
            // id, which is the key into the XML config.
            string sourceId = siteUtilities.Map.GetLayers().GetItem(ViewState["LayerName"].ToString()).FeatureSourceId;

            string sdfFileName = string.Empty;
            XmlDocument sdfConfig = new XmlDocument();
            // With no resolver, the config load does not fetch external DTDs or entities.
            sdfConfig.XmlResolver = null;
            sdfConfig.Load(Server.MapPath("~/XML/SDF_Files.xml"));
            // This selects the FeatureSource element whose ID attribute equals the layer's source
            // id. If none matches, the layer has no lookup file.
            XmlNode sdfNode = sdfConfig.SelectSingleNode(string.Format("/root/FeatureSource[@ID=\"{0}\"]", sourceId));
            if (sdfNode != null)
            {
                // The file attribute names the lookup file, and the editor panel is shown only
                // when a match exists.
                sdfFileName = sdfNode.Attributes["file"].InnerText;
                SdfEditorPanel.Visible = true;              
            }

            // Stored even when empty, so later requests see a non-null value and pass an empty
            // name on.
            ViewState.Add("SdfFile", sdfFileName);
        }

        /// <summary>
        /// Sets the feature edit mode
        /// </summary> 
        private void _FeatureCard_ModeChanging(object sender, DetailsViewModeEventArgs e)
        {
            DetailsView senderGrid = (DetailsView)sender;
            // With the data source set in code, the view changes mode only through this handler.
            // Cancel also arrives here with ReadOnly as the new mode.
            senderGrid.ChangeMode(e.NewMode);
            senderGrid.DataBind();
        }

        /// <summary>
        /// Applys edits to database
        /// </summary>
        private void _FeatureCard_ItemUpdating(object sender, DetailsViewUpdateEventArgs e)
        {
            DetailsView senderGrid = (DetailsView)sender;
            // The underlying DataRow is taken so that edited values also show when the view
            // rebinds.
            DataRow objRow = ((System.Data.DataRowView)senderGrid.DataItem).Row;

            if (e.Cancel == false)
            {
                //Get textbox or dropdownlist values excluding Primery Key
                List<string> pPrimary = new List<string>();

                // This walks every row and cell but looks only at controls placed directly in a
                // cell. Each control's ID must equal a property name, since it indexes
                // PropertiesCollection.
                for (int j = 0; j < senderGrid.Rows.Count; j++)
                {
                    for (int i = 0; i < senderGrid.Rows[j].Cells.Count; i++)
                    {
                        for (int k = 0; k < senderGrid.Rows[j].Cells[i].Controls.Count; k++)
                        {
                            Control ctrl = senderGrid.Rows[j].Cells[i].Controls[k];
                            // The exact-type checks mean that subclasses of TextBox, DropDownList
                            // or CheckBox are not picked up.
                            if (ctrl.GetType() == typeof(TextBox))
                            {
                                TextBox txtBox = (TextBox)ctrl;
                                fpCollection.PropertiesCollection[txtBox.ID].Value = txtBox.Text;
                                objRow[txtBox.ID] = txtBox.Text;
                            }
                            else if (ctrl.GetType() == typeof(DropDownList))
                            {
                                DropDownList lookupBox = (DropDownList)ctrl;
                                fpCollection.PropertiesCollection[lookupBox.ID].Value = lookupBox.SelectedValue;
                                objRow[lookupBox.ID] = lookupBox.SelectedValue;
                            }
                            else if (ctrl.GetType() == typeof(CheckBox))
                            {
                                CheckBox checkBox = (CheckBox)ctrl;
                                // Checkboxes store a bool, while text boxes and dropdowns store
                                // strings.
                                fpCollection.PropertiesCollection[checkBox.ID].Value = checkBox.Checked;
                                objRow[checkBox.ID] = checkBox.Checked;
                            }
                        }
                    }
                }
            }

            // Update feature
            fpCollection.UpdateFeature(ViewState["Filter"].ToString());

            // After saving, the view returns to read-only and rebinds to show the new values.
            senderGrid.ChangeMode(DetailsViewMode.ReadOnly);
            senderGrid.DataBind();
        }

        /// <summary>
        /// Applys lookup values to look up property controls
        /// </summary>
        private void _FeatureCard_DataBound(object sender, EventArgs e)
        {
            DetailsView senderGrid = sender as DetailsView;

            // The data source is set again here so that later binds use the collection's current
            // data set.
            _FeatureCard.DataSource = fpCollection.FeatureDataSet;
            DataRowView dr = senderGrid.DataItem as DataRowView;

            // .. views
            foreach (var kvp in fpCollection.PropertiesCollection)
            {
                // Controls are found by property name. A property with no matching control in the
                // current mode is skipped.
                Control ctrl = _FeatureCard.FindControl(kvp.Key);

                if (ctrl == null)
                    continue;

                if (ctrl.GetType() == typeof(TextBox))
                {
                    TextBox txtBox = ctrl as TextBox;

                    // Text boxes take their value from the bound data item, formatted with "{0}".
                    txtBox.Text = DataBinder.Eval(_FeatureCard.DataItem, kvp.Key, "{0}");
                }
                else if (ctrl.GetType() == typeof(Label))
                {
                    Label label = ctrl as Label;

                    if (kvp.Value.Value != null)
                    {
                        // Labels show the HTML-encoded property value. A null value leaves the
                        // label text unchanged.
                        label.Text = HttpUtility.HtmlEncode(kvp.Value.Value.ToString());
                    }
                }
                else if (ctrl.GetType() == typeof(CheckBox))
                {
                    CheckBox checkbox = ctrl as CheckBox;
                    // Checked only when the value is non-null and bool.Parse reads it as true, for
                    // example "True" in any letter case.
                    checkbox.Checked = kvp.Value.Value != null && bool.Parse(kvp.Value.Value.ToString());

                    Label lbl = (Label)_FeatureCard.FindControl("lbl_" + kvp.Key);
                    if (lbl != null)
                    {
                        // A companion label named lbl_ plus the property name shows a yes or no
                        // text next to the checkbox.
                        lbl.Text = checkbox.Checked ? "(כן)" : "(לא)";
                    }
                }

                // A control named after the property plus _txt marks a lookup property whose code
                // is shown as its text.
                Control ctrlLookupView = _FeatureCard.FindControl(kvp.Key + "_txt");

                // Apply the lookup values to the look up controls
                if (ctrlLookupView != null)
                {
                    // The stored value is converted to an int and matched against the lookup keys.
                    // For example, a value of 3 shows the text stored under key 3.
                    var dictionary = kvp.Value.LookUpValues.Where(x => (x.Key == Convert.ToInt32(kvp.Value.Value)));
                    foreach (KeyValuePair<int, string> item in dictionary)
                    {
                        Label lookupTextBox = ctrlLookupView as Label;
                        lookupTextBox.Text = item.Value;
                        // Only the first matching lookup entry is used.
                        break;
                    }
                }
            }
        }

        #endregion // Page Events
    }
}
