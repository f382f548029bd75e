/*
 * Builds the edit controls for one feature property in the constructor and keeps them in a list,
 * which InstantiateIn later adds to the container it is given. The constructor picks a single
 * shape by checking, in order: read-only, available values, lookup values, then property type.
 * Read-only gives a label, and either value list gives a drop-down, with an edit icon beside it
 * when an sdf file name is supplied. Booleans get a checkbox, dates get a masked text box with a
 * calendar popup, and every other type gets a plain full-width text box. Every control ID is the
 * property name or starts with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalveNix.Core;

namespace WebUI.Controls
{
    public partial class EditPropertyFieldTemplate : ITemplate
    {
        /// <summary>
        /// Filled once by the constructor; InstantiateIn adds these same instances rather than new
        /// ones.
        /// </summary>
        private readonly List<Control> controls;

        /// <summary>
        /// Passing an empty sdf file name means no edit icon is added beside drop-downs.
        /// </summary>
        public EditPropertyFieldTemplate(FeatureProperty p) : this(p, string.Empty) { }
        public EditPropertyFieldTemplate(FeatureProperty p, string sdfFile)
        {
            this.controls = new List<Control>();
            // Read-only takes priority, so even a property that has value lists gets only a label
            // showing Value's text, or empty text when Value is null.
            if (p.IsReadOnly)
            {
                var lblValue = new Label()
                {
                    Text = (p.Value != null ? p.Value.ToString() : string.Empty),
                    ID = p.Name
                };
                this.controls.Add(lblValue);
                return;
            }

            CheckBox cb;
            TextBox txtValue;
            DropDownList ddl;
            ImageButton btnPicker;
            AjaxControlToolkit.CalendarExtender dtPicker;
            if (p.AviableValues != null)
            {
                ddl = new DropDownList() { ID = p.Name };
                // Items are sorted before being added, and each value serves as both the item text
                // and the item value.
                foreach (var av in p.AviableValues.OrderBy(x => x))
                {
                    ddl.Items.Add(new ListItem(av));
                }
                // A null Value selects the first item; otherwise the item is matched by text, and
                // no match makes IndexOf return -1, leaving nothing selected.
                ddl.SelectedIndex = p.Value == null ? 0 : ddl.Items.IndexOf(ddl.Items.FindByText(p.Value.ToString()));
                ddl.Style["width"] = "150px";
                this.controls.Add(ddl);
                // When an sdf file name is given, the drop-down shrinks from 150px to 115px to fit
                // the 16px icon, whose click calls ShowSdfEditorDialog with the URL-encoded
                // property name.
                if (!string.IsNullOrEmpty(sdfFile))
                {
                    var span = new LiteralControl()
                    {
                        Text = string.Format("<span onclick='ShowSdfEditorDialog(\"{0}\", \"_FeatureCard_{0}\")' style='cursor: pointer;'><img src='{1}' alt='+' width='16' height='16'></span>",
                                             System.Web.HttpUtility.UrlEncode(p.Name),
                                             System.Web.VirtualPathUtility.ToAbsolute("~/Images/Edit.png"))
                    };
                    ddl.Style["width"] = "115px";
                    this.controls.Add(span);
                }
                return;
            }
            // Only reached when AviableValues is null; entries keyed -1 are left out of the list.
            if (p.LookUpValues != null && p.LookUpValues.Count > 0)
            {
                ddl = new DropDownList() { ID = p.Name };
                foreach (var lu in p.LookUpValues.Where(x => x.Key != -1))
                {
                    ddl.Items.Add(new ListItem(lu.Value, lu.Key.ToString()));
                }
                // Matches by item value, which is the lookup key, so a Value of 7 selects the item
                // whose value is "7".
                ddl.SelectedIndex = p.Value == null ? 0 : ddl.Items.IndexOf(ddl.Items.FindByValue(p.Value.ToString()));
                ddl.Style["width"] = "150px";
                this.controls.Add(ddl);
                if (!string.IsNullOrEmpty(sdfFile))
                {
                    var span = new LiteralControl()
                    {
                        Text = string.Format("<span onclick='ShowSdfEditorDialog(\"{0}\", \"_FeatureCard_{0}\")' style='cursor: pointer;'><img src='{1}' alt='+' width='16' height='16'></span>",
                                             System.Web.HttpUtility.UrlEncode(p.Name),
                                             System.Web.VirtualPathUtility.ToAbsolute("~/Images/Edit.png"))
                    };
                    ddl.Style["width"] = "115px";
                    this.controls.Add(span);
                }
                return;
            }
            switch (p.PropertyType)
            {
                case OSGeo.MapGuide.MgPropertyType.Boolean:
                    cb = new CheckBox() { ID = p.Name };
                    // A null Value is written back onto the property as "False" before parsing,
                    // which changes the caller's object.
                    if (p.Value == null)
                    {
                        p.Value = "False";
                    }
                    cb.Checked = bool.Parse(p.Value.ToString());
                    this.controls.Add(cb);
                    break;
                case OSGeo.MapGuide.MgPropertyType.DateTime:
                    // Shows DisplayedValue rather than Value, and the tooltip gives the expected
                    // day/month/year order.
                    txtValue = new TextBox() { ID = p.Name, ToolTip = "dd/MM/yyyy" };
                    if (p.Value != null)
                        txtValue.Text = p.DisplayedValue;
                    txtValue.Style.Add("direction", "ltr");
                    txtValue.Style.Add("margin-left", "2px");
                    txtValue.Style.Add("text-align", "right");
                    txtValue.Style.Add("max-width", "95px");
                    this.controls.Add(txtValue);
                    // Properties with either of these two aliases get a disabled box with no
                    // calendar or mask.
                    if (p.Alias == "תאריך עדכון" || p.Alias == "עדכון אחרון")
                    {
                        txtValue.Enabled = false;
                        break;
                    }
                    
                    txtValue.CssClass = "dateField";
                    btnPicker = new ImageButton();
                    btnPicker.ID = string.Format("{0}_btnPicker", p.Name);
                    btnPicker.ImageUrl = "~/Images/calendar.jpg";
                    btnPicker.ImageAlign = ImageAlign.Middle;
                    btnPicker.Height = new Unit("16px");
                    
                    this.controls.Add(btnPicker);
                    // The extender finds its button and text box by ID, so it relies on the IDs
                    // assigned above.
                    dtPicker = new AjaxControlToolkit.CalendarExtender();
                    dtPicker.PopupButtonID = btnPicker.ID;
                    dtPicker.TargetControlID = txtValue.ID;
                    dtPicker.Format = "dd/MM/yyyy";
                    dtPicker.CssClass = "cal_Theme1";
                    dtPicker.ID = string.Format("{0}_ext", p.Name);
                    dtPicker.Enabled = true;
                    this.controls.Add(dtPicker);

                    // The mask takes digits in a 99/99/9999 pattern, entered right to left, on the
                    // same text box as the calendar.
                    var dmask = new AjaxControlToolkit.MaskedEditExtender()
                    {
                        Mask = "99/99/9999",
                        InputDirection = AjaxControlToolkit.MaskedEditInputDirection.RightToLeft,
                        TargetControlID = txtValue.ID,
                        MaskType = AjaxControlToolkit.MaskedEditType.Date,
                        ID = string.Format("{0}_MaskEditExt", p.Name)
                    };
                    this.controls.Add(dmask);

                    break;
                default:
                    txtValue = new TextBox() { ID = p.Name };
                    txtValue.Style.Add(HtmlTextWriterStyle.Width, "100%");
                    txtValue.Text = (p.Value != null ? p.Value.ToString() : string.Empty);
                    this.controls.Add(txtValue);
                    break;
            }

        }

        /// <summary>
        /// Adds the prepared controls in list order, so the icon or picker follows its input.
        /// </summary>
        public void InstantiateIn(System.Web.UI.Control container)
        {
            foreach (var c in this.controls)
            {
                container.Controls.Add(c);
            }
        }
    }
}
