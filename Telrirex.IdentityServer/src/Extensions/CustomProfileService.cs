using System.Threading.Tasks;
using IdentityServer4.Models;
using IdentityServer4.Services;

namespace Telrirex.IdentityServer.Extensions
{
    public class CustomProfileService : IProfileService
    {
        /// <summary>
        /// This method gets called during token generation, returns claims to be added to the token
        /// </summary>
        /// <param name="context"></param>
        public Task GetProfileDataAsync(ProfileDataRequestContext context)
        {
            // Every claim on the subject is copied into the token, whatever claim types were
            // requested.
            context.IssuedClaims.AddRange(context.Subject.Claims);
            return Task.CompletedTask;
        }

        /// <summary>
        /// This method gets called whenever identity server needs to determine if the user is valid or active
        /// </summary>
        /// <param name="context"></param>
        public Task IsActiveAsync(IsActiveContext context)
        {
            // all users are considered active, return empty task

            context.IsActive = true;
            // Since IsActive is always true, no user is ever rejected here.
            return Task.CompletedTask;
        }
    }
}
