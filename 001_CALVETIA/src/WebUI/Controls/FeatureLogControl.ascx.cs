using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CALVETIA.Core;

namespace WebUI.Controls
{
    public partial class FeatureLogControl : System.Web.UI.UserControl
    {
        // Members: 002_GalveNix/src/WebUI/Controls/FeatureLogControl.ascx.cs
    }
}
