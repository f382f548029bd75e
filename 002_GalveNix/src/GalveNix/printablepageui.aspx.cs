/*
 * Printable page whose behaviour comes entirely from its base class; only the form field is added
 * here.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using OSGeo.MapGuide;
using System.Data.SQLite;

namespace GalveNix{
	public class printablepageui : printablepage
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
	}
}
