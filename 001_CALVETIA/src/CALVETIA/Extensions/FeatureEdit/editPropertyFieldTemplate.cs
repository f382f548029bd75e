/*
 * Builds the edit controls for one feature property once, in the constructor, and InstantiateIn
 * adds them to whatever container it is given. The first matching case picks the control. A
 * read-only property gets a label. A property with AviableValues or a non-empty LookUpValues gets
 * a drop-down. Otherwise the PropertyType decides: a date text box with calendar and mask
 * extenders, a check box, or a plain text box. The main control's ID is always the property name.
 * When sdfFile is non-empty, drop-downs also get a "+" span that calls a client-side
 * ShowSdfEditorDialog function.
 */
using AjaxControlToolkit;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace CALVETIA.Extensions.FeatureEdit
{
    public class editPropertyFieldTemplate : ITemplate
    {
        /// <summary>
        /// Passes an empty sdfFile, so neither drop-down case adds the "+" editor button.
        /// </summary>
        public editPropertyFieldTemplate(FeatProperty p): this(p, string.Empty) { }

        

        /// <summary>
        /// Filled by the constructor in display order; InstantiateIn adds these same instances
        /// rather than new ones.
        /// </summary>
        private List<Control> controls = new List<Control>();
        
        public editPropertyFieldTemplate(FeatProperty p, string sdfFile)
        {
            // The value is HTML-encoded so it shows as literal text, and Convert.ToString turns a
            // null value into an empty label.
            if (p.IsReadOnly)
            {
                Label lbl = new Label();
                lbl.Text = HttpUtility.HtmlEncode(Convert.ToString(p.Value));
                lbl.ID = p.Name;
                controls.Add(lbl);
            }
            else
            {
                // AviableValues wins over LookUpValues, and each item uses the same string as both
                // its text and its value.
                if (p.AviableValues != null)
                {
                    DropDownList ddl = new DropDownList();
                    ddl.ID = p.Name;
                    for (int i = 0; i < p.AviableValues.Count; i++)
                    {
                        ddl.Items.Add(new ListItem(p.AviableValues[i]));
                    }
                    // If the current value is not in the list, FindByText returns null, IndexOf
                    // gives -1, and the selection is cleared.
                    ddl.SelectedIndex = ddl.Items.IndexOf(ddl.Items.FindByText(Convert.ToString(p.Value)));
                    ddl.Style["width"] = "150px";
                    controls.Add(ddl);

                    // The name is URL-encoded into both arguments: for "A B" the call gets "A+B"
                    // and "_FeatureCard_A+B". The drop-down narrows to 130px to leave room for the
                    // button.
                    if (!string.IsNullOrEmpty(sdfFile))
                    {
                        LiteralControl lit = new LiteralControl();
                        lit.Text = string.Format("<span class='buttonP' onclick='ShowSdfEditorDialog(\"{0}\", \"_FeatureCard_{0}\")'>+</span>", HttpUtility.UrlEncode(p.Name));
                        ddl.Style["width"] = "130px";
                        controls.Add(lit);
                    }
                }
                else
                {
                    // An empty lookup collection falls through to the type-based controls. Items
                    // show the lookup text and post back the key as a string.
                    if (p.LookUpValues != null && p.LookUpValues.Count != 0) 
                    {
                        DropDownList ddl = new DropDownList();
                        ddl.ID = p.Name;

                        foreach (var item in p.LookUpValues)
                        {
                            ddl.Items.Add(new ListItem(item.Value, item.Key.ToString()));
                        }
                        // A null value selects the first item; otherwise the item is matched by
                        // key string, and no match gives -1.
                        if (p.Value == null)
                            ddl.SelectedIndex = 0;
                        else
                            ddl.SelectedIndex = ddl.Items.IndexOf(ddl.Items.FindByValue(p.Value.ToString()));

                        ddl.Style["width"] = "150px";
                        controls.Add(ddl);

                        if (!string.IsNullOrEmpty(sdfFile))
                        {
                            LiteralControl lit = new LiteralControl();
                            lit.Text = string.Format("<span class='buttonP' onclick='ShowSdfEditorDialog(\"{0}\", \"_FeatureCard_{0}\")'>+</span>", HttpUtility.UrlEncode(p.Name));
                            ddl.Style["width"] = "130px";
                            controls.Add(lit);
                        }

                    }
                    else
                    {
                        if (p.PropertyType == OSGeo.MapGuide.MgPropertyType.DateTime)
                        {
                            var txt = new TextBox();
                            txt.ID = p.Name;
                            if (p.Value != null)
                                txt.Text = p.Value.ToString();

                            txt.Style.Add("margin-left", "2px");
                            txt.ToolTip = "dd/MM/yyyy";
                            txt.Attributes.Add("dir", "ltr");
                            txt.Style.Add("text-align", "right");
                            controls.Add(txt);

                            // For these two aliases the date box is disabled and gets no picker,
                            // calendar or mask.
                            if (p.Alias == "תאריך עדכון" || p.Alias == "עדכון אחרון")
                            {
                                txt.Enabled = false;
                            }
                            else
                            {
                                txt.CssClass = "dateField";
                                ImageButton imgPicker = new ImageButton();
                                // The extenders find the text box and the button by these ID
                                // strings, so all of them must be added to the same container.
                                imgPicker.ID = string.Format("{0}_btnPicker", p.Name);
                                imgPicker.ImageUrl = "~/Images/calendar.jpg";
                                imgPicker.ImageAlign = ImageAlign.Middle;
                                imgPicker.Height = new Unit("16px");
                                controls.Add(imgPicker);

                                CalendarExtender calExt = new CalendarExtender();
                                calExt.PopupButtonID = imgPicker.ID;
                                calExt.TargetControlID = txt.ID;
                                calExt.Format = "dd/MM/yyyy";
                                calExt.CssClass = "cal_Theme1";
                                calExt.ID = string.Format("{0}_ext", p.Name);

                                calExt.Enabled = true;
                                controls.Add(calExt);

                                // The digit-only mask matches the calendar's dd/MM/yyyy format,
                                // and input is entered right to left.
                                MaskedEditExtender metext = new MaskedEditExtender();
                                metext.Mask = "99/99/9999";
                                metext.InputDirection = MaskedEditInputDirection.RightToLeft;
                                metext.TargetControlID = txt.ID;
                                metext.MaskType = MaskedEditType.Date;
                                metext.ID = string.Format("{0}_MaskEditExt", p.Name);
                                controls.Add(metext);
                            }
                        }
                        else if (p.PropertyType == OSGeo.MapGuide.MgPropertyType.Boolean)
                        {
                            CheckBox chk = new CheckBox();
                            chk.ID = p.Name;
                            // A null value is written back into p as "False", which changes the
                            // property object itself; any text other than True or False makes
                            // bool.Parse throw.
                            if (p.Value == null)
                                p.Value = "False";
                            chk.Checked = bool.Parse(p.Value.ToString());
                            controls.Add(chk);
                        }
                        else // text box
                        {
                           // The fallback for every other type is a plain text box, and a null
                           // value gives empty text.
                           var txt = new TextBox();
                            txt.ID = p.Name;
                            if (p.Value != null)
                                txt.Text = p.Value.ToString();
                            else
                                txt.Text = string.Empty;

                            controls.Add(txt);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the prepared controls in the order the constructor created them.
        /// </summary>
        public void InstantiateIn(System.Web.UI.Control container)
        {
            foreach (Control control in controls)
            {
                container.Controls.Add(control);
            }
        }
    }
}
