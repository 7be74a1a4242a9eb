/*
 * Exercises the service tier's parts without a service database: a self-hosted WCF web endpoint
 * for the accounts API, the Quartz scheduler, the in-process event publisher, the SMTP mailer
 * against a one-session loopback server, the service jobs under a signed-in principal, and the
 * report engine. Tests that reach the database expect the failure at the SQL connection. They look
 * for it with Chain, which walks the exception and its inner exceptions. The Collection attribute
 * puts the class in the xUnit collection named after the settings file, so it never runs in
 * parallel with other classes in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Backend.Tests.BelviDor;
using BelviDor.Accounts.Core.Services;
using BelviDor.Accounts.Shared;
using BelviDor.Accounts.Wcf;
using GartaDex.Identity;
using Quartz;
using System.Data.Entity.Infrastructure.Interception;
using Telrirex.Services;
using Telrirex.Services.Shared;
using Telrirex.Services.DomainEvents;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Email;
using Telrirex.Services.WebBehaviors;
using OfficeOpenXml;
using PririNor.Application;
using PririNor.Application.Models;
using Xunit;

namespace Backend.Tests.ServicesPart
{
    [Collection("ServiceSettings.config")]
    public class ServicesTests
    {
        /// <summary>
        /// WCF asks this provider for service instances. It builds a fresh AccountsApi for each
        /// call, but all of them sit on the one static in-memory Store, so every request sees the
        /// same accounts.
        /// </summary>
        private class AccountsProvider : System.ServiceModel.Dispatcher.IInstanceProvider
        {
            public static readonly InMemoryAccounts Store = new InMemoryAccounts();

            public object GetInstance(InstanceContext instanceContext) => new AccountsApi(new UserService(Store, Store), new GroupService(Store, Store));
            /// <summary>
            /// The message overload ignores the message and delegates, so both paths WCF may take
            /// build the API the same way.
            /// </summary>
            public object GetInstance(InstanceContext instanceContext, System.ServiceModel.Channels.Message message) => GetInstance(instanceContext);
            /// <summary>
            /// Nothing is released here; the built API is left to the garbage collector.
            /// </summary>
            public void ReleaseInstance(InstanceContext instanceContext, object instance) { }
        }

        [Fact]
        public void Accounts_api_answers_json_and_an_accounts_error_as_400_with_its_code()
        {
            // Asking for a free port keeps this listener from clashing with other tests. The
            // trailing slash lets routes be appended directly.
            string address = $"http://127.0.0.1:{AccountServiceClientTests.FreePort()}/Jet.Services/AccountsApi/";
            // The contract is bound under the "v1.0" key with a WebHttpBinding, so routes start at
            // address + "v1.0/". The behavior makes WCF take its instances from AccountsProvider.
            ServiceHost host = new ServiceHostBuilder<AccountsApi>(new[] { new Uri(address) })
                .ConfigureContract<IAccountsApi>(c => c["v1.0"] = new WebHttpBinding())
                .AddServiceBehavior(new JetWebServiceBehavior<AccountsProvider>())
                .Build();
            host.Open();
            try
            {
                // Deletes a Google login of a random user id; the test expects the API to reject
                // this with InvalidLoginType.
                var request = (HttpWebRequest)WebRequest.Create(address + $"v1.0/users/{Guid.NewGuid()}/logins/Google");
                request.Method = "DELETE";
                // HttpWebRequest throws WebException for a 4xx status, but the exception still
                // carries the response, so its status, content type and body can be checked.
                var response = (HttpWebResponse)Assert.Throws<WebException>(() => request.GetResponse()).Response;
                string body = new StreamReader(response.GetResponseStream()).ReadToEnd();

                Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
                Assert.Equal("application/json", response.ContentType);
                Assert.Contains($"\"Code\":{AccountsErrorCodes.InvalidLoginType}", body);
            }
            finally
            {
                // Abort tears the host down at once without waiting for open channels. Placing it
                // in finally frees the port even when an assertion fails.
                host.Abort();
            }
        }

        // The service's own scheduler keeps its jobs in the service database (Quartz's ADO job store on SQL Server,
        // checked when the scheduler is made): without the database, scheduling a task stops at its connection.
        [Fact]
        public void The_scheduler_keeps_tasks_in_the_service_database_and_stops_at_its_connection()
        {
            // The start is midnight UTC of the day after tomorrow plus six hours, so the trigger
            // always lies in the future. SpecifyKind marks the value as UTC for the recurrence.
            DateTime start = DateTime.SpecifyKind(DateTime.UtcNow.Date.AddDays(2).AddHours(6), DateTimeKind.Utc);
            var task = new ScheduledTask { Id = 42, Name = "Month end", IsEnabled = true, TimeZone = "Etc/UTC" };
            task.SetRecurrence(RecurrenceType.Daily, start, 1);

            Exception error = null;
            // Scheduling runs on a thread of its own. Record.Exception stores the failure in
            // error, because an exception escaping a thread would end the test process. Join makes
            // sure error is written before the assertions read it.
            var thread = new Thread(() => error = Record.Exception(() => ScheduledEventMaster.ScheduleEvent(task, ScheduledTaskJob.BuildJob(task))));
            thread.Start();
            thread.Join();

            // Both checks walk the whole chain: a Quartz persistence error naming the 'default'
            // data source, and a SqlException from the connection attempt.
            Assert.Contains(Chain(error), e => e is JobPersistenceException && e.Message.Contains("data source 'default'"));
            Assert.Contains(Chain(error), e => e is System.Data.SqlClient.SqlException);
        }

        // An account event published by the accounts service reaches the handler subscribed at start, which
        // opens the service database (failing here without SQL Server).
        [Fact]
        public void An_account_event_reaches_its_handler_subscribed_at_start()
        {
            // Provisions one user. The store is passed in both places here, whereas the later
            // update publishes through InMemoryPublisher.Instance, where the handlers subscribe.
            var store = new InMemoryAccounts();
            new UserService(store, store).ProvisionAccounts(store.Tenant.Uuid, new[]
            {
                new UserProvisionModel { FullName = "Ann", EmailAddress = "ann@example.com", DefaultLoginType = "Jet", DefaultUsername = "ann", Password = "Secret#123" }
            });
            // Only log lines written on the test's own thread are kept. Database activity from
            // other threads cannot satisfy the assertion, and the check holds only if the handler
            // runs on the publishing thread.
            Thread thread = Thread.CurrentThread;
            var opened = new List<string>();
            var log = new DatabaseLogFormatter(line => { if (Thread.CurrentThread == thread) opened.Add(line); });
            // DbInterception and the publisher are process-wide. The finally removes the logger
            // and clears the subscribers so neither leaks into later tests.
            Program.SubscribeEventHandlers();
            DbInterception.Add(log);
            try
            {
                // Making the only provisioned user an admin publishes an account event; its
                // handler then tries to open the service database.
                new UserService(store, InMemoryPublisher.Instance).UpdateUserRole(store.Tenant.UserCollection.Single().Uuid, new RoleModel { IsAdmin = true });
            }
            finally
            {
                DbInterception.Remove(log);
                InMemoryPublisher.Instance.ClearSubscribers();
            }

            // Entity Framework's log formatter writes a line starting "Failed to open connection"
            // when opening fails, which proves the handler ran.
            Assert.Contains(opened, line => line.StartsWith("Failed to open connection"));
        }

        [Fact]
        public void Smtp_mailer_delivers_a_report_mail_to_a_loopback_smtp_server()
        {
            // Port 0 lets the operating system pick a free port. The server task serves exactly
            // one client.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task<string> server = Task.Run(() => ServeOneMail(listener));
            // The second recipient has an empty name and a blank address. The body is HTML-encoded
            // text, and the assertions expect it to arrive as <b>Ready</b>.
            var message = new MessageInfo(new[] { new EmailAddress("Ann", "ann@example.test"), new EmailAddress("", " ") }, new EmailAddress("Jet", "jet@example.test"), "Sales report", "&lt;b&gt;Ready&lt;/b&gt;");
            message.Attachments.Add(new AttachmentInfo(new MemoryStream(new byte[] { 1, 2, 3 }), "Sales.xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"));

            // The mailer connects to the port the listener actually got.
            new SmtpMailer("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, 10000, false).Send(message);
            // Result blocks until the server has seen QUIT or the connection closed, so the
            // transcript is complete.
            string received = server.Result;
            listener.Stop();

            Assert.Contains("RCPT TO:<ann@example.test>", received);
            // The blank recipient is expected to be dropped from message.To itself, not only left
            // out of the RCPT commands.
            Assert.Single(message.To);
            Assert.Contains("Subject: Sales report", received);
            Assert.Contains("<b>Ready</b>", received);
            Assert.Contains("Sales.xlsx", received);
        }

        /// <summary>
        /// A minimal SMTP server for one session. It greets with 220, answers EHLO with a plain 250
        /// that lists no extensions, and enters data mode on DATA with 354. A lone "." leaves data
        /// mode with 250, QUIT ends the session with 221, and any other command gets 250 ok. Every
        /// line read, both commands and message data, is recorded and returned.
        /// </summary>
        private static string ServeOneMail(TcpListener listener)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                // AutoFlush sends each reply at once, because the client waits for it before its
                // next command; without it both sides would stall. SMTP needs CRLF line ends.
                var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                var received = new StringBuilder();
                writer.WriteLine("220 localhost ESMTP");
                bool data = false;
                for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    received.AppendLine(line);
                    if (data)
                    {
                        // In data mode only a lone dot ends the message. Other lines, even ones
                        // that begin with a command word, are kept as data.
                        if (line == ".")
                        {
                            data = false;
                            writer.WriteLine("250 queued");
                        }
                    }
                    else if (line.StartsWith("EHLO"))
                        writer.WriteLine("250 localhost");
                    else if (line.StartsWith("DATA"))
                    {
                        data = true;
                        writer.WriteLine("354 go on");
                    }
                    else if (line.StartsWith("QUIT"))
                    {
                        writer.WriteLine("221 bye");
                        break;
                    }
                    else
                        writer.WriteLine("250 ok");
                }

                return received.ToString();
            }
        }

        // Without SQL Server each service job runs up to the database connection. The jobs run on a
        // thread of their own: Mono's WCF can leave a finished ambient transaction on pool threads.
        [Fact]
        public void Service_jobs_run_as_the_signed_in_user_up_to_the_database_connection()
        {
            // The claims carry tenant and user ids, a login name and a role, under the
            // authentication type "Jet", so the services see a signed-in user.
            var identity = new ClaimsIdentity(new[]
            {
                new Claim("tid", Guid.NewGuid().ToString()), new Claim("uid", Guid.NewGuid().ToString()),
                new Claim("jst_login_username", "CORP\\ann"), new Claim("sub", "ann"), new Claim("idp", "Jet"), new Claim("role", "user")
            }, "Jet");
            // Each action is one service call that is expected to need the service database.
            var jobs = new Action[]
            {
                () => new DataSourceService().ReadDataSources(),
                () => new DataSourceService().RetrieveConnectors(),
                () => new ReportService().SendTestMicrosoft365Email("ann@example.test", "Test", "Hello"),
                () => new ReportService().ReadScheduledTasks(false),
                () => new BudgetService().ReadBudgets(),
                () => new DashboardService().ReadDashboards(),
                () => new ActivationServiceProxy().GetActivationToken(),
                () => new FileStreamService().DownloadJetInstaller(),
                () => ScheduledTaskJob.ExecuteTask(42, new SmtpMailer("127.0.0.1", 25, 1000, false), Guid.NewGuid()),
            };
            var errors = new List<Exception>();
            var thread = new Thread(() =>
            {
                // The principal is set on the job thread itself, so it applies to the jobs and
                // leaves the runner's thread unchanged.
                Thread.CurrentPrincipal = new JetPrincipal(identity);
                // Record.Exception returns null for a job that does not throw. Chain(null) is
                // empty, so Assert.All then fails: every job must throw with a SqlException
                // somewhere in its chain.
                errors.AddRange(jobs.Select(Record.Exception));
            });
            thread.Start();
            thread.Join();

            Assert.All(errors, error => Assert.Contains(Chain(error), e => e is System.Data.SqlClient.SqlException));
        }

        // The report engine behind ReportConversionTask and RunReportTask: an uploaded workbook becomes
        // a template holding its report model, and a run of the template calculates it.
        [Fact]
        public void An_uploaded_workbook_converts_to_a_template_that_runs_to_a_finished_workbook()
        {
            // The upload is a one-sheet workbook whose cell B2 (row 2, column 2) holds the formula
            // 1+2.
            byte[] upload;
            using (var package = new ExcelPackage())
            {
                package.Workbook.Worksheets.Add("Report").Cells[2, 2].Formula = "1+2";
                upload = package.GetAsByteArray();
            }

            // A single data source named "Demo" of the Universal type.
            var dataSources = new[] { new DataSourceSettings("Demo", GartaDex.DataSourceType.Universal) };
            ConvertReportWorkResult converted;
            // Both engine runs get the same arguments except for the workbook bytes: the upload
            // first, then the converted template.
            using (var nimbus = new NimbusApplication(new NimbusApplicationArgs(1033, "Demo", null, dataSources, upload, Guid.NewGuid(), null, ".", 1000, Guid.NewGuid(), false, Guid.NewGuid())))
                converted = nimbus.ConvertReport(CancellationToken.None, NimbusConversionOperationTypes.Normal | NimbusConversionOperationTypes.ReportOptions);
            RunReportWorkResult run;
            using (var nimbus = new NimbusApplication(new NimbusApplicationArgs(1033, "Demo", null, dataSources, converted.Workbook, Guid.NewGuid(), null, ".", 1000, Guid.NewGuid(), false, Guid.NewGuid())))
                run = nimbus.RunReport(CancellationToken.None);

            Assert.Equal(ReportVersionStatus.Ready, converted.Status);
            Assert.Equal(ReportStatus.Complete, run.Status);
            // The finished workbook is read back: B2 calculates 1+2, so its value must be 3.
            using (var output = new ExcelPackage(new MemoryStream(run.Workbook)))
                Assert.Equal(3d, Convert.ToDouble(output.Workbook.Worksheets["Report"].Cells[2, 2].Value));
        }

        /// <summary>
        /// Yields the exception and then each inner exception in turn, outermost first. For null it
        /// yields nothing. For an AggregateException it follows only InnerException, which is the
        /// first inner exception.
        /// </summary>
        private static IEnumerable<Exception> Chain(Exception error)
        {
            for (; error != null; error = error.InnerException)
                yield return error;
        }
    }
}
