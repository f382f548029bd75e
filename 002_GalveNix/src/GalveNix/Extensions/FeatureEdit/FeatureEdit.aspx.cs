using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Specialized;
using GalveNix;
using GalveNix.Extensions.markup;
using OSGeo.MapGuide;
using GalveNix.Extensions.FeatureEdit;

namespace GalveNix.Extensions.FeatureEdit
{
    public partial class FeatureEdit : System.Web.UI.Page
    {
        /// <summary>
        /// This is rebuilt on every request in Page_Load, so the event handlers that run later in
        /// the same request always see a filled collection.
        /// </summary>
        FeatPropertyCollection fpCollection = null;

        /// <summary>
        /// This is set only on the first load. Postbacks decide edit mode from ViewState["isedit"]
        /// instead.
        /// </summary>
        bool iseditmode;

        /// <summary>
        /// Runs once for a given page request
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Setup events
            _FeatureCard.ModeChanging += new DetailsViewModeEventHandler(this._FeatureCard_ModeChanging);
            _FeatureCard.ItemUpdating += new DetailsViewUpdateEventHandler(this._FeatureCard_ItemUpdating);
            _FeatureCard.DataBound += new EventHandler(this._FeatureCard_DataBound);
        }

        /// <summary>
        /// Get a copy of the request parameters.
        /// We need to reparse the parameters because the AJAX viewer uses HTTP POST instead of GET (which the other viewers use)
        /// </summary>
        /// <returns>NameValueCollection containing the request parameters.</returns>
        public NameValueCollection GetRequestParameters() 
        { 
            // Form fields are read for POST requests and the query string for everything else.
            // Parameters sent the other way are not seen.
            if (HttpContext.Current.Request.HttpMethod == "POST") 
            { 
                return HttpContext.Current.Request.Form; 
            } 
            else 
            { 
                return HttpContext.Current.Request.QueryString; 
            } 
        } 

        /// <summary>
        /// Page loading.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {   
                int projectId;
                // Request parameters are read only on the first load. Postbacks take the project
                // id and session from ViewState.
                if (!IsPostBack)
                {  
                    //get property werre the page called from project is edit or view
                    if (GetRequestParameters()["isedit"] == "1")
                    {
                        iseditmode = true;
                        // The key is stored only when the page is in edit mode. Its presence alone
                        // later decides whether the edit and save footer is added.
                        ViewState.Add("isedit", GetRequestParameters()["isedit"]);
                    }
                    else
                        iseditmode = false;

                    //get property project id which holds all technical data about the MGOS selection File and mapnames and etc...

                    if (!int.TryParse(GetRequestParameters()["mgProjectId"], out projectId))
                    {
                        // Without a numeric project id the page renders with no card and no error.
                        return;
                    }
                    ViewState.Add("mgProjectId", projectId);
                    Session["SESSION"]=GetRequestParameters()["SESSION"];
                    ViewState.Add("mgSessionId", GetRequestParameters()["SESSION"]);
                }
                else
                {
                    // If the server session was lost, the MapGuide session id kept in ViewState is
                    // restored into it.
                    if (Session["SESSION"] == null)
                        Session["SESSION"] = ViewState["mgSessionId"];

                    // This cast expects the int stored on the first load. Without it, the
                    // ViewState lookup returns null and the cast throws.
                    projectId = ((int)ViewState["mgProjectId"]);
                }
                //send to site utilities constructor the map settings which compiled from project id saved in view state 
                //from that the connection with map guide and the selection is being built
                SiteUtilities siteUtilities = new SiteUtilities(new MapSettings(projectId));

                // The layer and filter are computed once from the current selection and then kept
                // in ViewState. Later postbacks keep editing the same feature even if the map
                // selection changes.
                if (!IsPostBack)
                {
                    // Take the first layer from the selected features; with none selected there is no layer
                    MgLayer layer = siteUtilities.Selection.GetLayers() == null ? null : (MgLayer)siteUtilities.Selection.GetLayers()[0];
                    // Generate filter based on selected features
                    string filter = layer == null ? "" : siteUtilities.Selection.GenerateFilter(layer, layer.FeatureClassName);

                    // An empty filter means the selection gives no features for this layer. The
                    // message is written and the response ends.
                    if (filter == "")
                    {
                        Response.Write("האופציה הזו לא קיימת לפרית הזה.");
                        // Response.End aborts the rest of the request, so nothing below runs in
                        // this case.
                        Response.End();
                    }

                    ViewState.Add("LayerName", layer.Name);
                    ViewState.Add("Filter", filter);

                    // This must run after LayerName is stored, because it reads that key to find
                    // the feature source.
                    getSdfFile(siteUtilities);
                }
                // Create colletion of editable features from selected features (and SDF file)

                fpCollection = new FeatPropertyCollection(siteUtilities, ViewState["LayerName"].ToString(), ViewState["Filter"].ToString());
                // This key is empty when no file entry matches the layer, and absent only when the
                // first load returned early.
                if (ViewState["SdfFile"] != null)
                {
                    SdfFileName.Value = ViewState["SdfFile"].ToString();
                    fpCollection.FillLookUpValues(ViewState["SdfFile"].ToString());
                }
               
                _HeaderText.Text = fpCollection.LegendLabel;

                // Generate fields for view
         
                _FeatureCard.Fields.Clear();
         
                // Fields are recreated on every request, including postbacks. Edit controls must
                // exist with the same IDs before the posted values are read in ItemUpdating.
                foreach (KeyValuePair<string, FeatProperty> item in fpCollection.PropertiesCollection)
                {
                    TemplateField tf = new TemplateField();
                    // Each edit template gets the lookup file name. An empty name means the layer
                    // has no lookup file.
                    ITemplate editT = new editPropertyFieldTemplate(item.Value,ViewState["SdfFile"].ToString());
                    ITemplate viewT = new viewPropertyFieldTemplate(item.Value);
                    tf.EditItemTemplate = editT;
                    tf.ItemTemplate = viewT;
                    tf.HeaderText = item.Value.Alias;
                    _FeatureCard.Fields.Add(tf);
                }
                // The command footer is added only in edit mode. In view mode the card has no way
                // to enter editing.
                if (ViewState["isedit"] != null)
                {
                    // Generate footer for view
                    TemplateField footer = new TemplateField();
                    ITemplate viewFooter = new viewFooterTemplate();
                    ITemplate editFooter = new editFooterTemplate();
                    footer.ItemTemplate = viewFooter;
                    footer.EditItemTemplate = editFooter;
                    footer.ShowHeader = false;
                    _FeatureCard.Fields.Add(footer);
                }       
                // Only the template fields built above are shown, not columns inferred from the
                // data set.
                _FeatureCard.AutoGenerateRows = false;
                _FeatureCard.DataSource = fpCollection.FeatureDataSet;
                _FeatureCard.DataBind();
            }
            catch (System.InvalidOperationException ex)
            {
                // Only InvalidOperationException is logged. Any other exception propagates to the
                // page.
                CALVETIA.ErrorLog myLog = new CALVETIA.ErrorLog(ConfigurationManager.ConnectionStrings["ErrorLogConnectionString"].ConnectionString);
                myLog.AddError(ex);
            }
        }

        /// <summary>
        /// Looks up the lookup-value file for the selected layer's feature source in
        /// XML/SDF_Files.xml. The editor panel is shown only when an entry is found.
        /// </summary>
        private void getSdfFile(SiteUtilities siteUtilities)
        {
            // Get the selected feature's layer's feature source

            string selFeatSourceId = siteUtilities.Map.GetLayers().GetItem(ViewState["LayerName"].ToString()).FeatureSourceId;
            string fileName = string.Empty;

            // Get path of SDF file from the xml according to the feature source id

            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(Server.MapPath("~/XML/SDF_Files.xml"));

            // The feature source id is placed inside a double-quoted XPath literal. An id
            // containing a double quote would break the expression.
            XmlNode xNode = xDoc.SelectSingleNode(string.Format("/root/FeatureSource[@ID=\"{0}\"]", selFeatSourceId));

            // With no match, the file name stays empty and the panel stays hidden.
            if (xNode != null)
            {
                fileName = xNode.Attributes["file"].InnerText;
                SdfEditorPanel.Visible = true;
            }
         
            // Store the sdf file name in a viewstate

            ViewState.Add("SdfFile", fileName);
        }

        /// <summary>
        /// Change edit mode and rebind grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _FeatureCard_ModeChanging(object sender, DetailsViewModeEventArgs e)
        {
           
            DetailsView dv = (DetailsView)sender;
          
            // whe main grid changing to another mod (edit to view or view to edit)
            // then it should reload its data from prepared dataset with current data values
            dv.ChangeMode(e.NewMode);
       
            // The card is rebound after the mode switch so the new mode's templates are built from
            // the current data set.
            dv.DataBind();
        }

        /// <summary>
        /// Update the feature and rebind grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _FeatureCard_ItemUpdating(object sender, DetailsViewUpdateEventArgs e)
        {
            DetailsView dv = (DetailsView)sender;
            // This is the data row shown in the card. It is updated alongside the property
            // collection so the rebind below shows the edited values.
            DataRow dr=((DataRowView)dv.DataItem).Row;
            // If the event is not cancled, prepare the collection to update the feature
            if (!e.Cancel)
            {
                List<string> selectedProp = new List<string>();
                // Every edit control is found by walking rows, cells and child controls. Each
                // control's ID must equal a property key, or the indexer throws.
                for (int i = 0; i < dv.Rows.Count; i++)
                {
                    
                    for (int j = 0; j < dv.Rows[i].Cells.Count; j++)
                    {
                      
                        
                        for (int k = 0; k < dv.Rows[i].Cells[j].Controls.Count; k++)
                        {
                            //בשביל למצוא את השדות ממיר את כל הערכים לשדות
                            Control cntrl = dv.Rows[i].Cells[j].Controls[k];//Access the control at index k within the cell
                            // Exact type checks are used, so subclasses of these controls are not
                            // read.
                            if (cntrl.GetType() == typeof(TextBox))
                            {
                                TextBox tb =(TextBox)cntrl;
                                fpCollection.PropertiesCollection[tb.ID].Value = tb.Text;
                                dr[tb.ID] = tb.Text;
                            }
                            else if (cntrl.GetType() == typeof(DropDownList))
                            {
                                DropDownList ddl = (DropDownList)cntrl;
                                fpCollection.PropertiesCollection[ddl.ID].Value = ddl.SelectedValue;
                                dr[ddl.ID] = ddl.SelectedValue;
                            
                            }
                            else if (cntrl.GetType() == typeof(CheckBox))
                            {
                                CheckBox chk = (CheckBox)cntrl;
                                // Check boxes store a bool, whereas text boxes and drop-downs
                                // store strings.
                                fpCollection.PropertiesCollection[chk.ID].Value =chk.Checked;
                                dr[chk.ID] = chk.Checked;

                            }


                        }

                    }

                }

            }
            // Execute the stored procedure to update the feature
            fpCollection.UpdateFeature(ViewState["Filter"].ToString());
            // After saving, the card returns to read-only mode and is rebound so the saved values
            // are shown.
            dv.ChangeMode(DetailsViewMode.ReadOnly);
            dv.DataBind();
        }

        /// <summary>
        /// Update labels and auto complete values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _FeatureCard_DataBound(object sender, EventArgs e)
        {
            DetailsView dv = sender as DetailsView;
            // The data source is set again here because DataBound also fires after the rebinds in
            // the event handlers.
            _FeatureCard.DataSource = fpCollection.FeatureDataSet;
            object dr = dv.DataItem;
            // Loop through database properties and update their labels
            foreach (KeyValuePair<string, FeatProperty> item in fpCollection.PropertiesCollection)
            {
                // Find the text box that represents this feature-property
                Control c = _FeatureCard.FindControl(item.Key);

                // If the FIndControl function return null objct so skip it (or else it is sufaith for crush)           
                if (c != null)
                {
                    // Set its value
                    if (c.GetType() == typeof(TextBox))
                    {
                        TextBox tb = c as TextBox;
                        // Text boxes take their value from the bound data item. Labels and check
                        // boxes below use the property collection instead.
                        tb.Text = DataBinder.Eval(_FeatureCard.DataItem, item.Key, "{0}");
                    }
                    else if (c.GetType() == typeof(Label))
                    {
                        Label lbl = c as Label;
                        // We already have values from dt so lets put in inside lol
                        if (item.Value.Value!=null)
                        lbl.Text = HttpUtility.HtmlEncode(item.Value.Value.ToString());
                    }
                    else if (c.GetType() == typeof(CheckBox))
                    {
                        CheckBox chk = c as CheckBox;
                        // bool.Parse throws unless the value's text is "True" or "False", ignoring
                        // case. A null value leaves the box unchecked.
                        chk.Checked = item.Value.Value != null && bool.Parse(item.Value.Value.ToString());
                        //בשביל להציג אפל או אקס ליד התצוגה מקדימה
                        Label checkLabel = (Label)_FeatureCard.FindControl("lbl_" + item.Key);
                        // The companion label "lbl_" + key is optional and is filled only when it
                        // exists.
                        if (checkLabel!= null)
                        {
                            checkLabel.Text = (chk.Checked ? "(כן)" : "(לא)");
                        }


                    }
                    // A "_txt" label shows the lookup text for the stored code. The value must
                    // convert to int, and with no matching code the label is left unchanged.
                    Control cntrl = _FeatureCard.FindControl(item.Key + "_txt");
                    if (cntrl != null)
                    {
                        //מרכיב את השדה למרות שזה לא חייב
                        Dictionary<int, string> values = item.Value.LookUpValues;
                        var results = from value in values where value.Key == Convert.ToInt32(item.Value.Value) select value;
                        foreach (KeyValuePair<int, string> vk in results)
                        {
                            ((Label)cntrl).Text = vk.Value;
                            // Only the first match is used. Dictionary keys are unique, so there
                            // is at most one anyway.
                            break;
                        }
                    
                    }

                

                }
            }
        }
    }
}
