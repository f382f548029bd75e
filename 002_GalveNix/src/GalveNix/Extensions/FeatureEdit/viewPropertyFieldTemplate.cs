/*
 * Builds the read-only display controls for one feature property and adds them to a container when
 * ASP.NET instantiates the template. The constructor chooses the controls once, either a disabled
 * checkbox with a label or a value label, possibly preceded by a lookup-text label. InstantiateIn
 * then adds that same list to whatever container it is given.
 */
using System.Web.UI;

namespace GalveNix.Extensions.FeatureEdit
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.UI.WebControls;

    public class viewPropertyFieldTemplate : ITemplate
    {
        /// <summary>
        /// Filled only by the constructor and added, in order, by InstantiateIn, so the order of
        /// Add calls is the display order.
        /// </summary>
        private List<Control> controls = new List<Control>();

        /// <summary>
        /// A Boolean PropertyType is shown as a disabled checkbox with a yes/no label; its Value must parse
        /// as "True" or "False", and a null is unchecked.
        /// </summary>
        public viewPropertyFieldTemplate(FeatProperty p)
        {
            //if its a checkbox create accordingly
            if (p.PropertyType == OSGeo.MapGuide.MgPropertyType.Boolean)
            {
                var chk = new CheckBox();
                chk.ID = p.Name;
                chk.Checked = p.Value != null && bool.Parse(p.Value.ToString());
                chk.Enabled = false;
                this.controls.Add(chk);

                var lbl = new Label();
                lbl.Text = chk.Checked ? "(כן)" : "(לא)";
                lbl.ID = "lbl_" + p.Name;
                controls.Add(lbl);
                return;
            }

            // For every non-Boolean type this label carries the HTML-encoded raw value and is
            // added last; with a null Value it stays empty.
            var c = new Label();
            if (p.Value != null)
            {
                if (p.LookUpValues != null && p.LookUpValues.Count > 0)
                {
                    // The cast unboxes Value, so it must hold an int here. For example, Value 3
                    // with lookups {3: "A"} shows "A" and hides the raw label.
                    var matches = p.LookUpValues.Where(x => x.Key == (int)p.Value);
                    foreach (var item in matches)
                    {
                        var l = new Label();
                        l.Text = item.Value;
                        l.ID = p.Name + "_txt";
                        c.Visible = false;
                        this.controls.Add(l);
                        // Only the first matching lookup entry is shown.
                        break;
                    }
                }
                c.Text = System.Web.HttpUtility.HtmlEncode(p.Value.ToString());
            }
            c.ID = p.Name;
            this.controls.Add(c);
        }

        public void InstantiateIn(Control container)
        {
            foreach (Control c in controls)
            {
                container.Controls.Add(c);
            }
        }
    }
}
