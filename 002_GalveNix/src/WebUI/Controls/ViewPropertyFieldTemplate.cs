/*
 * Turns one FeatureProperty into read-only display controls, built once in the constructor and
 * added to a container by InstantiateIn. A Boolean becomes a disabled checkbox plus a yes/no
 * label. Any other type becomes a label with the displayed value, which is hidden behind a
 * lookup-text label when the integer value matches a lookup key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using GalveNix.Core;

namespace WebUI.Controls
{
    public partial class ViewPropertyFieldTemplate : ITemplate
    {
        /// <summary>
        /// InstantiateIn adds these same instances rather than creating new ones.
        /// </summary>
        List<Control> controls = null;
        
        public ViewPropertyFieldTemplate(FeatureProperty p)
        {
            Label lbl;
            controls =new List<Control>();


            if (p.PropertyType == OSGeo.MapGuide.MgPropertyType.Boolean)
            {
                CheckBox chk = new CheckBox();
              
                chk.ID = p.Name;
                // Only a value whose text is "True" (case-insensitive) checks the box; null or other
                // text leaves it unchecked.
                bool isChecked;
                chk.Checked = bool.TryParse(Convert.ToString(p.Value), out isChecked) && isChecked;
                chk.Enabled = false;
                controls.Add(chk);

                lbl = new Label();
                lbl.Text = chk.Checked ? "(כן)" : "(לא)";
                // The prefix keeps this ID distinct from the checkbox, which already uses the
                // property name.
                lbl.ID = string.Format("lbl_{0}", p.Name);
                controls.Add(lbl);

            }
            else
            {
                lbl = new Label();

                if ((p.DisplayedValue!= null))
                {
                    if (p.LookUpValues != null && p.LookUpValues.Count > 0)
                    {
                        
                        // Convert.ToInt32 runs for each entry as the loop enumerates and throws on
                        // non-numeric values. For example, Value "3" and an entry with key 3 give
                        // one label showing that entry's text.
                        var items= from x in p.LookUpValues 
                                    where x.Key== Convert.ToInt32(p.Value)
                                    select new Label { Text = x.Value, ID= p.Name +"_txt" };
                       
                        
                        foreach (var item in items )
                        {
                            // Only the first match is used. The plain label is hidden but still
                            // added below.
                            lbl.Visible = false;
                            controls.Add(item);
                            break;
                        }
                           
                        
                    }
                   
                    lbl.Text = p.DisplayedValue;
                }
                

                // This is set even when DisplayedValue is null, so an empty label is still added.
                lbl.ID=p.Name;
                controls.Add(lbl);
            }
           
        }
            public void InstantiateIn(System.Web.UI.Control container)
            {
                foreach (Control item in controls)
                {
                     container.Controls.Add(item);
                }

            }
        }
    }
