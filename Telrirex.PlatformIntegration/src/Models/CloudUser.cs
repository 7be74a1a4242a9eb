using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using CloudPlatform.Licensing.API.Generated.V1;
using Telrirex.PlatformIntegration.Models.ProductApi;

namespace Telrirex.PlatformIntegration.Models
{
    /// <summary>
    /// Represents the Cloud user.
    /// </summary>
    public class CloudUser
    {
        /// <summary>
        /// Gets or sets the user identifier.
        /// </summary>
        /// <value>The user identifier.</value>
        public int UserId { get; set; }

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>The email.</value>
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        /// <value>The first name.</value>
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        /// <value>The last name.</value>
        public string LastName { get; set; }

        /// <summary>
        /// Gets or sets the organization identifier.
        /// </summary>
        /// <value>The organization identifier.</value>
        public int OrganizationId { get; set; }

        /// <summary>
        /// Gets or sets the name of the organization.
        /// </summary>
        /// <value>The name of the organization.</value>
        public string OrganizationName { get; set; }

        /// <summary>
        /// Gets or sets the licenses.
        /// </summary>
        /// <value>The licenses.</value>
        public string[] Licenses { get; set; }

        /// <summary>
        /// Gets or sets the user status.
        /// </summary>
        /// <value>The user status.</value>
        public string UserStatus { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is admin.
        /// </summary>
        public bool IsAdmin { get; set; }

        /// <summary>
        /// Gets or sets the sign-in method.
        /// </summary>
        /// <value>The sign-in method.</value>
        public SignInMethodDto SignInMethod { get; set; }

        /// <summary>
        /// Gets or sets the license assignments.
        /// </summary>
        /// <value>The license assignments.</value>
        public LicenseAssignmentDto[] LicenseAssignments { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString() =>
            "Email: " + Email + ", Name: " + FirstName + LastName + ", Licenses: " + string.Join(",", Licenses ?? new string[0]) + ".";

        /// <summary>
        /// Builds the cloud user from JWT claims.
        /// </summary>
        /// <param name="tokenClaims">The token claims.</param>
        /// <returns>CloudUser.</returns>
        /// <exception cref="System.ArgumentNullException">tokenClaims</exception>
        /// <exception cref="System.ArgumentException">Empty claim collection. - tokenClaims</exception>
        public static CloudUser BuildCloudUserFromJwtClaims(IEnumerable<Claim> tokenClaims)
        {
            // The collection is enumerated once per claim lookup below, so a lazily built sequence
            // is re-evaluated each time.
            if (tokenClaims == null) throw new ArgumentNullException(nameof(tokenClaims));
            // A non-null but empty sequence is rejected here rather than yielding a user with
            // every field unset.
            if (!tokenClaims.Any())
                throw new ArgumentException("Empty claim collection.", nameof(tokenClaims));

            // A missing or non-numeric id claim leaves the id at 0 because the TryParse result is
            // ignored.
            int.TryParse(tokenClaims.FirstOrDefault(x => x.Type == "userId")?.Value, out var userId);
            int.TryParse(tokenClaims.FirstOrDefault(x => x.Type == "organizationId")?.Value, out var organizationId);

            // Only the first claim of each single-valued type is used; "licenses" is the one type
            // where every matching claim is collected, so two license claims give a two-element
            // array.
            return new CloudUser
            {
                UserId = userId,
                Email = tokenClaims.FirstOrDefault(x => x.Type == "email")?.Value,
                FirstName = tokenClaims.FirstOrDefault(x => x.Type == "given_name")?.Value,
                LastName = tokenClaims.FirstOrDefault(x => x.Type == "family_name")?.Value,
                Licenses = tokenClaims.Where(x => x.Type == "licenses").Select(x => x.Value).ToArray(),
                OrganizationId = organizationId,
                OrganizationName = tokenClaims.FirstOrDefault(x => x.Type == "organizationName")?.Value,
                UserStatus = tokenClaims.FirstOrDefault(x => x.Type == "userStatus")?.Value
            };
        }

        /// <summary>
        /// Builds the cloud users from get user response.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns>List&lt;CloudUser&gt;.</returns>
        /// <exception cref="ArgumentNullException">response</exception>
        public static List<CloudUser> BuildCloudUsersFromGetUserResponse(ProductApi.GetUsersResponse response)
        {
            // Only the response itself is checked; a null Users collection would throw in the loop
            // below.
            if (response == null)
                throw new ArgumentNullException(nameof(response));

            var result = new List<CloudUser>();
            // The output keeps the order of response.Users, one user per entry, duplicates
            // included.
            foreach (var u in response.Users)
            {
                // IsAdmin, SignInMethod and LicenseAssignments are not copied and keep their
                // defaults; Licenses is assigned by reference, not cloned.
                var user = new CloudUser
                {
                    UserId = u.UserId,
                    UserStatus = u.UserStatus,
                    OrganizationName = u.OrganizationName,
                    OrganizationId = u.OrganizationId,
                    Licenses = u.Licenses,
                    LastName = u.LastName,
                    FirstName = u.FirstName,
                    Email = u.Email
                };
                result.Add(user);
            }

            return result;
        }

        /// <summary>
        /// Builds the user from product API.
        /// </summary>
        /// <param name="userDto">The user dto.</param>
        /// <returns>CloudUser.</returns>
        /// <exception cref="ArgumentNullException">userDto</exception>
        public static CloudUser BuildUserFromProductApi(UserDto userDto)
        {
            // The nested organization and license list may be null, but the DTO itself must not
            // be.
            if (userDto == null)
                throw new ArgumentNullException(nameof(userDto));

            // Licenses and LicenseAssignments are both taken from AssignedLicenses, so they line
            // up index by index and are both null when that list is null.
            return new CloudUser
            {
                UserId = userDto.Id,
                Email = userDto.Email,
                FirstName = userDto.FirstName,
                LastName = userDto.LastName,
                Licenses = userDto.AssignedLicenses?.Select(x => x.ComponentName.ToString()).ToArray(),
                LicenseAssignments = userDto.AssignedLicenses?.Select(x => x).ToArray(),
                OrganizationId = userDto.Organization?.Id ?? -1,
                UserStatus = Enum.GetName(typeof(UserStatusDto), userDto.UserStatus),
                OrganizationName = userDto.Organization?.Name,
                SignInMethod = userDto.SigninMethod
            };
        }
    }
}
