/*
 * Marks every active event as inactive in one step. When the button is clicked, it loads each
 * EVENTS row whose status is "1", sets its status to "0" and saves all of them in a single
 * SaveChanges call. It then queues a script that refreshes the grandparent frame and shows a
 * status text in diverr.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace CALVETIA.Extensions.Events
{
    public class ClearEvents : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected Button Button1;
        protected HtmlGenericControl diverr;

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            using (wegoEntities wego = new wegoEntities())
            {
                const string activeStatus = "1";
                // ToList loads the matching rows before the loop, so they are changed while no
                // query is still reading.
                var events = (from s in wego.EVENTS where s.status == activeStatus select s).ToList();

                foreach (EVENTS item in events)
                {
                    item.status = "0";
                }

                wego.SaveChanges();

                // The try/catch in the script stops an error when the page has no grandparent
                // frame or that frame has no Refresh function.
                ClientScript.RegisterStartupScript(this.GetType(), "zoomme", "<script>try{ parent.parent.Refresh();}catch(e){}</script>");
                
                diverr.InnerText = "פעולה הצליחה";
                
            }
        }
    }
}
