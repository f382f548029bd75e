/*
 * Builds read-only display controls for one feature property, and InstantiateIn adds them to a
 * container. A Boolean shows as a disabled check box with a label. Any other value shows as an
 * HTML-encoded label. When a lookup entry's key matches the value, a label with the lookup text is
 * added first and the raw-value label is hidden.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace CALVETIA.Extensions.FeatureEdit
{
    public class viewPropertyFieldTemplate : ITemplate
    {
        private List<Control> controls;
        public viewPropertyFieldTemplate(FeatProperty p)
        {
            controls = new List<Control>();

            // bool.Parse throws on values other than "True" or "False"; a null value is unchecked.
            // The disabled box comes with a text label for its state.
            if (p.PropertyType == OSGeo.MapGuide.MgPropertyType.Boolean)
            {
                CheckBox chk = new CheckBox();
                chk.ID = p.Name;
                chk.Checked = p.Value != null && bool.Parse(p.Value.ToString());
                chk.Enabled = false;
                controls.Add(chk);

                var lbl = new Label();
                // The "lbl_" prefix keeps this label's ID from clashing with the check box's ID.
                lbl.Text = chk.Checked ? "(כן)" : "(לא)";
                lbl.ID = "lbl_" + p.Name;
                controls.Add(lbl);
            }
            else
            {
                var lbl = new Label();
                if (p.Value != null)
                {
                    if (p.LookUpValues != null && p.LookUpValues.Count > 0)
                    {
                        // The cast unboxes p.Value, so it must hold a boxed int; any other type
                        // throws InvalidCastException.
                        var lup = p.LookUpValues.Where(x => x.Key == (int)(p.Value));
                        foreach (var item in lup)
                        {
                            var lblTxt = new Label();
                            lblTxt.Text = HttpUtility.HtmlEncode(item.Value);
                            lblTxt.ID = p.Name + "_txt";
                            lbl.Visible = false;
                            controls.Add(lblTxt);
                            // Only the first matching entry is used. The hidden raw label is still
                            // added afterwards with ID p.Name.
                            break;
                        }
                            
                    }
                    lbl.Text = HttpUtility.HtmlEncode(p.Value.ToString());
                }
                // If the value is null, the label keeps empty text but is still added.
                lbl.ID = p.Name;
                controls.Add(lbl);
            }
            
        }

        public void InstantiateIn(System.Web.UI.Control container)
        {
            foreach (Control control in controls)
            {
                container.Controls.Add(control);
            }
        }
    }
}
