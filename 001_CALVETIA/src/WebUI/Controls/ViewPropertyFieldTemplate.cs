using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CALVETIA.Core;
using System.Linq;

namespace WebUI.Controls
{
    public class ViewPropertyFieldTemplate : ITemplate
    {
        private List<Control> controls;
        public ViewPropertyFieldTemplate(FeatureProperty p)
        {


            controls = new List<Control>();
            
            if (p.PropertyType == 1)
            {
                //Boolean Field
                CheckBox cb = new CheckBox() { ID = p.Name, Checked = Boolean.Parse(p.Value.ToString()), Enabled = false };
                controls.Add(cb);                
                Label lbl1 = new Label() { Text = cb.Checked ? "(כן)" : "(לא)",ID = string.Format("lbl_{0}",p.Name) };
                controls.Add(lbl1);
                
            }
            else {
                
                Label lbl1 = new Label();

                if (p.DisplayedValue != null)
                {
                    if (p.LookUpValues != null && p.LookUpValues.Count > 0)
                    {
                        foreach (var v in p.LookUpValues.Where(x => x.Key == Convert.ToInt32(p.Value)))
                        {
                            lbl1.Visible = false;
                            controls.Add(new Label() { Text = v.Value,ID = p.Name + "_txt"});
                            break;
                        }
                    }
                    lbl1.Text = p.DisplayedValue;
                }
                lbl1.ID = p.Name;
                controls.Add(lbl1);
            }
        }
        public void InstantiateIn(System.Web.UI.Control container)
        {
            foreach(Control c in controls)
            {
                container.Controls.Add(c);
            }


        }
    }
}
