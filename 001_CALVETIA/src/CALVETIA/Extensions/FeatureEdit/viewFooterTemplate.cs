using System.Web.UI.WebControls;
using System.Web.UI;

namespace CALVETIA.Extensions.FeatureEdit
{
    /// <summary>
    /// Footer template with the edit command for view mode
    /// </summary>
    public class viewFooterTemplate : ITemplate
    {
        public void InstantiateIn(Control container)
        {
            // Add Edit button
            LinkButton linkEdit = new LinkButton();
            linkEdit.ID = "linkEditCmd";
            linkEdit.Text = "עדכון";
            linkEdit.CausesValidation = false;
            // "Edit" makes DetailsView raise ModeChanging with Edit as the new mode, which the
            // page applies.
            linkEdit.CommandName = "Edit";
            container.Controls.Add(linkEdit);
        }
    }
}
