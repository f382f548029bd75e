/*
 * Declares an empty _Default class in the Mivinor namespace, with no members or behaviour.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using OSGeo.MapGuide;


namespace Mivinor
{
    public class _Default
    {

    }
}
