// Stand-in for Microsoft.Owin.Security.Cookies (Katana), which NuGet does not serve: the signed-in
// identity travels in one cookie, its claims protected with the machine key; a grant writes the
// cookie and a revoke of this authentication type deletes it.
using System;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;
using System.Web.Security;
using Microsoft.Owin;
using Microsoft.Owin.Security.Cookies;

namespace Microsoft.Owin.Security.Cookies
{
    /// <summary>
    /// The cookie carries only an expiry and each claim's type and value, read back into one
    /// identity of the options' authentication type. Katana's cookie middleware serializes the
    /// whole ticket, including claim issuers, value types and the AuthenticationProperties, and
    /// also offers sliding expiration, login-path redirects and more options, none of which exist
    /// here.
    /// </summary>
    public class CookieAuthenticationOptions
    {
        public string AuthenticationType { get; set; } = "Cookies";
        public string CookieName { get; set; } = ".AspNet.Cookies";
        public TimeSpan ExpireTimeSpan { get; set; } = TimeSpan.FromDays(14);
    }

    public class CookieAuthenticationMiddleware : OwinMiddleware
    {
        private const string Purpose = "Microsoft.Owin.Security.Cookies";

        public CookieAuthenticationMiddleware(OwinMiddleware next, CookieAuthenticationOptions options)
            : base(next)
        {
            Options = options;
        }

        private CookieAuthenticationOptions Options { get; }

        public override Task Invoke(IOwinContext context)
        {
            var httpContext = context.Get<HttpContextBase>(typeof(HttpContextBase).FullName);
            var identity = Read(httpContext.Request.Cookies[Options.CookieName]?.Value);
            if (identity != null)
            {
                context.Authentication.User = new ClaimsPrincipal(identity);
            }
            context.Response.OnSendingHeaders(_ => ApplyResponseGrant(context, httpContext), null);
            return Next.Invoke(context);
        }

        private void ApplyResponseGrant(IOwinContext context, HttpContextBase httpContext)
        {
            var grant = context.Authentication.AuthenticationResponseGrant;
            var identity = grant?.Principal.Identities.FirstOrDefault(i => i.AuthenticationType == Options.AuthenticationType);
            if (identity != null)
            {
                httpContext.Response.Cookies.Add(new HttpCookie(Options.CookieName, Write(identity)) { HttpOnly = true, Secure = httpContext.Request.IsSecureConnection });
            }
            else if (context.Authentication.AuthenticationResponseRevoke?.AuthenticationTypes.Contains(Options.AuthenticationType) == true)
            {
                httpContext.Response.Cookies.Add(new HttpCookie(Options.CookieName, string.Empty) { Expires = DateTime.UtcNow.AddDays(-1), HttpOnly = true });
            }
        }

        private string Write(ClaimsIdentity identity)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(DateTime.UtcNow.Add(Options.ExpireTimeSpan).Ticks);
                writer.Write(identity.Claims.Count());
                foreach (var claim in identity.Claims)
                {
                    writer.Write(claim.Type);
                    writer.Write(claim.Value);
                }
                writer.Flush();
                return HttpServerUtility.UrlTokenEncode(MachineKey.Protect(stream.ToArray(), Purpose));
            }
        }

        private ClaimsIdentity Read(string cookie)
        {
            if (string.IsNullOrEmpty(cookie))
            {
                return null;
            }
            try
            {
                using (var reader = new BinaryReader(new MemoryStream(MachineKey.Unprotect(HttpServerUtility.UrlTokenDecode(cookie), Purpose))))
                {
                    if (new DateTime(reader.ReadInt64(), DateTimeKind.Utc) < DateTime.UtcNow)
                    {
                        return null;
                    }
                    var identity = new ClaimsIdentity(Options.AuthenticationType);
                    for (var count = reader.ReadInt32(); count > 0; count--)
                    {
                        identity.AddClaim(new Claim(reader.ReadString(), reader.ReadString()));
                    }
                    return identity;
                }
            }
            catch (Exception)
            {
                // A cookie that does not decrypt is treated as no sign-in.
                return null;
            }
        }
    }
}

namespace Owin
{
    public static class CookieAuthenticationExtensions
    {
        public static IAppBuilder UseCookieAuthentication(this IAppBuilder app, CookieAuthenticationOptions options) => app.Use(typeof(CookieAuthenticationMiddleware), options);
    }
}
