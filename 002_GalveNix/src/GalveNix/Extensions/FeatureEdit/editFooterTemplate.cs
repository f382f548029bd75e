/*
 * Fills the edit-mode footer of the feature card with a confirmed save link and a cancel link,
 * separated by a non-breaking space, each posting a DetailsView command.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GalveNix.Extensions.FeatureEdit
{
    public class editFooterTemplate : ITemplate
    {
        public void InstantiateIn(Control container)
        {
            LinkButton lb = new LinkButton();
            lb.ID = "linkUpdateCmd";
            lb.Text = "אישור";
            // If the user dismisses the confirm dialog, the script returns false and no postback
            // takes place.
            lb.OnClientClick = "return confirm('אתם בטוחים שברצונכם לשמור שינויים?');";
            lb.CausesValidation = false;
            // The DetailsView turns the "Update" command into its ItemUpdating event.
            lb.CommandName = "Update";

            container.Controls.Add(lb);

            container.Controls.Add(new LiteralControl("&nbsp;"));

            lb = new LinkButton();
            lb.ID = "linkCancelCmd";
            lb.Text = "ביטול";
            lb.CausesValidation = false;
            lb.CommandName = "Cancel";
            container.Controls.Add(lb);
        }
    }
}
