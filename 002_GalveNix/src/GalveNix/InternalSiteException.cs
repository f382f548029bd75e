/*
 * Declares an exception type whose constructors pass a message, and optionally a causing
 * exception, to Exception.
 */
using System;
using System.Web;
using System.Web.SessionState;
namespace GalveNix
{
    public class InternalSiteException : Exception
    {
        public InternalSiteException(string Message) 
		: base(Message)
        {            
        }
        /// <summary>
        /// The cause becomes InnerException, which keeps its own stack trace.
        /// </summary>
        public InternalSiteException(string message, Exception innerException) 
		: base(message, innerException)
        {
        }
    }
}
