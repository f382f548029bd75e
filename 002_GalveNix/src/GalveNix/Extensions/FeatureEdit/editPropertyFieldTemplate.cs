/*
 * Builds the ASP.NET editing controls for one feature property and lets a page place them as a
 * template. The constructor picks the kind of control once, from the property's state, and keeps
 * the result in a private list. It checks in this order: read-only label, drop-down from
 * AviableValues, drop-down from LookUpValues, date text box with calendar and mask, check box for
 * Booleans, and plain text box. InstantiateIn only copies that prepared list into the container.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web;
using AjaxControlToolkit;

namespace GalveNix.Extensions.FeatureEdit
{
    public class editPropertyFieldTemplate : ITemplate
    {

        public editPropertyFieldTemplate(FeatProperty p) : this(p,string.Empty)
        {
            
        }

        /// <summary>
        /// Holds the controls built by the constructor in the order they should appear.
        /// InstantiateIn adds these same instances to the container rather than building new ones.
        /// </summary>
        List<System.Web.UI.Control> c = new List<Control>();

        /// <summary>
        /// Every main input control takes p.Name as its ID, so the posted value can later be found
        /// by the property name. When sdfFile is non-empty, list-based properties also get a "+"
        /// opener.
        /// </summary>
        public editPropertyFieldTemplate(FeatProperty p,string sdfFile)
        {
            if (p.IsReadOnly)
            {
                Label l = new Label();
                // The value is HTML-encoded because a Label writes its Text as raw markup.
                l.Text = HttpUtility.HtmlEncode(Convert.ToString(p.Value));
                l.ID = p.Name;
                c.Add(l);
            }
            else
            {

                if (p.AviableValues != null)
                {
                    DropDownList drop = new DropDownList();
                    drop.ID = p.Name;
                    for (int i = 0; i < p.AviableValues.Count; i++)
                    {
                        drop.Items.Add(new ListItem(p.AviableValues[i]));
                    }
                    // If no item's text matches the value, FindByText returns null and IndexOf
                    // gives -1, which leaves the list with no selection.
                    drop.SelectedIndex = drop.Items.IndexOf(drop.Items.FindByText(Convert.ToString(p.Value)));

                    drop.Style["width"] = "150px";

                    c.Add(drop);


                    // The opener markup is added only for list-based properties. The list shrinks
                    // from 150px to 130px so the button has room beside it.
                    if (!string.IsNullOrEmpty(sdfFile))
                    {
                        LiteralControl l = new LiteralControl();
                        // The name is URL-encoded before it goes into the onclick script. The
                        // element id passed to the dialog is the name with "_FeatureCard_" in
                        // front of it.
                        l.Text = string.Format("<span class='buttonP' onclick='ShowSdfEditorDialog(\"{0}\", \"_FeatureCard_{0}\")'>+</span>",
                            HttpUtility.UrlEncode(p.Name));
                        drop.Style["width"] = "130px";
                        c.Add(l);
                    }
                }
                else
                {
                    // This branch is reached only when AviableValues is null. An empty
                    // LookUpValues map falls through to the type-based controls below.
                    if (p.LookUpValues != null && p.LookUpValues.Count > 0)
                    {

                        DropDownList drop = new DropDownList();
                        drop.ID = p.Name;
                        foreach (KeyValuePair<int, string> item in p.LookUpValues)
                        {
                            // Each item shows the lookup text but posts the integer key, so the
                            // selection is matched by key.
                            drop.Items.Add(new ListItem(item.Value, item.Key.ToString()));
                        }
                        if (p.Value == null)
                        {
                            // A null value selects the first lookup entry instead of leaving the
                            // list blank.
                            drop.SelectedIndex = 0;
                        }
                        else
                        {
                            // For example, a value of 7 selects the item whose key is "7". A value
                            // with no matching key gives index -1 and no selection.
                            drop.SelectedIndex = drop.Items.IndexOf(drop.Items.FindByValue(p.Value.ToString()));
                        }

                        drop.Style["width"] = "150px";
                        c.Add(drop);

                        if (!string.IsNullOrEmpty(sdfFile))
                        {
                            LiteralControl l = new LiteralControl();
                            l.Text = string.Format("<span class='buttonP' onclick='ShowSdfEditorDialog(\"{0}\", \"_FeatureCard_{0}\")'>+</span>", 
                                HttpUtility.UrlEncode(p.Name));
                            drop.Style["width"] = "130px";
                            c.Add(l);
                        }


                    }
                    else
                    {

                        if (p.PropertyType == OSGeo.MapGuide.MgPropertyType.DateTime)
                        {
                            TextBox tb = new TextBox();
                            tb.ID = p.Name;

                            if (p.Value != null)
                            {
                                tb.Text = p.Value.ToString();
                            }

                            tb.Style.Add("margin-left", "2px");

                            // The tooltip shows the day/month/year order that the calendar Format
                            // and the mask both expect.
                            tb.ToolTip = "dd/MM/yyyy";
                            tb.Attributes.Add("dir", "ltr");
                            tb.Style.Add("text-align", "right");
                            c.Add(tb);
                            // Dates whose alias is one of these two fixed names are shown but
                            // locked. They get no picker or mask.
                            if (p.Alias == "תאריך עדכון" || p.Alias == "עדכון אחרון")
                            {
                                tb.Enabled = false;
                            }
                            else
                            {
                                tb.CssClass = "dateField";

                                ImageButton img = new ImageButton();
                                // The picker and extender IDs come from the property name, so each
                                // date property on the page gets its own IDs.
                                img.ID = string.Format("{0}_btnPicker", p.Name);
                                img.ImageUrl = "~/Images/calendar.jpg";
                                img.ImageAlign = ImageAlign.Middle;
                                img.Height = new Unit("16px");

                                c.Add(img);

                                // The extender finds its button and text box by ID. It works only
                                // because all three are added to the same container.
                                CalendarExtender cals = new CalendarExtender();
                                cals.PopupButtonID = img.ID;
                                cals.TargetControlID = tb.ID;
                                cals.Format = "dd/MM/yyyy";
                                cals.CssClass = "cal_Theme1";
                                cals.ID = string.Format("{0}_ext", p.Name);
                                cals.Enabled = true;
                                c.Add(cals);

                                MaskedEditExtender masked = new MaskedEditExtender();
                                masked.Mask = "99/99/9999";
                                // The mask is filled from right to left, which matches the text
                                // box's right alignment.
                                masked.InputDirection = MaskedEditInputDirection.RightToLeft;
                                masked.TargetControlID = tb.ID;
                                masked.MaskType = MaskedEditType.Date;
                                masked.ID = string.Format("{0}_MaskEditExt", p.Name);
                                c.Add(masked);
                            }

                        }
                        else
                        {
                            if (p.PropertyType == OSGeo.MapGuide.MgPropertyType.Boolean)
                            {
                                CheckBox cb = new CheckBox();
                                cb.ID = p.Name;
                                if (p.Value == null)
                                {
                                    // A null value is written back into the property as "False",
                                    // so the check box starts unchecked. Any other value must be
                                    // "True" or "False" text, or bool.Parse throws.
                                    p.Value = "False";
                                }
                                cb.Checked = bool.Parse(p.Value.ToString());
                                c.Add(cb);
                            }
                            else
                            {
                                // This is the fallback for all other property types. A null value
                                // gives an empty box.
                                TextBox tb = new TextBox();
                                tb.ID = p.Name;
                                if (p.Value != null)
                                {
                                    tb.Text = p.Value.ToString();
                                }
                                else
                                {
                                    tb.Text = string.Empty;
                                }
                                c.Add(tb);
                            }

                        }

                    }
                }
            }
        }


        #region ITemplate Members

        /// <summary>
        /// Controls are added in the order they were built, so the picker image and extenders
        /// follow the text box they serve.
        /// </summary>
        public void InstantiateIn(System.Web.UI.Control container)
        {
            foreach (System.Web.UI.Control item in c)
            {
                container.Controls.Add(item);
            }
        }

        #endregion
    }
}
