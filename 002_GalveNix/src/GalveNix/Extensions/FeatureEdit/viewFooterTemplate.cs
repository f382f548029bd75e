/*
 * Fills the read-only footer of the feature card with one link whose "Edit" command makes the
 * DetailsView raise ModeChanging to enter edit mode.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GalveNix.Extensions.FeatureEdit
{
    public class viewFooterTemplate : ITemplate
    {
        public void InstantiateIn(Control container)
        {
            LinkButton lb = new LinkButton();
            lb.ID = "linkEditCmd";
            lb.Text = "עדכון";
            lb.CausesValidation = false;
            lb.CommandName = "Edit";
            container.Controls.Add(lb);
        }
    }
}
