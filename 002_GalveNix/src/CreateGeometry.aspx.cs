using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using OSGeo.MapGuide;

public partial class filter_classes_CreateGeometry : System.Web.UI.Page
{
    // Members: 001_CALVETIA/src/CreateGeometry.aspx.cs
}
