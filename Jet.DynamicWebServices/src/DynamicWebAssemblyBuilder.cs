/*
 * Fetches a WSDL document from a URL, or reads it from a stream, and compiles a SOAP client proxy
 * for it into an in-memory assembly. Both public entry points feed an XmlTextReader to
 * BuildServiceDescriptionImporter, then pass the importer to CompileAssembly. CompileAssembly
 * generates the proxy through CodeDOM and adds snippet members to the generated class before
 * compiling. The added members name types from the executing assembly, SoapXmlTextWriter and the
 * authorization interface, so that assembly is referenced during compilation.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Serialization;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using GartaDex;

namespace Telrirex.DynamicWebServices
{
	internal static class DynamicWebAssemblyBuilder
	{
        /// <summary>
        /// Downloads the WSDL through ApiHelper using the caller's timeout, authentication type,
        /// impersonator and request-authorizing callback, without accepting any server certificate.
        /// A timeout and any status other than OK both become NavWebServiceUrlException. For a 404,
        /// the message reads "HTTP NotFound: " followed by the tuple's third item.
        /// </summary>
        public static System.Reflection.Assembly BuildAssemblyFromWSDL(string webServiceUrl, int webServiceTimeout, Action<HttpRequestMessage> authorizeHttpRequest, NavWebServiceAuthenticationType authenticationType, WindowsUserImpersonator impersonator)
		{
			// An empty URL is rejected the same way as null, also with ArgumentNullException.
			if (string.IsNullOrEmpty(webServiceUrl))
			{
				throw new ArgumentNullException("webServiceUrl");
			}

			if (authorizeHttpRequest == null)
			{
				throw new ArgumentNullException("authorizeHttpRequest");
			}

			using (var apiHelper = new ApiHelper(webServiceUrl, null, impersonator, authorizeHttpRequest, null, timeout: webServiceTimeout, authenticationType: authenticationType, acceptAnyServerCertificate: false))
			{
				// Set by ApiGetResponse; checked before the status, so a timed-out call never
				// reaches the status test.
				bool isTimeout;
				var responseByteString = apiHelper.ApiGetResponse("", out isTimeout, webServiceUrl);

                if (isTimeout)
                    throw new NavWebServiceUrlException(webServiceUrl, new TimeoutException("Request timed out while fetching WSDL"));

				if (responseByteString.Item2 == HttpStatusCode.OK)
				{
					// The response body arrives as a string, so it is wrapped in a StringReader
					// for XML parsing.
					using (var xmlreader = new XmlTextReader(new StringReader(responseByteString.Item1)))
					{
						ServiceDescriptionImporter descriptionImporter = BuildServiceDescriptionImporter(webServiceUrl, xmlreader);
						return CompileAssembly(webServiceUrl, descriptionImporter);
					}
				}
				else
				{
					throw new NavWebServiceUrlException(webServiceUrl, new HttpRequestException(string.Format("HTTP {0}: {1}", responseByteString.Item2, responseByteString.Item3)));
				}
			}
		}

		/// <summary>
		/// Parses WSDL that is already in a stream, with no network call. Here and in the helpers
		/// it calls, webServiceUrl only labels exceptions.
		/// </summary>
		public static System.Reflection.Assembly BuildAssemblyFromWSDL(string webServiceUrl, Stream responseStream)
		{
			if (string.IsNullOrEmpty(webServiceUrl))
			{
				throw new ArgumentNullException("webServiceUrl");
			}

			if (responseStream == null)
			{
				throw new ArgumentNullException("responseStream");
			}

			var xmlreader = new XmlTextReader(responseStream);
			var descriptionImporter = BuildServiceDescriptionImporter(webServiceUrl, xmlreader);
			return CompileAssembly(webServiceUrl, descriptionImporter);
		}

		/// <summary>
		/// CanRead is checked before Read, so a well-formed document that is not WSDL fails with a
		/// clear message. Malformed XML raises XmlException, which is rewrapped with the URL.
		/// </summary>
		private static ServiceDescriptionImporter BuildServiceDescriptionImporter(string webServiceUrl, XmlTextReader xmlreader)
		{
			try
			{
				if (!ServiceDescription.CanRead(xmlreader))
				{
					throw new NavWebServiceWSDLException(webServiceUrl, "The service description is not a valid WSDL file.");
				}

				var sd = ServiceDescription.Read(xmlreader);

				// "Soap" selects the SOAP bindings, and the Client style generates a proxy class.
				// GenerateProperties emits properties rather than public fields. GenerateNewAsync
				// adds event-based async methods.
				var descriptionImporter = new ServiceDescriptionImporter { ProtocolName = "Soap" };
				descriptionImporter.AddServiceDescription(sd, null, null);
				descriptionImporter.Style = ServiceDescriptionImportStyle.Client;
				descriptionImporter.CodeGenerationOptions = CodeGenerationOptions.GenerateProperties | CodeGenerationOptions.GenerateNewAsync;

				return descriptionImporter;
			}
			catch (XmlException e)
			{
				throw new NavWebServiceWSDLException(webServiceUrl, e);
			}
        }

		private static System.Reflection.Assembly CompileAssembly(string webServiceUrl, ServiceDescriptionImporter descriptionImporter)
		{
			CodeNamespace codeNamespace = new CodeNamespace();
			CodeCompileUnit codeUnit = new CodeCompileUnit();
			codeUnit.Namespaces.Add(codeNamespace);

			// Import returns a flags enum. Any nonzero flag aborts, and the flag names, such as
			// "NoCodeGenerated", become the exception text.
			var warnings = descriptionImporter.Import(codeNamespace, codeUnit);
			if (warnings == 0)
			{
				// The first generated type is treated as the service class that receives the extra
				// members. Helper types such as data classes follow it in the collection.
				var service = codeNamespace.Types[0];

				AddAuthorizationMembers(service);
				OverrideGetWriterForMessage(service);
				OverrideGetWebResponse(service);

				// The last reference is this assembly's own file. The injected snippets refer to
				// types declared there.
				CompilerParameters parameters = new CompilerParameters(new string[]
                {
			        "System.Web.Services.dll",
					"System.Xml.dll",
					"System.Net.dll",
					"System.Net.Http.dll",
					System.Reflection.Assembly.GetExecutingAssembly().Location
                });

				parameters.GenerateInMemory = true;

				var provider = CodeDomProvider.CreateProvider("CSharp");
				var compiled = provider.CompileAssemblyFromDom(parameters, new[] { codeUnit });

				// Warnings are ignored. The first real error throws with its text, so callers see
				// only one error even if several occurred.
				foreach (var error in compiled.Errors)
				{
					if (!((CompilerError)error).IsWarning) throw new NavWebServiceCompilationException(((CompilerError)error).ErrorText);
				}

				return compiled.CompiledAssembly;
			}
			else
			{
				throw new NavWebServiceWSDLException(webServiceUrl, warnings.ToString());
			}
		}

		/// <summary>
		/// Override GetWriterForMessage that the generated XML isn't formatted, because we need to process the XML and any New Line character will mess the XML format.
		/// </summary>
		private static void OverrideGetWriterForMessage(CodeTypeDeclaration service)
		{
			// A raw text snippet is inserted verbatim into the generated class. It enforces a
			// minimum buffer of 0x200 bytes and defaults to UTF-8 without a byte-order mark. It
			// returns SoapXmlTextWriter, which writes matching query strings as CDATA.
			var snippet = new CodeSnippetTypeMember();
			snippet.Text = @"
	protected override System.Xml.XmlWriter GetWriterForMessage(System.Web.Services.Protocols.SoapClientMessage message, int bufferSize) 
	{
		if (bufferSize < 0x200)
		{
			bufferSize = 0x200;
		}
		System.Text.Encoding encoding = (base.RequestEncoding != null) ? base.RequestEncoding : new System.Text.UTF8Encoding(false);
		System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(message.Stream, encoding, bufferSize);
		return new Telrirex.DynamicWebServices.SoapXmlTextWriter(streamWriter);
	}
";
			service.Members.Add(snippet);
		}

		/// <summary>
		/// Override GetWebResponse to fix CSP content type
		/// </summary>
		private static void OverrideGetWebResponse(CodeTypeDeclaration service)
		{
			var snippet = new CodeSnippetTypeMember();
			// Only an exact "text/xml" header gets "; charset=utf-8" appended. A header that
			// already names a charset is returned unchanged.
			snippet.Text = @"
	protected override System.Net.WebResponse GetWebResponse(System.Net.WebRequest request)
    {
        var response = base.GetWebResponse(request);
		if ( response.Headers[""Content-Type""] == ""text/xml"" )
	        response.Headers[""Content-Type""] = ""text/xml; charset=utf-8"";
		return response;
	}
";
			service.Members.Add(snippet);
		}

		/// <summary>
		/// Add methods and members to the generated web service class for authorization of web requests.
		/// </summary>
		private static void AddAuthorizationMembers(CodeTypeDeclaration service)
		{
			// Implement IOffice365Authorization
			service.BaseTypes.Add(new CodeTypeReference("Telrirex.DynamicWebServices.IOffice365Authorization"));

			// A new GUID per generated class becomes its ConnectionGroupName, so its pooled
			// connections stay apart from other groups. UnsafeAuthenticatedConnectionSharing lets
			// one authenticated connection be reused. Replace is used instead of string.Format
			// because the snippet contains literal braces.
			var groupName = Guid.NewGuid().ToString();

			// Override GetWebRequest
			service.Members.AddRange(new CodeTypeMember[]
			{
				new CodeSnippetTypeMember
				{
					// These properties satisfy the added interface. The injected GetWebRequest
					// first adds a Bearer header from GetAccessToken. It then runs
					// AuthorizeHttpRequest on a temporary HttpRequestMessage, whose Authorization
					// header replaces the Bearer one. Its other headers are copied with multiple
					// values joined by commas.
					Text = @"
    public Func<string> GetAccessToken { get; set; }
    public Action<System.Net.Http.HttpRequestMessage> AuthorizeHttpRequest { get; set; }
"
				},

				new CodeSnippetTypeMember
				{
					Text = @"
    protected override System.Net.WebRequest GetWebRequest(System.Uri uri) 
    { 
        var baseRequest = (System.Net.HttpWebRequest)base.GetWebRequest(uri);
        baseRequest.UnsafeAuthenticatedConnectionSharing = true;
        baseRequest.ConnectionGroupName = ""{0}"";

        if (this.GetAccessToken != null)
            baseRequest.Headers.Add(""Authorization"", ""Bearer "" + this.GetAccessToken());

        // Apply HttpClient-style authorization if available
        if (this.AuthorizeHttpRequest != null)
        {
            var httpRequestMessage = new System.Net.Http.HttpRequestMessage();
            httpRequestMessage.RequestUri = uri;
            this.AuthorizeHttpRequest(httpRequestMessage);

            // Copy authorization headers from HttpRequestMessage to WebRequest
            if (httpRequestMessage.Headers.Authorization != null)
            {
                baseRequest.Headers[""Authorization""] = httpRequestMessage.Headers.Authorization.ToString();
            }

            // Copy other headers as needed
            foreach (var header in httpRequestMessage.Headers)
            {
                if (header.Key != ""Authorization"") // Already handled above
                {
                    baseRequest.Headers[header.Key] = string.Join("","", header.Value);
                }
            }
        }
        return baseRequest;
    }
".Replace("{0}", groupName)
				}
			});
		}
	}
}
