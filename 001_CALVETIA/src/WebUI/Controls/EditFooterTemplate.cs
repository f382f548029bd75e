using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebUI.Controls
{
    public partial class EditFooterTemplate : ITemplate
    {
        // Members: 002_GalveNix/src/WebUI/Controls/EditFooterTemplate.cs
    }
}
