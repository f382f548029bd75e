/*
 * Holds the application and session lifecycle handlers, which ASP.NET finds by name and calls on
 * start, each request, authentication, errors and shutdown. Every one of them is empty, so none
 * changes the default behavior.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;

namespace GalveNix
{
	public partial class Global : System.Web.HttpApplication
	{

		protected void Application_Start(object sender, EventArgs e)
		{

		}

		protected void Session_Start(object sender, EventArgs e)
		{

		}

		protected void Application_BeginRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_Error(Object sender, EventArgs e)
		{

		}

		protected void Session_End(Object sender, EventArgs e)
		{

		}

		protected void Application_End(Object sender, EventArgs e)
		{

		}
	}
}
