/*
 * Gives MVC controllers that require an authenticated user a shared base. Before each action it
 * picks a help link for the view, applies the session culture and, when model state is invalid,
 * answers with a JSON 400 instead of running the action. When an action fails it maps the
 * exception to a JSON error, a bare status code or a redirect to the error page. Service clients
 * come from Try methods that first pass through TryConnectToSystemService, which records the
 * connection test in the shared ServiceTierInfo instance. Helpers cover editor partials, JSON
 * errors, xlsx downloads, identity lookup and Kendo grid requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Net;
using System.Net.Mime;
using System.ServiceModel;
using System.Text;
using PririNor.Web.Areas.Accounts.Helpers;
using PririNor.Web.Areas.Accounts.Models;
using PririNor.Web.Helpers;
using Telrirex.Services.Shared.Models;
using BelviDor.Accounts.Client;
using Telrirex.Services.Shared;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Services.Client;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Client.ServiceClientProviders;
using Kendo.Mvc;
using Kendo.Mvc.UI;
using Newtonsoft.Json;

namespace PririNor.Web.Controllers
{
	[Authorize]
	public abstract class NimbusControllerBase : Controller
	{
		#region Constants

		private const string ReportsHelpLink = "http://help.example/reports";
		private const string SchedulerHelpLink = "http://help.example/scheduler";
		private const string DashboardsHelpLink = "http://help.example/dashboards";
		private const string BudgetsHelpLink = "http://help.example/budgets";
		private const string AdminHelpLink = "http://help.example/admin";
		private const string DataSourcesHelpLink = "http://help.example/datasources";

		#endregion

		#region Methods

		protected override void OnActionExecuting(ActionExecutingContext filterContext)
		{
			base.OnActionExecuting(filterContext);
			// The help link is chosen by the concrete controller type, and both report controllers
			// share one link. Any controller not listed gets the landing link.
			if (filterContext.Controller is Areas.ReportsApp.Controllers.ReportController
			|| filterContext.Controller is Areas.Reports.Controllers.ReportController)
			{
				ViewBag.HelpUrl = ReportsHelpLink;
			}
			else if (filterContext.Controller is Areas.Reports.Controllers.ScheduledTaskController)
			{
				ViewBag.HelpUrl = SchedulerHelpLink;
			}
			else if (filterContext.Controller is Areas.Dashboards.Controllers.DashboardController)
			{
				ViewBag.HelpUrl = DashboardsHelpLink;
			}
			else if (filterContext.Controller is Areas.Budgets.Controllers.BudgetController)
			{
				ViewBag.HelpUrl = BudgetsHelpLink;
			}
			else if (filterContext.Controller is Areas.DataSources.Controllers.DataSourceController)
			{
				ViewBag.HelpUrl = DataSourcesHelpLink;
			}
			else
			{
				ViewBag.HelpUrl = "http://help.example/landing";
			}
			// Culture is applied only when a session exists, because the value is read through
			// SessionWrapper.
			if (Session != null)
			{
				LoginManager.SetCurrentCulture(SessionWrapper.LocalizationCulture);
			}
			// Setting Result here stops the action from running. The account controller is exempt,
			// so its actions still run when model state is invalid.
			if (!ModelState.IsValid
				&& !(this is Areas.Accounts.Controllers.AccountController))
			{
				filterContext.Result = FormError(filterContext);
			}
		}

		protected override void OnException(ExceptionContext filterContext)
		{
			// Only an unauthorized fault held as the inner exception counts, and one thrown
			// directly is not detected.
			var unauthorizedException = filterContext.Exception.InnerException is FaultException<UnauthorizedUserFault>;
			// Ajax callers get a JSON body with 401 for unauthorized faults and 400 for anything
			// else. Other requests get a bare 401 or a redirect to the error page.
			if (filterContext.HttpContext.Request.IsAjaxRequest())
			{
				var statusCode = unauthorizedException
					? HttpStatusCode.Unauthorized
					: HttpStatusCode.BadRequest;
				filterContext.Result = AjaxError(filterContext, statusCode);
			}
			else if (unauthorizedException)
			{
				filterContext.Result = new HttpStatusCodeResult(HttpStatusCode.Unauthorized, filterContext.Exception.Message);
			}
			else
			{
				// The exception message reaches the error page only when the service endpoint
				// could not be found. Otherwise an empty string is sent.
				var innerMessage = filterContext.Exception.InnerException is EndpointNotFoundException
					? filterContext.Exception.Message
					: string.Empty;
				filterContext.Result = RedirectToAction("Index", "Error", new { jetErrorMessage = string.Empty, innerExceptionMessage = innerMessage });
			}
			// Marking the exception handled keeps the framework from replacing the result chosen
			// above with its default error handling.
			filterContext.ExceptionHandled = true;
		}

		/// <summary>
		/// Each TryGet method below follows the same pattern: it runs the connection check, then
		/// builds a new client through a new OAuth provider. The caller owns the returned client
		/// and disposes it, as ReadIdentity does.
		/// </summary>
		internal bool TryGetReportServiceClient(out ReportServiceClient client)
		{
			client = null;
			if (TryConnectToSystemService())
			{
				client = new OAuthServiceClientProvider(new WebServiceClientProviderConfiguration())
					.GetReportServiceClient();
				return true;
			}
			return false;
		}

		internal bool TryGetSystemServiceClient(out SystemServiceClient client)
		{
			client = null;
			if (TryConnectToSystemService())
			{
				client = new OAuthServiceClientProvider(new WebServiceClientProviderConfiguration())
					.GetSystemServiceClient();
				return true;
			}
			return false;
		}

		internal bool TryGetFileStreamServiceClient(out FileStreamServiceClient client)
		{
			client = null;
			if (TryConnectToSystemService())
			{
				client = new OAuthServiceClientProvider(new WebServiceClientProviderConfiguration())
					.GetFileStreamServiceClient();
				return true;
			}
			return false;
		}

		internal bool TryGetBudgetServiceClient(out BudgetServiceClient client)
		{
			client = null;
			if (TryConnectToSystemService())
			{
				client = new OAuthServiceClientProvider(new WebServiceClientProviderConfiguration())
				.GetBudgetServiceClient();
				return true;
			}
			return false;
		}

		internal bool TryGetDataSourceServiceClient(out DataSourceServiceClient client)
		{
			client = null;
			if (TryConnectToSystemService())
			{
				client = new OAuthServiceClientProvider(new WebServiceClientProviderConfiguration())
					.GetDataSourceServiceClient();
				return true;
			}
			return false;
		}

		internal bool TryGetAccountServiceClient(out AccountServiceClient client)
		{
			client = null;
			if (TryConnectToSystemService())
			{
				client = new OAuthServiceClientProvider(new WebServiceClientProviderConfiguration())
					.GetAccountServiceClient();
				return true;
			}
			return false;
		}

		/// <summary>
		/// When the shared ServiceTierInfo already reports that it can connect, no service call is
		/// made. Otherwise a temporary system client runs the connection test, and its result is
		/// stored for later calls.
		/// </summary>
		protected bool TryConnectToSystemService()
		{
			if (ServiceTierInfo.Instance.CanConnect)
			{
				return true;
			}
			using (var client = new OAuthServiceClientProvider(new WebServiceClientProviderConfiguration())
				.GetSystemServiceClient())
			{
				ServiceTierInfo.Instance.SetResult(client.TestServiceConnection(false));
				return true;
			}
		}

		protected PartialViewResult EditorFor<TModel>(TModel model)
		{
			// The template name comes from the runtime type with every "ViewModel" removed, so a
			// UserViewModel renders EditorTemplates/User. A null model throws on GetType.
			return PartialView($"EditorTemplates/{model.GetType().Name.Replace("ViewModel", "")}", model);
		}

		protected JsonResult ActionError(string message)
		{
			// Writes straight to the current response: status 500, with IIS custom error pages
			// skipped so the JSON message reaches the client.
			System.Web.HttpContext.Current.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
			System.Web.HttpContext.Current.Response.TrySkipIisCustomErrors = true;
			return new JsonResult
			{
				Data = new { message },
				ContentEncoding = Encoding.UTF8
			};
		}

		protected FileContentResult GetWorkbookContentResult(string fileName, byte[] workbookBytes)
		{
			// Trident and Edge user agents get the name percent-escaped, so "Q1 sales" becomes
			// "Q1%20sales".
			var userAgent = Request.UserAgent.ToLower();
			if (userAgent.Contains("trident") || userAgent.Contains("edge"))
			{
				fileName = Uri.EscapeDataString(fileName);
			}
			// The extension check is case-sensitive, so "Report" becomes "Report.xlsx" but
			// "Report.XLSX" becomes "Report.XLSX.xlsx".
			fileName = fileName.EndsWith(".xlsx", StringComparison.Ordinal) ? fileName : $"{fileName}{".xlsx"}";
			var disposition = new ContentDisposition
			{
				FileName = fileName,
				Inline = false
			};
			Response.AppendHeader("Content-Disposition", disposition.ToString());
			Response.AppendHeader("Content-Length", workbookBytes.Length.ToString());
			return File(workbookBytes, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
		}

		protected IdentityViewModel ReadIdentity(long id)
		{
			IdentityViewModel identityModel = null;
			// The signed-in user's id is answered from the session without a service call. Other
			// ids are searched among all identities, and null is returned when no client is
			// obtained or nothing matches.
			if (id == SessionWrapper.CurrentUser.Id)
			{
				identityModel = SessionWrapper.CurrentUser;
			}
			else
			{
				DataSourceServiceClient client;
				if (TryGetDataSourceServiceClient(out client))
				{
					using (client)
					{
						var identity = client.ReadIdentities()
							.Where(i => i.Id == id)
							.FirstOrDefault();
						if (identity != null)
						{
							identityModel = new IdentityViewModel(identity);
						}
					}
				}
			}
			return identityModel;
		}

		protected DataSourceRequest CreateMockRequest(DataSourceRequest request, bool preserveSort = false)
		{
			// Page and page size carry over while filters and aggregates are cleared, so the
			// service returns a plain page. Sorts are kept only when preserveSort is true.
			return new DataSourceRequest
			{
				Page = request.Page,
				PageSize = request.PageSize,
				Aggregates = new List<AggregateDescriptor>(),
				Filters = new List<IFilterDescriptor>(),
				Sorts = preserveSort
					? request.Sorts
					: new List<SortDescriptor>()
			};
		}

		protected string GetSearchTerm(DataSourceRequest request)
		{
			var searchTerm = string.Empty;
			// Only the first filter is read: for a composite filter, the value of its first inner
			// descriptor; for a simple filter, its own value. An empty string is returned when
			// there are no filters or the first one is of another kind.
			if (request.Filters?.Any() == true)
			{
				var filterDescriptor = request.Filters.First() as CompositeFilterDescriptor;
				if (filterDescriptor != null)
				{
					var descriptor = filterDescriptor.FilterDescriptors.First() as FilterDescriptor;
					if (descriptor != null)
					{
						searchTerm = descriptor.Value.ToString();
					}
				}
				else
				{
					var descriptor = request.Filters.First() as FilterDescriptor;
					if (descriptor != null)
					{
						searchTerm = descriptor.Value.ToString();
					}
				}
			}
			return searchTerm;
		}

		private IEnumerable<string> GetModelStateErrorKeys()
		{
			// ToArray builds the list of keys for model-state entries that hold at least one error
			// before it is serialized.
			return ModelState
				.Where(kvp => kvp.Value.Errors.Count > 0)
				.Select(key => key.Key)
				.ToArray();
		}

		private JsonResult FormError(ActionExecutingContext filterContext)
		{
			// The errors field is a JSON string nested inside the JSON body, for example errors:
			// "[\"Name\"]" when only Name failed.
			filterContext.HttpContext.Response.StatusCode = (int)HttpStatusCode.BadRequest;
			filterContext.HttpContext.Response.TrySkipIisCustomErrors = true;
			return new JsonResult
			{
				Data = new
				{
					appError = true,
					errors = (JsonConvert.SerializeObject(((NimbusControllerBase)filterContext.Controller)
						.GetModelStateErrorKeys()))
				},
				ContentEncoding = Encoding.UTF8
			};
		}

		private JsonResult AjaxError(ExceptionContext filterContext, HttpStatusCode httpStatusCode)
		{
			// Message priority: the exception's own message is used first, then replaced by a
			// resource text for request-validation failures, and by the BelroTia error message
			// when the exception is of that type.
			filterContext.ExceptionHandled = true;
			filterContext.HttpContext.Response.StatusCode = (int)httpStatusCode;
			filterContext.HttpContext.Response.TrySkipIisCustomErrors = true;
			var message = filterContext.Exception.Message;
			var exceptionType = filterContext.Exception.GetType();
			if (exceptionType == typeof(HttpRequestValidationException))
			{
				message = StringResources.HttpRequestValidationExceptionMessage;
			}
			var jetException = filterContext.Exception as BelroTiaException;
			var typeName = exceptionType.Name;
			if (jetException != null)
			{
				message = jetException.GetJetErrorMessage();
				// The reported type name comes from the deserialized fault detail when it is
				// present, so the client sees the service-side exception type. A null anywhere
				// along the chain keeps the local type name.
				var typeStr = ((jetException.InnerException as FaultException<BelroTiaExceptionFault>)
					?.Detail?.ExceptionInfo?.Deserialize())?
					.GetType()
					.Name;
				if (!string.IsNullOrWhiteSpace(typeStr))
				{
					typeName = typeStr;
				}
			}
			return new JsonResult
			{
				Data = new
				{
					message,
					exceptionType = typeName
				},
				ContentEncoding = Encoding.UTF8
			};
		}

		#endregion
	}
}
