/*
 * Page code for the markup editor. Page_Load copies the request parameters into args, and a
 * MapGuide exception while doing so is kept in errorMsg and errorDetail rather than failing the
 * request.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace CALVETIA.Extensions.markup
{
	///<summary>MarkupEditor for viewer Custom Tasks</summary>
    public class newmarkup : CALVETIA.utilityfunctions
    {
        /// <summary>
        /// Defaults to false on each request; this class never sets it.
        /// </summary>
        public bool projectManagerAllowed = false;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                args = GetRequestParameters();
            }
            catch (OSGeo.MapGuide.MgException ex)
            {
                errorMsg = ex.GetExceptionMessage();
                errorDetail = ex.GetDetails();
            }
        }
		public string errorMsg = null;
		public string errorDetail = null;
        public NameValueCollection args = null;
        public List<string> projects = new List<string>();
    }//class newmarkup
}
