/*
 * Adds the Update and Cancel link buttons that a DetailsView shows in edit mode, with a space
 * between them. Their command names trigger the DetailsView's built-in update and cancel handling.
 * Validation is skipped for both.
 */
using System.Web.UI.WebControls;
using System.Web.UI;

namespace CALVETIA.Extensions.FeatureEdit
{
    /// <summary>
    /// Footer template with the update and cancel commands for edit mode
    /// </summary>
    public class editFooterTemplate : ITemplate
    {
        public void InstantiateIn(Control container)
        {
            // Add Ok/Cancel buttons
            LinkButton linkOk = new LinkButton();
            linkOk.ID = "linkUpdateCmd";
            linkOk.Text = "אישור";
            // If the user declines the confirm dialog, the script returns false and the postback
            // is cancelled, so nothing is saved.
            linkOk.OnClientClick = "return confirm('אתם בטוחים שברצונכם לשמור שינויים?');";
            linkOk.CausesValidation = false;
            linkOk.CommandName = "Update";
            container.Controls.Add(linkOk);

            container.Controls.Add(new LiteralControl("&nbsp;"));

            LinkButton linkCancel = new LinkButton();
            linkCancel.ID = "linkCancelCmd";
            linkCancel.Text = "ביטול";
            linkCancel.CausesValidation = false;
            linkCancel.CommandName = "Cancel";
            container.Controls.Add(linkCancel);
        }
    }
}
