/*
 * HTTP handler that reads the whole request body, branches on the "action" query value and writes
 * reuslt_str as the response. Exceptions are caught, so the response is always written.
 */
using System;
using System.Web;
using System.IO;
using System.Web.Script.Serialization;

namespace WebSurvey
{
    public class Ajax : IHttpHandler
    {

        #region IHttpHandler Members

        public void ProcessRequest(HttpContext context)
        {

            string reuslt_str = string.Empty;
            string rawInput = string.Empty;

            string surveyid="g";
            try
            {
                // Disposing the reader also closes the request input stream.
                using (StreamReader stream = new StreamReader(context.Request.InputStream))
                {
                    rawInput = stream.ReadToEnd();
                }
                string rt = context.Request.QueryString["action"];
                // A missing action is null and matches no case.
                switch (rt)
                {
                    case ("getSurveyData"):
                        break;
                    case ("goToProcess"):
                        break;
                    case ("saveProcess"):
                        break;
                }
            }
            catch (Exception)
            {
            }
            context.Response.Write(reuslt_str);
        }

        /// <summary>
        /// False makes ASP.NET create a new handler for each request instead of reusing one.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        #endregion
    }
}
