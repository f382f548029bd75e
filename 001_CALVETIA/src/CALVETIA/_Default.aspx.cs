using System;
using System.Configuration;


using System.Collections.Generic;
using System.Linq;
using System.Web;
using OSGeo.MapGuide;

namespace CALVETIA
{
    /// <summary>
    /// This class is used for the default loading of the application.
    /// The default user should be a restricted one, otherwise more confidential data will be available.
    /// In the querystring a projectid can be given to open the application with that project's view.
    /// The weblayout is taken from the DB by the projectid.
    /// </summary>
    public class _Default : utilityfunctions
    {
        public string webLayout = ConfigurationManager.AppSettings["webLayout"];
        

        public string defaultUser = ConfigurationManager.AppSettings["defaultUser"];
        public string defaultPassword = ConfigurationManager.AppSettings["defaultPassword"];

        public string sessionId = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                Session["logedin"] = "true";

                //here we will check if sended the project Id from the querystring
                //we want to be able to open the URL with a specific weblayout.
                //that is open a diferent project.
                if (null != Request.QueryString["projectid"])
                {
                    // A projectid matching no project leaves webLayout at its configured value.
                    using (var context = new wegoEntities())
                    {
                        // A non-numeric projectid throws here and ends up in the catch below,
                        // which writes the message and skips the login.
                        int projid = Convert.ToInt32(Request.QueryString["projectid"]);
                        var pp = context.projects.Where(p => p.id == projid);
                        List<projects> cc = pp.ToList();
                        if (cc.Count > 0)
                        {
                            // Only the first matching project is used.
                            webLayout = cc[0].weblayout;  
                        }
                    }
                }


                if (null != Session["logedin"])
                {
                    if (Session["logedin"].ToString() == "true")
                    {
                        //------------------------------------------------------------------------------
                        //default login
                        //Do the defaut Login.
                        InitializeWebTier();
                        MgUserInformation userInfo = new MgUserInformation(defaultUser, defaultPassword);
                        MgSite mgSite = new MgSite();
                        mgSite.Open(userInfo);
                        sessionId = mgSite.CreateSession();
                        //------------------------------------------------------------------------------  
                    }
                    else
                    {
                        RedirectPage();
                    }
                }
                else
                {
                    RedirectPage();
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported as plain text in the response, and no session id is
                // created.
                Response.Write(ex.Message);
            }
        }

        protected void RedirectPage()
        {
            Response.Redirect("~/login.aspx");
        }
    }
}
