/*
 * Each call runs inside a TraceActivity and opens its own JetServiceEntities context, which is
 * disposed before the call returns. With PerCall instancing, WCF creates a new service object for
 * every call, so nothing is kept between calls. The caller is found by an AuthorizationManager
 * built on the request's claims principal. Its CurrentUser is the row the CEIP fields are read
 * from and written to, and it is the sender of invitations. The connection test checks the
 * database before the caller. The invitation call checks the SMTP settings and every invited user
 * before anything is sent.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using BelviDor.Database;
using BelviDor.Database.Entities;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Email;

namespace Telrirex.Services
{
    /// <summary>
    /// The service tier's own checks and settings: the connection test clients run first, the
    /// custom installer, the user's CEIP choice and web portal invitations.
    /// </summary>
    [ServiceErrorHandler]
    [ServiceBehavior(Namespace = "http://BelroTia/PrinoRio/Services/2018/9", Name = "SystemService", InstanceContextMode = InstanceContextMode.PerCall)]
    [Obfuscation(Exclude = true)]
    internal class SystemService : JetServiceBase, ISystemService
    {
        private const string ClassName = "SystemService";

        /// <summary>
        /// The database is checked first (connection, schema version, tables), then the caller.
        /// The result carries ServiceVersion (major.minor), ServiceBuild and IsCustomInstallerAvailable.
        /// </summary>
        public TestConnectionResult TestServiceConnection(bool requireAdminPrivileges = false)
        {
            using (new TraceActivity("TestServiceConnection", ClassName, "TestServiceConnection", "Admin: {0}", requireAdminPrivileges))
            {
                string connectionString = ServiceSettings.Instance.GetSqlConnectionString();
                // The raw SQL connection is tested before the entity context is opened, so an
                // unreachable server fails here first.
                ServiceDatabaseUtility.TestDatabaseConnection(connectionString);
                using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    ServiceDatabaseUtility.ValidateSchemaVersion(entities);
                    ServiceDatabaseUtility.ValidateTables(entities, connectionString);

                    // Authorization comes after the database checks, so a broken database is
                    // reported before an unauthorized caller.
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
                    if (requireAdminPrivileges)
                    {
                        authorizationManager.AuthorizeAdmin();
                    }

                    Version version = Assembly.GetExecutingAssembly().GetName().Version;
                    var result = new TestConnectionResult();
                    // ServiceVersion keeps only the first two parts of the assembly version, while
                    // ServiceBuild holds the full version string.
                    result.Properties["ServiceVersion"] = new Version(version.Major, version.Minor).ToString();
                    result.Properties["ServiceBuild"] = version.ToString();
                    // The properties are strings, so the flag travels as "True" or "False".
                    result.Properties["IsCustomInstallerAvailable"] = entities.CustomInstallers.Any().ToString();
                    return result;
                }
            }
        }

        public bool InstallerIsAvailable()
        {
            using (new TraceActivity("InstallerIsAvailable", ClassName, "InstallerIsAvailable"))
            {
                using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    new AuthorizationManager(GetClaimsPrincipal(), entities);
                    // True as soon as at least one custom installer row exists.
                    return entities.CustomInstallers.Any();
                }
            }
        }

        public CeipInfo GetCeipInfo()
        {
            using (new TraceActivity("GetCeipInfo", ClassName, "GetCeipInfo"))
            {
                using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    UserEntity user = new AuthorizationManager(GetClaimsPrincipal(), entities).CurrentUser;
                    return new CeipInfo(user.CeipUserId, user.CeipOptIn);
                }
            }
        }

        /// <summary>
        /// Stores the caller's choice; the CEIP user id stays the stored one.
        /// </summary>
        public void SetCeipInfo(CeipInfo ceipInfo)
        {
            using (new TraceActivity("SetCeipInfo", ClassName, "SetCeipInfo"))
            {
                if (ceipInfo == null)
                {
                    throw new ArgumentNullException(nameof(ceipInfo));
                }

                using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    UserEntity user = new AuthorizationManager(GetClaimsPrincipal(), entities).CurrentUser;
                    // Only the opt-in flag is copied. SaveChanges writes it through the same
                    // context that loaded CurrentUser.
                    user.CeipOptIn = ceipInfo.OptIn;
                    entities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Invites each user to the web portal at JetHubUrl, in a mail from the caller through the
        /// service's SMTP server.
        /// </summary>
        public void SendInviteEmails(Guid[] userUuids)
        {
            using (new TraceActivity("SendInviteEmails", ClassName, "SendInviteEmails"))
            {
                using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    UserEntity currentUser = new AuthorizationManager(GetClaimsPrincipal(), entities).CurrentUser;
                    // The SMTP settings are checked before any user is looked up, so invalid
                    // settings fault the call and no mail is sent.
                    if (!new SmtpMailer(JetServicesSettings.Instance.SmtpServer, JetServicesSettings.Instance.SmtpPort, JetServicesSettings.Instance.SmtpSendTimeout, JetServicesSettings.Instance.SmtpUseSsl).HasValidSettings())
                    {
                        throw new FaultException<InvalidSmtpSettingsFault>(new InvalidSmtpSettingsFault());
                    }

                    // A null array means no invitations. ToList runs every lookup before anything
                    // is sent, so one unknown uuid faults the whole call and no mail goes out.
                    var invitations = (userUuids ?? new Guid[0]).Select(uuid =>
                    {
                        UserEntity invited = entities.UserEntities.FirstOrDefault(u => u.Uuid == uuid)
                            ?? throw new FaultException<UserNotFoundFault>(new UserNotFoundFault(uuid));
                        // The sender's display name falls back to the account name when the full
                        // name is empty or whitespace.
                        return EmailFactory.CreateWebPortalInviteEmail(
                            string.IsNullOrWhiteSpace(currentUser.FullName) ? currentUser.Name : currentUser.FullName,
                            currentUser.EmailAddress,
                            new Uri(ServiceSettings.Instance["JetHubUrl"]),
                            new NotificationContext { From = currentUser.Id, To = new[] { invited.Id } });
                    }).ToList();

                    // UserMail logs each message that fails and goes on with the rest, so a partly
                    // failed send still returns normally.
                    UserMail.Send(entities, currentUser, invitations);
                }
            }
        }
    }
}
