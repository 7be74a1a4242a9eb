/*
 * Tests the shared AI layer in two ways. First, it reads the grouped-report function signature and
 * parses a sample model answer into FilterSpec and GroupingOptions. Then it runs
 * AiCollectionService against a local HttpListener that serves a fixed number of requests,
 * checking how each HTTP status turns into a result or an exception. The token provider is a Moq
 * mock that gives the service its base URL and a bearer token.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using GartaDex;
using Moq;
using Newtonsoft.Json.Linq;
using Telrirex.AI.Shared;
using Telrirex.AI.Shared.Models;
using Xunit;

namespace Backend.Tests.AiShared
{
    public class AiSharedTests
    {
        [Fact]
        public void Answer_to_the_grouped_report_schema_reads_into_the_report_specs()
        {
            // The JSON-schema properties the model's answer must follow: filters and grouping
            // options.
            JToken schema = JObject.Parse(FunctionSignatures.GetCreateGroupedReportFunctionSignature())["parameters"]["properties"];
            Assert.Contains("userSpecified", schema["filters"]["items"]["required"].Values<string>());
            Assert.Contains("Count", schema["options"]["properties"]["aggregates"]["items"]["properties"]["function"]["enum"].Values<string>());
            JObject answer = JObject.Parse(@"{
                ""filters"": [ { ""tableName"": ""Sales Header"", ""field"": ""No."", ""expression"": ""==10000"", ""userSpecified"": false } ],
                ""options"": { ""showSubtotals"": true, ""aggregates"": [ { ""field"": ""No_"", ""function"": ""Count"", ""label"": ""Invoice Count"" } ] } }");

            var filter = new FilterSpec((JObject)answer["filters"][0]);
            var options = new GroupingOptions((JObject)answer["options"]);

            // The expression "==10000" comes back as "10000", so FilterSpec keeps the value
            // without its comparison operator.
            Assert.Equal("10000", filter.Expression);
            // The aggregate's "label" becomes its Title.
            Assert.Equal("Invoice Count", options.Aggregates.Single().Title);
            Assert.True(options.ShowSubtotals);
            // ShowGrandTotal and Sort are absent from the answer, so they fall back to false and
            // an empty list.
            Assert.False(options.ShowGrandTotal);
            Assert.Empty(options.Sort);
        }

        private static HttpListener StartServer(out string url)
        {
            // Port 0 asks the system for a free loopback port; the listener is stopped at once so
            // HttpListener can take that port.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            // HttpListener prefixes must end with "/", and the service gets the URL without it.
            url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            var server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            return server;
        }

        [Fact]
        public void Collection_check_reads_404_as_missing_and_throws_on_401()
        {
            HttpListener server = StartServer(out string url);
            Task serving = Task.Run(() =>
            {
                // Serves exactly two requests, one for each call below; the task then ends.
                for (int i = 0; i < 2; i++)
                {
                    HttpListenerContext context = server.GetContext();
                    bool authorized = context.Request.Headers["Authorization"] == "Bearer token";
                    // Only the authorized request for c1 gets 404; c2 gets 401, which the service
                    // turns into JobCompletionException.
                    context.Response.StatusCode = authorized && context.Request.Url.AbsolutePath == "/collections/c1" ? 404 : 401;
                    context.Response.Close();
                }
            });
            // The mocked provider answers GetAiToken(true) with "token", which the server checks
            // for as "Bearer token".
            var service = new AiCollectionService(Mock.Of<IAiTokenProvider>(p => p.AiReportAssistUrl == url.TrimEnd('/') && p.GetAiToken(true) == "token"));

            try
            {
                Assert.False(service.IsCollectionExists("c1"));
                Assert.Throws<JobCompletionException>(() => service.IsCollectionExists("c2"));
            }
            finally
            {
                // The wait is bounded, so the test still ends if fewer requests came than the loop
                // expects.
                serving.Wait(5000);
                server.Stop();
            }
        }

        [Fact]
        public void Collection_create_answered_400_returns_the_collection_found_by_its_deployment_name()
        {
            HttpListener server = StartServer(out string url);
            Task serving = Task.Run(() =>
            {
                // The create is refused with 400; the list then holds a collection of the name it sent.
                string deploymentName = null;
                // First the create POST, then the GET that lists collections.
                for (int i = 0; i < 2; i++)
                {
                    HttpListenerContext context = server.GetContext();
                    string answer = "";
                    // Keeps the deploymentName the service sent, so the listing can echo it back.
                    if (context.Request.HttpMethod == "POST")
                    {
                        using (var reader = new StreamReader(context.Request.InputStream))
                            deploymentName = (string)JObject.Parse(reader.ReadToEnd())["deploymentName"];
                        context.Response.StatusCode = 400;
                    }
                    else
                        answer = new JArray(new JObject { ["product"] = "telrirex", ["deploymentName"] = deploymentName, ["id"] = "c7" }).ToString();
                    // The POST's body is empty; the GET's body is the array holding collection c7.
                    byte[] body = Encoding.UTF8.GetBytes(answer);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            var service = new AiCollectionService(Mock.Of<IAiTokenProvider>(p => p.AiReportAssistUrl == url.TrimEnd('/') && p.GetAiToken(true) == "token"));

            try
            {
                // After the 400, CreateCollection looks the collection up by the deployment name
                // it sent and returns that id.
                Assert.Equal("c7", service.CreateCollection("Sales", true));
            }
            finally
            {
                serving.Wait(5000);
                server.Stop();
            }
        }

        [Fact]
        public void Token_provider_failure_is_thrown_to_the_caller()
        {
            var provider = new Mock<IAiTokenProvider>();
            provider.Setup(p => p.AiReportAssistUrl).Returns("http://127.0.0.1:1");
            provider.Setup(p => p.GetAiToken(true)).Throws(new System.InvalidOperationException("Sign-in failed"));
            var service = new AiCollectionService(provider.Object);

            // The token failure reaches the caller unwrapped, with its own type and message.
            var error = Assert.Throws<System.InvalidOperationException>(() => service.DeleteCollection("c1"));

            Assert.Equal("Sign-in failed", error.Message);
        }
    }
}
