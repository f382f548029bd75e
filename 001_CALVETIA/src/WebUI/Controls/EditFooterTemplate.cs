using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebUI.Controls
{
    public class EditFooterTemplate : ITemplate
    {

        public void InstantiateIn(System.Web.UI.Control container)
        {
            Button b = new Button() { Text = "אישור", OnClientClick = "return confirm('האם ברצונך לשמור את השינויים?');", CausesValidation = false, CommandName = "Update" };
            container.Controls.Add(b);
            container.Controls.Add(new LiteralControl("&nbsp;"));
            Button b1 = new Button() { Text = "ביטול", CausesValidation = false, CommandName = "Cancel" };
            container.Controls.Add(b1);
        }


    }
}
