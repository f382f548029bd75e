using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CALVETIA.Core;
using System.Linq;

namespace WebUI.Controls
{
    public partial class ViewPropertyFieldTemplate : ITemplate
    {
        // Members: 002_GalveNix/src/WebUI/Controls/ViewPropertyFieldTemplate.cs
    }
}
