using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Linq;
using System.Collections.Generic;
using CALVETIA.Core;
using AjaxControlToolkit;

namespace WebUI.Controls
{
    /// <summary>
    /// פקד לטיפול בהזנת מאפיין באובייקט
    /// </summary>
    public partial class EditPropertyFieldTemplate : ITemplate
    {
        // Members: 002_GalveNix/src/WebUI/Controls/EditPropertyFieldTemplate.cs
    }
}
