using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebUI.Controls
{

    public partial class ViewFooterTemplate : ITemplate
    {
        // Members: 002_GalveNix/src/WebUI/Controls/ViewFooterTemplate.cs
    }
}
