/*
 * A scheduled task carrying report selections, recipients and the account it runs under, with that
 * account's domain, user name and password held in encrypted form. The Domain, UserName and
 * Password setters encrypt what they are given. The GetDecrypted methods reverse this, and the
 * SetEncrypted methods store already-encrypted text as it is. Changing the domain or the user name
 * clears the password, so the password has to be set after them.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.Serialization;
using Jet.Encryption;

namespace Telrirex.Services.Shared.Models
{
    [Obfuscation(Exclude = true)]
    [DataContract(Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3", Name = "ScheduledTask")]
    internal class ScheduledTask : ScheduledEventBase
    {
        /// <summary>
        /// Prefix for TriggerId, so a task with Id 42 gets "ScheduledTask-42".
        /// </summary>
        private const string EventType = "ScheduledTask";
        /// <summary>
        /// Key for every encrypt and decrypt call on the credential fields.
        /// </summary>
        private const ulong ServiceTierEncryptionKey = 0UL;

        [DataMember]
        public string Name { get; set; }
        [DataMember]
        private Collection<Report> myReports;
        [DataMember]
        private Collection<ReportOption> myReportOptions;
        /// <summary>
        /// The credential fields are serialized as stored, so they are written in encrypted form.
        /// </summary>
        [DataMember]
        private string myDomain;
        [DataMember]
        private string myPassword;
        [DataMember]
        private string myUserName;

        /// <summary>
        /// Created on first access, including after deserialization when the field was absent.
        /// </summary>
        public Collection<Report> Reports => myReports ?? (myReports = new Collection<Report>());

        public Collection<ReportOption> ReportOptions => myReportOptions ?? (myReportOptions = new Collection<ReportOption>());

        public string Domain
        {
            //Get is only used for editing. Call GetDecryptedDomain() to get plain text domain.
            get { return myDomain; }
            // Null becomes an encrypted empty string. If the encrypted result equals the stored
            // value, nothing changes. Otherwise the domain is replaced and Password is reset
            // through its own setter.
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }

                var encryption = value.Encrypt(ServiceTierEncryptionKey);
                if (!encryption.Equals(myDomain))
                {
                    myDomain = encryption;
                    // Goes through the Password setter, which stores an encrypted empty string.
                    Password = string.Empty;
                }
            }
        }

        public string UserName
        {
            //Get is only used for editing. Call GetDecryptedUserName() to get plain text userName.
            get { return myUserName; }
            // Same rules as Domain, so a new user name also clears the password.
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }

                var encryption = value.Encrypt(ServiceTierEncryptionKey);
                if (!encryption.Equals(myUserName))
                {
                    myUserName = encryption;
                    Password = string.Empty;
                }
            }
        }

        public string Password
        {
            //Get is only used for editing. Call GetDecryptedPassword() to get plain text password.
            get { return myPassword; }
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }

                if (!value.Equals(myPassword))
                {
                    myPassword = value.Encrypt(ServiceTierEncryptionKey);
                }
            }
        }

        [DataMember]
        public string ReportCulture { get; set; }
        [DataMember]
        public string EmailTo { get; set; }
        [DataMember]
        public bool HasPassword { get; set; }

        /// <summary>
        /// Used to generate unique trigger Id
        /// </summary>
        public override string TriggerId => $"{EventType}-{Id}";

        #region Constructors

        /// <summary>
        /// Passes everything to ScheduledEventBase, which parses the recurrence and converts the
        /// timestamps to UTC.
        /// </summary>
        public ScheduledTask(
            string recurrence = null,
            int? recurrenceTypeId = null,
            DateTime? lastRunTime = null,
            DateTime? nextRunTime = null,
            DateTime? lastUpdated = null
            )
            : base(recurrence, recurrenceTypeId, lastRunTime, nextRunTime, lastUpdated)
        { }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Returns an empty string when nothing is stored, otherwise the decrypted domain. The two
        /// methods below follow the same pattern.
        /// </summary>
        public string GetDecryptedDomain()
        {
            if (string.IsNullOrEmpty(Domain))
            {
                return string.Empty;
            }

            return Domain.Decrypt(ServiceTierEncryptionKey);
        }

        public string GetDecryptedUserName()
        {
            if (string.IsNullOrEmpty(UserName))
            {
                return string.Empty;
            }

            return UserName.Decrypt(ServiceTierEncryptionKey);
        }

        public string GetDecryptedPassword()
        {
            if (string.IsNullOrEmpty(Password))
            {
                return string.Empty;
            }

            return Password.Decrypt(ServiceTierEncryptionKey);
        }

        /// <summary>
        /// Stores the given ciphertext directly, without encrypting it again and without clearing
        /// the password. Null or empty becomes an encrypted empty string, the same value the setter
        /// stores for null.
        /// </summary>
        public void SetEncryptedDomain(string encryptedDomain)
        {
            myDomain = string.IsNullOrEmpty(encryptedDomain)
                ? string.Empty.Encrypt(ServiceTierEncryptionKey)
                : encryptedDomain;
        }

        public void SetEncryptedUserName(string encryptedUserName)
        {
            myUserName = string.IsNullOrEmpty(encryptedUserName)
                ? string.Empty.Encrypt(ServiceTierEncryptionKey)
                : encryptedUserName;
        }

        public void SetEncryptedPassword(string encryptedPassword)
        {
            myPassword = string.IsNullOrEmpty(encryptedPassword)
                ? string.Empty.Encrypt(ServiceTierEncryptionKey)
                : encryptedPassword;
        }

        #endregion
    }
}
