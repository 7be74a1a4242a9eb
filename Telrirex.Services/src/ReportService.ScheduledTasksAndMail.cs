using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using BelviDor.Database.Entities;
using GartaDex;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using Telrirex.Data.Shared.Wrappers;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Email;
using Telrirex.Services.Shared.Web;

namespace Telrirex.Services
{
    /// <summary>
    /// Paged schedule lists, report access statuses and Microsoft 365 mail of the report service.
    /// </summary>
    internal partial class ReportService
    {
        /// <summary>
        /// The schedules sorted by the request's sort members (property names), then skipped and
        /// taken as it asks; without a request all of them.
        /// </summary>
        public IEnumerable<ScheduledTask> ReadScheduledTasks(bool isAdmin = false, DataRequest request = null)
        {
            IEnumerable<ScheduledTask> scheduledTasks = ReadScheduledTasks(isAdmin);
            if (request == null)
            {
                return scheduledTasks;
            }

            IOrderedEnumerable<ScheduledTask> sorted = null;
            foreach (Telrirex.Services.Shared.Web.SortMember sortMember in request.SortMembers ?? new List<Telrirex.Services.Shared.Web.SortMember>())
            {
                PropertyInfo property = typeof(ScheduledTask).GetProperty(sortMember.Member, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null)
                {
                    continue;
                }

                Func<ScheduledTask, object> key = t => property.GetValue(t);
                bool descending = sortMember.SortDirection == Telrirex.Services.Shared.Web.SortDirection.Descending;
                sorted = sorted == null
                    ? (descending ? scheduledTasks.OrderByDescending(key) : scheduledTasks.OrderBy(key))
                    : (descending ? sorted.ThenByDescending(key) : sorted.ThenBy(key));
            }

            return (sorted ?? scheduledTasks).Skip(request.Skip ?? 0).Take(request.Take ?? int.MaxValue).ToArray();
        }

        public int GetScheduledTasksCount(bool isAdmin = false)
        {
            return ReadScheduledTasks(isAdmin).Count();
        }

        /// <summary>
        /// The status of each report as ReadUserReportAccessStatus gives it; a report that does not
        /// exist faults the call.
        /// </summary>
        public IDictionary<Guid, UserReportAccessStatus> ReadUserReportAccessStatuses(IEnumerable<Guid> reportIds)
        {
            return (reportIds ?? Enumerable.Empty<Guid>()).Distinct().ToDictionary(id => id, ReadUserReportAccessStatus);
        }

        /// <summary>
        /// The permission the service's Microsoft 365 mail asks for (as the clients' mail sign-in does).
        /// </summary>
        private static readonly string[] MailScopes = { "mail.send.shared" };

        /// <summary>
        /// The provider of the last mail sign-in, kept until sign-out: for Caller.Bi the provider's token
        /// cache lasts one MSAL call, so the test mails use the token that it holds from the sign-in.
        /// </summary>
        private static Office365AuthenticationProvider myMailProvider;

        /// <summary>
        /// Exchanges the code of an administrator's Microsoft 365 sign-in (to the mail application saved with
        /// the SMTP settings) for a token; the signed-in account then sends the service's Microsoft 365 mail.
        /// </summary>
        public bool ProcessAuthorizationCodeForEmail(string authCode)
        {
            using (new TraceActivity("ProcessAuthorizationCodeForEmail", ClassName, "ProcessAuthorizationCodeForEmail"))
            using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
            {
                new AuthorizationManager(GetClaimsPrincipal(), entities).AuthorizeAdmin();
                IAuthenticationResultWrapper result;
                try
                {
                    myMailProvider = GetMailProvider();
                    result = myMailProvider.GetMicrosoft365AccessToken(authCode, MailScopes);
                }
                catch (NavWebServiceOffice365AuthCodeToAccessTokenException ex)
                {
                    ServiceLogger.LogException(ex, ClassName, "ProcessAuthorizationCodeForEmail");
                    throw new FaultException<Office365AuthCodeToAccessTokenFault>(new Office365AuthCodeToAccessTokenFault());
                }

                if (result == null)
                {
                    return false;
                }

                JetServicesSettings.Instance.M365AccountId = result.Account.HomeAccountId.Identifier;
                JetServicesSettings.Instance.Save();
                return true;
            }
        }

        /// <summary>
        /// Sends a test mail from the signed-in Microsoft 365 account through Microsoft Graph's sendMail;
        /// false when no account is signed in or the mail is not accepted.
        /// </summary>
        public bool SendTestMicrosoft365Email(string to, string subject, string body)
        {
            using (new TraceActivity("SendTestMicrosoft365Email", ClassName, "SendTestMicrosoft365Email"))
            using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
            {
                new AuthorizationManager(GetClaimsPrincipal(), entities).AuthorizeAdmin();
                try
                {
                    Office365AuthenticationProvider provider = myMailProvider ?? GetMailProvider();
                    IAuthenticationResultWrapper token = provider.AuthenticationResult?.ExpiresOn > DateTimeOffset.UtcNow.AddMinutes(1) ? provider.AuthenticationResult : provider.GetMicrosoft365AccessToken(string.Empty, MailScopes);
                    if (token == null)
                    {
                        return false;
                    }

                    var sender = new EmailConfiguration.EmailAddress { Address = JetServicesSettings.Instance.M365SenderEmail, Name = JetServicesSettings.Instance.M365SenderEmail };
                    var message = new EmailConfiguration.M365EmailMessage
                    {
                        Message = new EmailConfiguration.Message
                        {
                            Subject = subject,
                            Body = new EmailConfiguration.Body { ContentType = "HTML", Content = body },
                            ToRecipients = entities.GetEmailAddresses(to).Select(a => new EmailConfiguration.ToRecipient { EmailAddress = new EmailConfiguration.EmailAddress { Address = a.Address, Name = a.Name } }).ToList(),
                            From = new EmailConfiguration.From { EmailAddress = sender },
                            Sender = new EmailConfiguration.Sender { EmailAddress = sender }
                        },
                        SaveToSentItems = true
                    };
                    using (var client = new HttpClient())
                    using (var request = new HttpRequestMessage(HttpMethod.Post, string.Format(EmailConfiguration.SendMicrosoft365EmaillEndpoint, token.Account.Username)))
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
                        request.Content = new StringContent(System.Text.Json.JsonSerializer.Serialize(message), Encoding.UTF8, "application/json");
                        return client.SendAsync(request).GetAwaiter().GetResult().IsSuccessStatusCode;
                    }
                }
                catch (Exception ex)
                {
                    ServiceLogger.LogException(ex, ClassName, "SendTestMicrosoft365Email");
                    return false;
                }
            }
        }

        /// <summary>
        /// Signs the mail account out through the provider and forgets it; false when none is signed in.
        /// </summary>
        public bool SignOutOfMicrosoft365Email()
        {
            using (new TraceActivity("SignOutOfMicrosoft365Email", ClassName, "SignOutOfMicrosoft365Email"))
            using (var entities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
            {
                new AuthorizationManager(GetClaimsPrincipal(), entities).AuthorizeAdmin();
                if (string.IsNullOrEmpty(JetServicesSettings.Instance.M365AccountId))
                {
                    return false;
                }

                (myMailProvider ?? GetMailProvider()).SignOut(JetServicesSettings.Instance.M365AccountId);
                myMailProvider = null;
                JetServicesSettings.Instance.M365AccountId = string.Empty;
                JetServicesSettings.Instance.Save();
                return true;
            }
        }

        /// <summary>
        /// The product's Microsoft 365 sign-in for the mail application saved with the SMTP settings; the
        /// provider decrypts the secret that it is given (null when none is saved).
        /// </summary>
        private static Office365AuthenticationProvider GetMailProvider()
        {
            JetServicesSettings settings = JetServicesSettings.Instance;
            return new Office365AuthenticationProvider(
                () => NavWebServiceAuthenticationType.Office365,
                () => settings.M365SenderEmail,
                () => string.Empty,
                () => settings.M365TenantID,
                () => string.Empty,
                () => settings.M365ClientID,
                () => settings.M365TenantID,
                false, Caller.Bi,
                () => string.IsNullOrEmpty(settings.M365Secret) ? null : settings.M365Secret,
                () => settings.M365AccountId,
                () => settings.M365RedirectURI);
        }
    }
}
