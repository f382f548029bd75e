/*
 * Shows one map feature in a DetailsView and lets the user edit and save it. A host calls Activate
 * with a helper and a Feature. On Load the control builds one template row per feature property
 * plus an edit-button row, then binds the feature's data set. On DataBound it copies each
 * property's value into the control with the same ID. On update it writes the edited control
 * values back to both the feature and the bound row, saves the feature with Filter, and raises
 * RefreshRequired. An InvalidOperationException caught during setup is passed out through
 * ControlError.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using GalveNix.Core;
using OSGeo.MapGuide;

namespace GalveNix.Controls
{
    public partial class FeatureEditorControl : UserControl
    {
        private bool _activated;
        /// <summary>
        /// The feature being shown. While it is null, DataBound does nothing.
        /// </summary>
        private Feature _feature;
        /// <summary>
        /// Supplies the SDF file lookup for the feature's source. While it is null, Page_Load does
        /// not build the card.
        /// </summary>
        private ZenvivelMgHelper _helper;

        /// <summary>
        /// Passed to Feature.UpdateFeature when an edit is saved.
        /// </summary>
        public string Filter
        {
            get;
            set;
        }

        public string LayerLegend
        {
            get;
            set;
        }

        /// <summary>
        /// True in any mode other than ReadOnly. Setting true leaves the mode as it is, because
        /// edit mode is entered through the ModeChanging handler.
        /// </summary>
        public bool EditMode
        {
            get
            {
                return _FeatureCard.CurrentMode != DetailsViewMode.ReadOnly;
            }
            set
            {
                if (!value)
                {
                    _FeatureCard.ChangeMode(DetailsViewMode.ReadOnly);
                }
            }
        }

        /// <summary>
        /// Raised by FeatureCard_Init with the InvalidOperationException it caught.
        /// </summary>
        public event EventHandler<System.IO.ErrorEventArgs> ControlError;

        /// <summary>
        /// Raised after an update has been saved and the card rebound.
        /// </summary>
        public event EventHandler RefreshRequired;

        /// <summary>
        /// Fills controls by ID: each property key is looked up among the card's controls, and only
        /// a TextBox, Label or CheckBox gets a value. A separate control named key plus _txt, if
        /// present, shows the lookup text for the value.
        /// </summary>
        protected void _FeatureCard_DataBound(object sender, EventArgs e)
        {
            if (this._feature != null)
            {
                // Bind feature to details view
                this._FeatureCard.DataSource = _feature.FeatureDataSet;

                // Bind feature values to controls
                foreach (var kvp in _feature.Properties)
                {
                    var control = this._FeatureCard.FindControl(kvp.Key);
                    if (control != null)
                    {
                        if (control.GetType() == typeof(TextBox))
                        {
                            var textBox = (TextBox)control;
                            // The text comes from the bound data row's column of the same name,
                            // not from the property object.
                            textBox.Text = DataBinder.Eval(this._FeatureCard.DataItem, kvp.Key, "{0}");

                            if (kvp.Value.PropertyType == MgPropertyType.DateTime)
                            {
                                // Ugly fix ot the date issue
                                if (textBox.Text.StartsWith("01/01/0001"))
                                {
                                    // An unset date prints as 01/01/0001, so it is shown as an
                                    // empty box.
                                    textBox.Text = string.Empty;
                                }
                            }
                        }
                        else if (control.GetType() == typeof(Label))
                        {
                            var label = (Label)control;
                            // A null value keeps the label's current text rather than clearing it.
                            if (kvp.Value.Value != null)
                            {
                                label.Text = kvp.Value.DisplayedValue;
                            }
                        }
                        else if (control.GetType() == typeof(CheckBox))
                        {
                            var checkBox = (CheckBox) control;
                            // Throws if the value is not "True"/"False"; a null value leaves the box
                            // unchecked.
                            checkBox.Checked = kvp.Value.Value != null && bool.Parse(kvp.Value.Value.ToString());

                            // The optional lbl_ companion label shows a text chosen by the checked
                            // state.
                            var label = (Label) _FeatureCard.FindControl("lbl_" + kvp.Key);
                            if (label != null)
                            {
                                label.Text = checkBox.Checked ? "(כן)" : "(לא)";
                            }
                        }

                        // Handle dropdown list values
                        var linked = _FeatureCard.FindControl(kvp.Key + "_txt");
                        if (linked != null)
                        {

                            // Convert.ToInt32 turns a null value into 0. For example, value 3 with
                            // lookups {3: North} sets the label to North; since lookup keys are
                            // unique, at most one entry matches.
                            var val = Convert.ToInt32(kvp.Value.Value);
                            var keyValPair = from x in kvp.Value.LookUpValues where x.Key == val select x;
                            foreach (var languagePair in keyValPair)
                            {
                                var lbl = (Label) linked;
                                lbl.Text = languagePair.Value;
                                break;
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Copies every edited control back by walking each cell of each row. A control's ID must
        /// be both a feature property key and a column of the bound row. Only TextBox, DropDownList
        /// and CheckBox controls are read.
        /// </summary>
        protected void _FeatureCard_ItemUpdating(object sender, DetailsViewUpdateEventArgs e)
        {
            var view = (DetailsView)sender;
            // The row is updated too, so the rebind after saving shows the new values.
            var row = ((DataRowView) view.DataItem).Row;

            // When the update is cancelled, no values are copied, but the feature is still saved
            // and the card still returns to read-only.
            if (!e.Cancel)
            {
                for (var rowIndex = 0; rowIndex < view.Rows.Count; rowIndex++)
                {
                    for (var cellIndex = 0; cellIndex < view.Rows[rowIndex].Cells.Count; cellIndex++)
                    {
                        for (var controlIndex = 0; controlIndex < view.Rows[rowIndex].Cells[cellIndex].Controls.Count; controlIndex++)
                        {
                            var control = view.Rows[rowIndex].Cells[cellIndex].Controls[controlIndex];
                            if (control.GetType() == typeof(TextBox))
                            {
                                var textbBox = (TextBox)control;
                                // The FeatureProperty setter marks the property updated only when
                                // its text changes and the property is initialized. It throws
                                // InvalidOperationException for a value outside AviableValues.
                                this._feature.Properties[textbBox.ID].Value = textbBox.Text;
                                row[textbBox.ID] = textbBox.Text;
                            }
                            else if(control.GetType() == typeof(DropDownList))
                            {
                                var dropDownList = (DropDownList) control;
                                this._feature.Properties[dropDownList.ID].Value = dropDownList.SelectedValue;
                                row[dropDownList.ID] = dropDownList.SelectedValue;
                            }
                            else if(control.GetType() == typeof(CheckBox))
                            {
                                var checkbox = (CheckBox) control;
                                // Stored as a bool; GenerateProperty later parses it through
                                // ToString.
                                this._feature.Properties[checkbox.ID].Value = checkbox.Checked;
                                row[checkbox.ID] = checkbox.Checked;
                            }
                        }
                    }
                }
            }

            // Saving happens before switching to read-only, so an exception here leaves the card
            // in edit mode.
            this._feature.UpdateFeature(Filter);
            view.ChangeMode(DetailsViewMode.ReadOnly);
            view.DataBind();

            ForceRefresh();
        }

        /// <summary>
        /// With a DataSource set in code, DetailsView does not switch modes on its own, so the mode
        /// is changed here and the card rebound to render the new templates.
        /// </summary>
        protected void _FeatureCard_ModeChanging(object sender, DetailsViewModeEventArgs e)
        {
            var view = (DetailsView)sender;
            view.ChangeMode(e.NewMode);
            view.DataBind();
        }

        /// <summary>
        /// Must be called before this control's Load, for example from the host page's Load, which
        /// runs earlier. Otherwise the card is not built on that request.
        /// </summary>
        public void Activate(ZenvivelMgHelper helper, Feature feature)
        {
            this._helper = helper;
            this._feature = feature;
            this._activated = true;
        }

        /// <summary>
        /// Rebuilds all fields on every call, so they are recreated on each postback before the
        /// card's events run.
        /// </summary>
        public void FeatureCard_Init()
        {
            try
            {
                // SDF editor button
                if (!string.IsNullOrEmpty(_helper.GetSdfFile(_feature.Layer.GetFeatureSourceId())))
                {
                    SdfFileName.Value = _helper.GetSdfFile(_feature.Layer.GetFeatureSourceId());
                    SdfEditorPanel.Visible = true;
                }

                // Adding a TemplateFields with EditItemTemplate and ItemTemplate as wished
                _FeatureCard.Fields.Clear();
                // Rows follow OrderId, with ties broken by Alias. For example, (1,B), (0,C), (1,A)
                // gives the order C, A, B.
                foreach (var property in _feature.Properties.OrderBy(x => x.Value.OrderId).ThenBy(x => x.Value.Alias))
                {
                    // The edit template also receives SdfFileName.Value as it stands after the
                    // check above.
                    var field = new TemplateField
                    {
                        EditItemTemplate = new WebUI.Controls.EditPropertyFieldTemplate(property.Value, SdfFileName.Value),
                        ItemTemplate = new WebUI.Controls.ViewPropertyFieldTemplate(property.Value),
                        HeaderText = property.Value.Alias
                    };
                    
                    this._FeatureCard.Fields.Add(field);
                }

                // Adding "Edit" Button header
                var editButtonField = new TemplateField()
                                          {
                                              ItemTemplate = new WebUI.Controls.ViewFooterTemplate(),
                                              EditItemTemplate = new WebUI.Controls.EditFooterTemplate(),
                                              ShowHeader = false
                                          };
                editButtonField.ItemStyle.BackColor = System.Drawing.Color.FromArgb(255, 255, 192);
                // Note: Removing the following line might cause "Edit" buton to disapear when the last field is a "calculated" one
                this._FeatureCard.Fields.Add(editButtonField); 
                this._FeatureCard.Fields.Insert(0, editButtonField); // Add to list head as well

                // Rows come only from the template fields added above, not from the data set's
                // columns.
                this._FeatureCard.AutoGenerateRows = false;
                this._FeatureCard.DataSource = _feature.FeatureDataSet;
                this._FeatureCard.DataBind();
            }
            catch (InvalidOperationException e)
            {
                this.ControlError(this, new System.IO.ErrorEventArgs(e));
            }
        }

        private void ForceRefresh()
        {
            // Skips raising the event when nothing has subscribed.
            if (RefreshRequired != null)
            {
                RefreshRequired(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handlers are attached in OnInit so they are in place before the card's postback events
        /// are raised.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this._FeatureCard.ModeChanging += this._FeatureCard_ModeChanging;
            this._FeatureCard.ItemUpdating += this._FeatureCard_ItemUpdating;
            this._FeatureCard.DataBound += this._FeatureCard_DataBound;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            this._activated = true;

            // The card is built only once Activate has supplied a helper.
            if (this._activated && this._helper != null)
            {
                this.FeatureCard_Init();
            }
        }
    }
}
