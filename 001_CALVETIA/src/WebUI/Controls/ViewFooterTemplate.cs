using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebUI.Controls
{

    public class ViewFooterTemplate : ITemplate
    {

        public void InstantiateIn(System.Web.UI.Control container)
        {
            Button b = new Button() { Text = "עדכון", CausesValidation = false, CommandName = "Edit" };
            container.Controls.Add(b);
        }
    }
}
