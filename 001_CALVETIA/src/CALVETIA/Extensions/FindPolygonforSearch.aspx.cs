/*
 * Code-behind for a polygon search page with three filter text inputs. On the first request it
 * calls FillDropDowns, which opens and disposes an entity context, and MapGuide exceptions during
 * load are swallowed.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace CALVETIA.Extensions
{
    public class SearchPolygon : utilityfunctions
    {
        protected HtmlHead Head1;
        protected HtmlForm Form1;
        protected HtmlInputText SelectedFilter1val;
        protected HtmlInputText SelectedFilter2val;
        protected HtmlInputText SelectedFilter3val;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Runs only on the first request; postbacks skip it.
                if (!this.Page.IsPostBack)
                {
                    
                    FillDropDowns();
                }
            }
            catch (OSGeo.MapGuide.MgException)
            { }
        }



        private void FillDropDowns()
        {
            using (ZallavexEntities db = new ZallavexEntities())
            {


            }
        }



    }
}
