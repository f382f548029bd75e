/*
 * Builds the read-mode footer: one button raising the Edit command, without validation, for the
 * containing data control to handle.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using GalveNix.Core;

namespace WebUI.Controls
{
    public partial class ViewFooterTemplate : ITemplate
    {
        #region ITemplate Members

        public void InstantiateIn(System.Web.UI.Control container)
        {
            Button btn = new Button();

            btn.Text = "עדכון";
            btn.CausesValidation = false;
            btn.CommandName = "Edit";
        
            container.Controls.Add(btn);

        }

        #endregion
    }
}
