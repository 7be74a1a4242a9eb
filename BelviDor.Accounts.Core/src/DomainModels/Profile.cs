/*
 * Holds a user's profile settings and validates some of them as they are set. Email addresses must
 * parse and have a dotted host, and languages and time zones must match a known culture or system
 * zone, ignoring case. Name, CEIP flag, report target and picture are stored unchecked. Equality
 * and hashing compare every field by value, the picture byte by byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mail;
using BelviDor.Accounts.Core.Exceptions;

namespace BelviDor.Accounts.Core.DomainModels
{
    /// <summary>
    /// User profile.
    /// </summary>
    public class Profile
    {
        public string FullName { get; protected set; }

        public string EmailAddress { get; protected set; }

        /// <summary>
        /// Both stay null until their setters run, because the constructor sets neither.
        /// </summary>
        public string DefaultTimezone { get; protected set; } = null;
        public string Language { get; protected set; } = null;
        public bool CeipEnabled { get; protected set; }

        public OpenReportTarget OpenReportTarget { get; protected set; }
        /// <summary>
        /// Null means no picture. Equals treats null and an empty array as different.
        /// </summary>
        public byte[] ProfilePicture { get; protected set; } = null;
        /// <summary>
        /// Built once per type from the machine's zone list, all lowercased. Input is lowercased
        /// the same way before lookup, so any casing of a listed id passes.
        /// </summary>
        private static readonly HashSet<string> AllTimeZoneIds = new HashSet<string>(TimeZoneInfo.GetSystemTimeZones().Select(tz => tz.Id.ToLower()));
        /// <summary>
        /// Lowercased names of every culture .NET reports, neutral and specific, so "EN-us" and
        /// "en-US" both match "en-us".
        /// </summary>
        private static readonly HashSet<string> LanguageCodes = new HashSet<string>(System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures).Select(c => c.Name.ToLower()));

        /// <summary>
        /// The email goes through SetEmailAddress, so a malformed address makes construction throw
        /// InvalidEmailException.
        /// </summary>
        public Profile(string fullName, string emailAddress)
        {
            SetFullName(fullName);
            SetEmailAddress(emailAddress);
        }

        public virtual void SetFullName(string fullName)
        {
            FullName = fullName;
        }

        public virtual void SetEmailAddress(string emailAddress)
        {
            // Null or empty skips validation and is stored, which clears the address.
            // Whitespace-only input is still parsed.
            if (!String.IsNullOrEmpty(emailAddress))
            {
                try
                {
                    var email = new MailAddress(emailAddress);
                    // MailAddress accepts hosts without a dot, such as "user@localhost". This
                    // check rejects them by raising the same FormatException the parser uses.
                    if (!email.Host.Contains("."))
                    {
                        throw new FormatException("Invalid email address.");
                    }
                }
                catch (FormatException)
                {
                    // Parse failures and the dot check both surface as one InvalidEmailException
                    // that carries the rejected input.
                    throw new InvalidEmailException(emailAddress);
                }
            }

            // The input string is stored as given, not the parsed form.
            EmailAddress = emailAddress;
        }

        public void SetLanguage(string language)
        {
            if (String.IsNullOrWhiteSpace(language))
            {
                throw new ArgumentNullException(nameof(language));
            }
            // The lookup ignores case, but Language keeps the caller's casing, so "EN-US" is
            // stored as "EN-US".
            if (!LanguageCodes.Contains(language.ToLower()))
            {
                throw new UnsupportedLanguageException(language);
            }

            Language = language;
        }

        public void SetDefaultTimezone(string defaultTimezone)
        {
            if (String.IsNullOrWhiteSpace(defaultTimezone))
            {
                throw new ArgumentNullException(nameof(defaultTimezone));
            }
            // An unknown id raises ArgumentException rather than a domain exception. An accepted
            // id keeps the caller's casing.
            if (!AllTimeZoneIds.Contains(defaultTimezone.ToLower()))
            {
                throw new ArgumentException("Not a real timezone.");
            }

            DefaultTimezone = defaultTimezone;
        }

        public void SetCeipEnabled(bool ceipEnabled)
        {
            CeipEnabled = ceipEnabled;
        }

        public void SetOpenReportTarget(OpenReportTarget openReportTarget)
        {
            OpenReportTarget = openReportTarget;
        }

        public void SetProfilePicture(byte[] profilePicture)
        {
            ProfilePicture = profilePicture;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (Profile)obj;

            if (FullName != other.FullName) return false;
            if (EmailAddress != other.EmailAddress) return false;
            if (DefaultTimezone != other.DefaultTimezone) return false;
            if (Language != other.Language) return false;
            if (CeipEnabled != other.CeipEnabled) return false;
            if (OpenReportTarget != other.OpenReportTarget) return false;

            // XOR is true when exactly one picture is null, which makes the profiles unequal. Two
            // nulls fall through as equal.
            if (ProfilePicture == null ^ other.ProfilePicture == null) return false;
            // Reached only when both arrays are non-null, so SequenceEqual compares their
            // contents.
            if (ProfilePicture != null && !ProfilePicture.SequenceEqual(other.ProfilePicture))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            int hash = 0;

            hash ^= FullName?.GetHashCode() ?? 0;
            hash ^= EmailAddress?.GetHashCode() ?? 0;
            hash ^= DefaultTimezone?.GetHashCode() ?? 0;
            hash ^= Language?.GetHashCode() ?? 0;
            hash ^= CeipEnabled.GetHashCode();
            hash ^= OpenReportTarget.GetHashCode();

            if (ProfilePicture != null)
            {
                // Each byte is folded in by XOR, so equal pictures give equal hashes, matching
                // Equals.
                foreach (var b in ProfilePicture)
                {
                    hash ^= b.GetHashCode();
                }
            }

            return hash;
        }

        /// <summary>
        /// ORM internal use only.
        /// </summary>
        protected long UserId { get; set; }

        /// <summary>
        /// ORM internal use only.
        /// </summary>
        protected long TenantId { get; set; }

        /// <summary>
        /// Internal use only.
        /// </summary>
        protected Profile()
        {
        }

        /// <summary>
        /// Properties used for persistence mapping.
        /// </summary>
        public static class Persistance
        {
            /// <summary>
            /// Profile has no Id of its own. Its key is the owning user's UserId plus TenantId.
            /// </summary>
            public static Expression<Func<Profile, object>> Key { get; } = p => new { p.UserId, p.TenantId };

            public static Expression<Func<Profile, string>> FullName { get; } = p => p.FullName;
            public static Expression<Func<Profile, string>> EmailAddress { get; } = p => p.EmailAddress;

            public static Expression<Func<Profile, string>> Language { get; } = p => p.Language;
            public static Expression<Func<Profile, string>> DefaultTimezone { get; } = p => p.DefaultTimezone;
            public static Expression<Func<Profile, bool>> CeipEnabled { get; } = p => p.CeipEnabled;
            public static Expression<Func<Profile, OpenReportTarget>> OpenReportsTarget { get; } = p => p.OpenReportTarget;
            public static Expression<Func<Profile, byte[]>> ProfilePicture { get; } = p => p.ProfilePicture;
        }
    }
}
