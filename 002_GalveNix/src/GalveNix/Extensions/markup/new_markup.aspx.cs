/*
 * Reads the request parameters into args when the page loads. A MapGuide exception is caught, and
 * its message and details are kept in errorMsg and errorDetail instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Collections.Specialized;
using OSGeo.MapGuide;

namespace GalveNix.Extensions.markup
{
    public partial class newmarkup : utilityfunctions
    {
        public string errorMsg;
        public string errorDetail;
        public bool projectManagerAllowed;
        public NameValueCollection args;
        public List<string> projects = new List<string>();

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                args = this.GetRequestParameters();
            }
            catch (MgException e1)
            {
                errorMsg = e1.GetExceptionMessage();
                errorDetail = e1.GetDetails();              
            }
        }
    }
}
