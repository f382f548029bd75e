/*
 * Shows one map feature's attributes in a DetailsView card and writes edits back to that feature.
 * A host calls Activate with a helper and feature, and Page_Load then rebuilds the card's template
 * rows from the feature's properties and binds its data set. The DataBound handler fills the
 * display controls from the properties. ItemUpdating copies edited values into both the feature
 * and the bound row, saves through UpdateFeature with Filter, returns to read-only and raises
 * RefreshRequired.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CALVETIA.Core;
using GalveNix.Core;
using OSGeo.MapGuide;
using WebUI.Controls;

namespace CALVETIA.Controls
{
    public class FeatureEditorControl : System.Web.UI.UserControl
    {
        protected DetailsView _FeatureCard;
        protected Panel SdfEditorPanel;
        protected HiddenField SdfFileName;

        private bool _activated;
        private Feature _feature;
        private ZenvivelMgHelper _helper;

        public event EventHandler<ErrorEventArgs> ControlError;

        public event EventHandler RefreshRequired;

        protected void _FeatureCard_DataBound(object sender, EventArgs e)
        {
            // Before Activate supplies a feature this handler does nothing.
            if (_feature != null)
            {
                _FeatureCard.DataSource = _feature.FeatureDataSet;

                foreach (var property in _feature.Properties)
                {
                    // Controls are found by property key, so a property whose template made no
                    // control with that ID is skipped.
                    var control = _FeatureCard.FindControl(property.Key);
                    if (control == null)
                        continue;

                    // The exact type is compared, so a subclass of TextBox, Label or CheckBox
                    // matches none of these branches.
                    if (control.GetType() == typeof(TextBox))
                    {
                        var textBox = (TextBox)control;
                        textBox.Text = DataBinder.Eval(_FeatureCard.DataItem, property.Key, "{0}");
                        // A DateTime whose formatted text begins with 01/01/0001, the form the
                        // default DateTime value takes in common date formats, is shown as an
                        // empty box.
                        if (property.Value.PropertyType == MgPropertyType.DateTime && textBox.Text.StartsWith("01/01/0001"))
                        {
                            textBox.Text = string.Empty;
                        }
                    }
                    else if (control.GetType() == typeof(Label))
                    {
                        var label = (Label)control;
                        // A null value leaves the label with whatever text the template gave it.
                        if (property.Value.Value != null)
                        {
                            label.Text = property.Value.DisplayedValue;
                        }
                    }
                    else if (control.GetType() == typeof(CheckBox))
                    {
                        var checkBox = (CheckBox)control;
                        // A non-null value must be text that bool.Parse accepts ("True" or "False"
                        // in any case), or this throws; null leaves the box unchecked.
                        checkBox.Checked = property.Value.Value != null && bool.Parse(property.Value.Value.ToString());
                        // The companion control is cast to Label, so a non-Label control with the
                        // lbl_ ID would throw; when it is missing, the checkbox alone shows the
                        // state.
                        var checkLabel = (Label)_FeatureCard.FindControl("lbl_" + property.Key);
                        if (checkLabel != null)
                        {
                            checkLabel.Text = checkBox.Checked ? "(כן)" : "(לא)";
                        }
                    }

                    // A property with a matching "_txt" label shows its lookup text, not its raw
                    // value. A null value converts to 0, and non-numeric text throws. For example,
                    // a value of 3 with lookups {3: "Open"} sets the label to "Open"; only the
                    // first match is used.
                    var lookupControl = _FeatureCard.FindControl(property.Key + "_txt");
                    if (lookupControl != null)
                    {
                        int val = Convert.ToInt32(property.Value.Value);
                        foreach (var lookup in property.Value.LookUpValues.Where(x => x.Key == val))
                        {
                            var lookupLabel = (Label)lookupControl;
                            lookupLabel.Text = lookup.Value;
                            break;
                        }
                    }
                }
            }
        }

        protected void _FeatureCard_ItemUpdating(object sender, DetailsViewUpdateEventArgs e)
        {
            var view = (DetailsView)sender;
            // The card must be bound to a DataTable or DataSet so that DataItem is a DataRowView.
            DataRow row = ((DataRowView)view.DataItem).Row;

            // When another handler has cancelled, no values are copied, but the save, mode change
            // and refresh below still run.
            if (!e.Cancel)
            {
                for (int r = 0; r < view.Rows.Count; r++)
                {
                    for (int c = 0; c < view.Rows[r].Cells.Count; c++)
                    {
                        for (int i = 0; i < view.Rows[r].Cells[c].Controls.Count; i++)
                        {
                            var control = view.Rows[r].Cells[c].Controls[i];
                            if (control.GetType() == typeof(TextBox))
                            {
                                var textBox = (TextBox)control;
                                // Each editable control's ID must be both a property key and a
                                // column of the row, since the value goes into both.
                                _feature.Properties[textBox.ID].Value = textBox.Text;
                                row[textBox.ID] = textBox.Text;
                            }
                            else if (control.GetType() == typeof(DropDownList))
                            {
                                var dropDown = (DropDownList)control;
                                _feature.Properties[dropDown.ID].Value = dropDown.SelectedValue;
                                row[dropDown.ID] = dropDown.SelectedValue;
                            }
                            else if (control.GetType() == typeof(CheckBox))
                            {
                                var checkBox = (CheckBox)control;
                                _feature.Properties[checkBox.ID].Value = checkBox.Checked;
                                row[checkBox.ID] = checkBox.Checked;
                            }
                        }
                    }
                }
            }

            // Filter must already identify the feature's record, since it is handed to the update.
            _feature.UpdateFeature(Filter);
            view.ChangeMode(DetailsViewMode.ReadOnly);
            // Rebinding after the switch to read-only shows the saved values in the view
            // templates.
            view.DataBind();
            ForceRefresh();
        }

        protected void _FeatureCard_ModeChanging(object sender, DetailsViewModeEventArgs e)
        {
            var view = (DetailsView)sender;
            // The card is bound through DataSource and not a data source control, so the mode
            // switch and rebind have to be done here.
            view.ChangeMode(e.NewMode);
            view.DataBind();
        }

        public void Activate(ZenvivelMgHelper helper, Feature feature)
        {
            _helper = helper;
            _feature = feature;
            _activated = true;
        }

        public void FeatureCard_Init()
        {
            try
            {
                // Only a non-empty SDF path shows the editor panel; that path is then passed to
                // every edit template.
                if (!string.IsNullOrEmpty(_helper.GetSdfFile(_feature.Layer.GetFeatureSourceId())))
                {
                    SdfFileName.Value = _helper.GetSdfFile(_feature.Layer.GetFeatureSourceId());
                    SdfEditorPanel.Visible = true;
                }

                // Fields are rebuilt on each load, so clearing first keeps rows from doubling.
                _FeatureCard.Fields.Clear();

                // Rows are ordered by OrderId, with Alias breaking ties.
                foreach (var property in _feature.Properties.OrderBy(x => x.Value.OrderId).ThenBy(x => x.Value.Alias))
                {
                    var field = new TemplateField
                    {
                        EditItemTemplate = new EditPropertyFieldTemplate(property.Value, SdfFileName.Value),
                        ItemTemplate = new ViewPropertyFieldTemplate(property.Value),
                        HeaderText = property.Value.Alias
                    };
                    _FeatureCard.Fields.Add(field);
                }

                var footerField = new TemplateField();
                var viewFooter = new ViewFooterTemplate();
                var editFooter = new EditFooterTemplate();
                footerField.ItemTemplate = viewFooter;
                footerField.EditItemTemplate = editFooter;
                footerField.ShowHeader = false;
                footerField.ItemStyle.BackColor = Color.FromArgb(255, 255, 192);
                _FeatureCard.Fields.Add(footerField);
                // The one footer field is added at both ends. With 3 properties the card has 5
                // fields, and the footer sits at indexes 0 and 4.
                _FeatureCard.Fields.Insert(0, footerField);

                // With automatic rows off, only the template fields built above are shown.
                _FeatureCard.AutoGenerateRows = false;
                _FeatureCard.DataSource = _feature.FeatureDataSet;
                _FeatureCard.DataBind();
            }
            catch (InvalidOperationException ex)
            {
                // Only InvalidOperationException is forwarded; with no subscriber it is dropped.
                var handler = ControlError;
                if (handler != null)
                {
                    handler(this, new ErrorEventArgs(ex));
                }
            }
        }

        private void ForceRefresh()
        {
            if (RefreshRequired != null)
            {
                RefreshRequired(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Wiring the handlers in OnInit on every request makes them present before postback events
        /// for mode changes and updates fire.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            _FeatureCard.ModeChanging += _FeatureCard_ModeChanging;
            _FeatureCard.ItemUpdating += _FeatureCard_ItemUpdating;
            _FeatureCard.DataBound += _FeatureCard_DataBound;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            _activated = true;
            // Since _activated was just set, whether the card is built depends only on Activate
            // having supplied a helper.
            if (_activated && _helper != null)
            {
                FeatureCard_Init();
            }
        }

        public bool EditMode
        {
            // True in both Edit and Insert modes.
            get { return _FeatureCard.CurrentMode != DetailsViewMode.ReadOnly; }
            set
            {
                // Setting true has no effect; only false forces read-only mode.
                if (!value)
                {
                    _FeatureCard.ChangeMode(DetailsViewMode.ReadOnly);
                }
            }
        }

        public string Filter { get; set; }

        public string LayerLegend { get; set; }
    }
}
