/*
 * Builds a ProfileModel from a Profile domain object by copying name, e-mail, CEIP flag, timezone,
 * language and picture, and rendering the open-reports target as a string.
 */
using System;
using BelviDor.Accounts.Shared;
using BelviDor.Accounts.Core.DomainModels;

namespace BelviDor.Accounts.Core.Mappings
{
    internal class ProfileMapping
    {
        private Profile Profile { get; set; }

        public ProfileMapping(Profile profile)
        {
            Profile = profile ?? throw new ArgumentNullException(nameof(profile));
        }

        public ProfileModel Build()
        {
            // OpenReportTarget is the only converted field: ToString yields its enum member name,
            // and every other value is copied as is.
            var model = new ProfileModel
            {
                FullName = Profile.FullName,
                EmailAddress = Profile.EmailAddress,
                CeipEnabled = Profile.CeipEnabled,
                DefaultTimezone = Profile.DefaultTimezone,
                Language = Profile.Language,
                OpenReportsTarget = Profile.OpenReportTarget.ToString(),
                ProfilePicture = Profile.ProfilePicture
            };

            return model;
        }
    }
}
