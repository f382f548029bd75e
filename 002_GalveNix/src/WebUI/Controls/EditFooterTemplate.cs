/*
 * Builds the edit-mode footer: an Update button and a Cancel button separated by a non-breaking
 * space. Neither button runs page validation, and their command names bubble up to the containing
 * data control.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using GalveNix.Core;

namespace WebUI.Controls
{
    public partial class EditFooterTemplate : ITemplate
    {
        #region ITemplate Members

        public void InstantiateIn(System.Web.UI.Control container)
        {

            Button btn1 = new Button();

            btn1.Text = "אישור";
            // Returning the confirm result cancels the postback when the user declines, so Update
            // is raised only after approval.
            btn1.OnClientClick = "return confirm('האם ברצונך לשמור את השינויים?');";
            btn1.CausesValidation = false;
            btn1.CommandName = "Update";

            container.Controls.Add(btn1);

            container.Controls.Add(new LiteralControl("&nbsp;"));

            Button btn2 = new Button();

            btn2.Text = "ביטול";
            btn2.CausesValidation = false;
            btn2.CommandName = "Cancel";

            container.Controls.Add(btn2);

        }

        #endregion
    }
}
