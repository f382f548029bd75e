using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Linq;
using System.Collections.Generic;
using CALVETIA.Core;
using AjaxControlToolkit;

namespace WebUI.Controls
{
    /// <summary>
    /// פקד לטיפול בהזנת מאפיין באובייקט
    /// </summary>
    public class EditPropertyFieldTemplate : ITemplate
    {
        /// <summary>
        /// The list order is the order in which the controls are added to the container.
        /// </summary>
        private List<Control> c;

        /// <summary>
        /// With no sdfFile, no edit icon is added to drop-downs.
        /// </summary>
        public EditPropertyFieldTemplate(FeatureProperty p) : this(p, string.Empty)
        { 
        }

        public EditPropertyFieldTemplate(FeatureProperty p, string sdfFile)
        {
            c = new List<Control>();
     
            // Read-only wins over everything else. After it, AviableValues takes precedence over
            // LookUpValues, and only when neither applies does PropertyType pick the control.
            if (p.IsReadOnly)
            {
                Label l = new Label(){
                    Text = p.Value == null ? string.Empty : p.Value.ToString(),
                    ID = p.Name,
                };
                c.Add(l);
            }
            else
            {
                if (p.AviableValues != null)
                {
                    DropDownList cb = new DropDownList() { ID = p.Name };

                    foreach (var x in from x in p.AviableValues
                                      orderby x
                                      select x)
                    {
                        cb.Items.Add(new ListItem(x));
                    }

                    // A null Value selects the first value in sorted order. A value not in the
                    // list makes IndexOf return -1, which leaves no item selected.
                    cb.SelectedIndex = p.Value == null ? 0 : cb.Items.IndexOf(cb.Items.FindByText(p.Value.ToString()));
                    cb.Style["width"] = "150px";
                    c.Add(cb);

                    if (!string.IsNullOrEmpty(sdfFile))
                    {
                        LiteralControl edit_img = new LiteralControl()
                        {
                            Text = string.Format("<span onclick='ShowSdfEditorDialog(\"{0}\", \"_FeatureCard_{0}\")' style='cursor: pointer;'><img src='{1}' alt='+' width='16' height='16'></span>",
                                HttpUtility.UrlEncode(p.Name),
                                VirtualPathUtility.ToAbsolute("~/Images/Edit.png"))
                        };
                        // The drop-down is narrowed from 150px because the edit icon is placed
                        // right after it.
                        cb.Style["width"] = "115px";
                        c.Add(edit_img);
                    }
                }
                else if (p.LookUpValues != null && p.LookUpValues.Count > 0)
                {
                    DropDownList cb = new DropDownList() { ID = p.Name };

                    //filter -1
                    foreach (var x in p.LookUpValues.Where(x => x.Key != -1))
                    {
                        cb.Items.Add(new ListItem(x.Value, x.Key.ToString()));
                    }

                    // Unlike the list above, this one matches the stored Value against the item
                    // value (the lookup key), not the shown text.
                    cb.SelectedIndex = p.Value == null ? 0 : cb.Items.IndexOf(cb.Items.FindByValue(p.Value.ToString()));
                    cb.Style["width"] = "150px";
                    c.Add(cb);

                    if (!string.IsNullOrEmpty(sdfFile))
                    {
                        LiteralControl edit_img = new LiteralControl()
                        {
                            Text = string.Format("<span onclick='ShowSdfEditorDialog(\"{0}\", \"_FeatureCard_{0}\")' style='cursor: pointer;'><img src='{1}' alt='+' width='16' height='16'></span>",
                                HttpUtility.UrlEncode(p.Name),
                                VirtualPathUtility.ToAbsolute("~/Images/Edit.png"))
                        };
                        cb.Style["width"] = "115px";
                        c.Add(edit_img);
                    }
                }
                else
                {
                    switch (p.PropertyType)
                    {
                        case 1://bool
                            CheckBox chk = new CheckBox() { ID = p.Name };
                            // Value must be null or parse as a Boolean, or bool.Parse throws. A
                            // null Value is written back to the property as "False", so building
                            // the template changes p.
                            if (p.Value == null) { p.Value = "False"; }
                            chk.Checked = bool.Parse(p.Value.ToString());
                            c.Add(chk);
                            break;
                        case 3://datetime
                           
                            TextBox dateTimeField = new TextBox(){ ID = p.Name, ToolTip = "dd/MM/yyyy" };
                            if (p.Value != null)
                            {
                                dateTimeField.Text = p.DisplayedValue;
                            }
                            dateTimeField.Style.Add("direction", "ltr");
                            dateTimeField.Style.Add("margin-left", "2px");
                            dateTimeField.Style.Add("text-align", "right");
                            dateTimeField.Style.Add("max-width","95px");


                            c.Add(dateTimeField);
                            //special case: update date. no change !
                            if (p.Alias == "תאריך עדכון" || p.Alias == "עדכון אחרון")
                            {
                                dateTimeField.Enabled = false;
                            }
                            else
                            {
                                dateTimeField.CssClass = "dateField";

                                var btnPicker = new ImageButton(){
                                    ID = string.Format("{0}_btnPicker", p.Name),
                                    ImageUrl = "~/Images/calendar.jpg",
                                    ImageAlign = ImageAlign.Middle,
                                    Height = new Unit("16px")
                                };

                                c.Add(btnPicker);

                                // The extenders find their targets by ID, so these IDs must match
                                // the ones given above. They are all built from p.Name, e.g.
                                // "Start" gives "Start_btnPicker", "Start_ext" and
                                // "Start_MaskEditExt".
                                var me = new CalendarExtender()
                                {
                                    PopupButtonID = btnPicker.ID,
                                    TargetControlID = dateTimeField.ID,
                                    Format = "dd/MM/yyyy",
                                    CssClass = "cal_Theme1",
                                    ID = string.Format("{0}_ext", p.Name),
                                    Enabled = true
                                };

                                c.Add(me);

                                MaskedEditExtender mee = new MaskedEditExtender()
                                {
                                    Mask="99/99/9999",
                                    InputDirection = MaskedEditInputDirection.RightToLeft,
                                    TargetControlID = dateTimeField.ID,
                                    MaskType = MaskedEditType.Date,
                                    ID = string.Format("{0}_MaskEditExt", p.Name)
                                };
                                c.Add(mee);
                            }
                            break;
                        default:
                            TextBox f = new TextBox() { ID = p.Name };
                            f.Style.Add(HtmlTextWriterStyle.Width, "100%");
                            f.Text = p.Value == null ? string.Empty : p.Value.ToString();
                            c.Add(f);
                            break;
                    }
                }
            }            
        }

        /// <summary>
        /// The controls are built once in the constructor, and these same instances are added here.
        /// </summary>
        public void InstantiateIn(Control container)
        {
            foreach (var i in c)
            {
                container.Controls.Add(i);
            }
        }
    }
}
