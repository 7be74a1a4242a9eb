/*
 * Catches any exception thrown further down the OWIN pipeline. It appends the exception's message
 * and stack trace to the web server log, then redirects to the error page with the URL-encoded
 * message.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Owin;
using System.Web;

namespace PririNor.Web.App_Start
{
  public class GlobalExceptionMiddleware : OwinMiddleware
  {
    public GlobalExceptionMiddleware(OwinMiddleware next)
        : base(next) { }

    public override async Task Invoke(IOwinContext context)
    {
      try
      {
        await Next.Invoke(context);
      }
      catch (Exception ex)
      {
        string message = Environment.NewLine + "MIDDLEWARE EXCEPTION: " + ex.Message + Environment.NewLine + ex.StackTrace;

        HttpContext.Current.Response.AppendToLog(message);
        context.Response.Redirect("/error?message=" + HttpUtility.UrlEncode(ex.Message));
      }
    }
  }
}
