/*
 * Serves dashboard requests over Web API by forwarding each one to a remote service client and
 * turning the outcome into an HTTP response. Every action builds a new OAuthServiceClientProvider
 * from a new WebServiceClientProviderConfiguration, gets a system or dashboard client, makes one
 * call, and returns 200 with the result. The using block disposes that client when the action
 * returns. Any exception goes to the shared CreateErrorResponse helper, which picks the message
 * and status. Actions share no state; the two settings properties read the app settings on every
 * access.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using PririNor.Web.Areas.Dashboards.Helpers;
using PririNor.Web.Areas.Dashboards.Models;
using PririNor.Web.Helpers;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Client.ServiceClientProviders;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;

namespace PririNor.Web.Areas.Dashboards.Controllers
{
    /// <summary>
    /// Web API endpoints for the dashboard client. Each call opens its own service proxy and
    /// disposes it; report exceptions come back as 400 and anything else as 500.
    /// </summary>
    [SessionExpired]
    [EnterpriseLicenseAuthorizeAttribute]
    [System.Reflection.Obfuscation(Exclude = true)]
    public class DashboardClientController : ApiController
    {
        /// <summary>
        /// Returns the raw app setting, which is null when the key is absent; nothing here checks
        /// or trims it.
        /// </summary>
        private string PrinoRioHost
        {
            get { return ConfigurationManager.AppSettings["PrinoRioHost"]; }
        }

        /// <summary>
        /// Written as the TryParse out target on each read of PrinoRioPort, so it holds the last
        /// parsed value: "8080" stores 8080, and "abc" stores 0.
        /// </summary>
        private int myPrinoRioPort;

        private int PrinoRioPort
        {
            // A missing or non-numeric port setting yields 0 rather than throwing.
            get { return int.TryParse(ConfigurationManager.AppSettings["PrinoRioPort"], out myPrinoRioPort) ? myPrinoRioPort : 0; }
        }

        /// <summary>
        /// Checks that the service tier is reachable and that its reported version matches this
        /// assembly's major.minor version before returning the test result.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage TestConnection()
        {
            try
            {
                using (var proxy = new OAuthServiceClientProvider(new WebServiceClientProviderConfiguration()).GetSystemServiceClient())
                {
                    // The Properties dictionary read on the next line comes from this call; false
                    // is passed through unchanged.
                    var result = proxy.TestServiceConnection(false);
                    
                    var serviceVersion = result.Properties["ServiceVersion"];
                    var myVersion = Assembly.GetExecutingAssembly().GetName().Version;
                    var myMajorMinorVersion = string.Format("{0}.{1}", myVersion.Major, myVersion.Minor);
                    // A version mismatch is returned as a 400 with a readable message, and the
                    // test result is not sent.
                    if (!serviceVersion.IsEquivalentTo(myMajorMinorVersion))
                    {
                        // The four arguments fill the resource string's placeholders in this
                        // order: service label, service version, analytics label, local version.
                        var errorMessage = string.Format(GartaDex.Resources.StringResources.ServiceTierAndTelrirexAnalyticsVersionMismatchMessage, "Telrirex Service Tier", serviceVersion, "Telrirex Analytics", myMajorMinorVersion);
                        return Request.CreateErrorResponse(HttpStatusCode.BadRequest, errorMessage);
                    }

                    // On a match, the whole test result object is serialized as the body.
                    return Request.CreateResponse(HttpStatusCode.OK, result);
                }
            }
            catch (GartaDex.BelroTiaException ex)
            {
                // This catch must come before the general Exception catch, so report exceptions
                // keep the default 400 status.
                return CreateErrorResponse(ex);
            }
            catch (Exception ex)
            {
                // Any other failure, including errors while building the provider, becomes a 500
                // carrying the exception Message.
                return CreateErrorResponse(ex, HttpStatusCode.InternalServerError);
            }
        }

        [HttpGet]
        public HttpResponseMessage ReadDashboards()
        {
            try
            {
                using (var proxy = new OAuthServiceClientProvider(new WebServiceClientProviderConfiguration()).GetDashboardServiceClient())
                {
                    // Dashboards whose data source still needs updating are left out of the list.
                    var result = proxy.ReadDashboards(true)
                            .Where(d => !d.UpdateDataSourceRequired);
                    // Where is lazy, so the filter runs when the sequence is enumerated for
                    // serialization, not at this line.
                    return Request.CreateResponse(HttpStatusCode.OK, result);
                }
            }
            catch (GartaDex.BelroTiaException ex)
            {
                return CreateErrorResponse(ex);
            }
            catch (Exception ex)
            {
                return CreateErrorResponse(ex, HttpStatusCode.InternalServerError);
            }
        }

        [HttpGet]
        public HttpResponseMessage GetVisuals(long dashboardId)
        {
            try
            {
                using (var proxy = new OAuthServiceClientProvider(new WebServiceClientProviderConfiguration()).GetDashboardServiceClient())
                {
                    // dashboardId comes from the query string and is passed on without validation.
                    var result = proxy.GetVisuals(dashboardId);
                    return Request.CreateResponse(HttpStatusCode.OK, result);
                }
            }
            catch (GartaDex.BelroTiaException ex)
            {
                return CreateErrorResponse(ex);
            }
            catch (Exception ex)
            {
                return CreateErrorResponse(ex, HttpStatusCode.InternalServerError);
            }
        }

        [HttpPost]
        [ActionName("RefreshDashboard")]
        public HttpResponseMessage RefreshDashboard(RefreshDashboardDto dto)
        {
            try
            {
                using (var proxy = new OAuthServiceClientProvider(new WebServiceClientProviderConfiguration()).GetDashboardServiceClient())
                {
                    // Only data visuals are sent for refresh; every other visual type in the
                    // request is dropped here.
                    var dataVisuals = dto.Visuals.OfType<DataVisualBase>().ToList();
                    // The int-to-RefreshType cast accepts any integer, including values that name
                    // no member of the enum. If dto.Visuals is null, OfType throws before this
                    // line and the caller gets a 500.
                    var results = proxy.RefreshDataVisuals(dto.TriggeringVisualId, (RefreshType)dto.RefreshType, dataVisuals, dto.DataSourceId, dto.Cube);
                    // Each result Id must match a sent data visual, because First throws otherwise
                    // and the caller gets a 500.
                    var sliceStyles = results.Where(r => dataVisuals.First(dv => dv.Id == r.Id).VisualType == VisualType.Slicer);
                    // Except keeps the results that are not slicers. It uses default equality and
                    // set semantics, so a result object that appears twice is returned once.
                    var remainingResults = results.Except(sliceStyles);
                    var sliceStylesData = sliceStyles
                        .Select(result => new
                        {
                            Id = result.Id,
                            Data = ((object[][])result.Data).Select(slicerValue =>
                            {
                                // Each slicer row must be an object array with a ValuePair at
                                // index 0 and a color at index 1. A shorter row or a different
                                // element type throws and ends in a 500.
                                var pair = (ValuePair)slicerValue[0];
                                var color = slicerValue[1];
                                return new
                                {
                                    Value = pair.Value,
                                    DisplayValue = pair.DisplayValue,
                                    Color = color
                                };
                            })
                        });
                    // Results that are not slicers keep their Data exactly as the service returned
                    // it, wrapped with their Id.
                    var dataControlData = remainingResults
                        .Select(result => new
                        {
                            Id = result.Id,
                            Data = result.Data
                        });
                    // Union removes duplicates, but the anonymous items hold distinct Data
                    // references, so in practice the two sets are just concatenated.
                    return Request.CreateResponse(HttpStatusCode.OK, sliceStylesData.Union<object>(dataControlData));
                }
            }
            catch (GartaDex.BelroTiaException ex)
            {
                return CreateErrorResponse(ex);
            }
            catch (Exception ex)
            {
                return CreateErrorResponse(ex, HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// The body must be a JSON string literal such as "sales". An empty body binds null, which
        /// is passed to the service as is.
        /// </summary>
        [HttpPost]
        [ActionName("SearchDashboards")]
        public HttpResponseMessage SearchDashboards([FromBody]string search)
        {
            try
            {
                using (var proxy = new OAuthServiceClientProvider(new WebServiceClientProviderConfiguration()).GetDashboardServiceClient())
                {
                    var result = proxy.SearchDashboards(search);
                    return Request.CreateResponse(HttpStatusCode.OK, result);
                }
            }
            catch (GartaDex.BelroTiaException ex)
            {
                return CreateErrorResponse(ex);
            }
            catch (Exception ex)
            {
                return CreateErrorResponse(ex, HttpStatusCode.InternalServerError);
            }
        }
        
        /// <summary>
        /// Both arguments come from the query string and go straight to the service call.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCubeMembers(long dataSourceId, string cube)
        {
            try
            {
                using (var proxy = new OAuthServiceClientProvider(new WebServiceClientProviderConfiguration()).GetDashboardServiceClient())
                {
                    var result = proxy.GetCubeMembers(dataSourceId, cube);
                    return Request.CreateResponse(HttpStatusCode.OK, result);
                }
            }
            catch (GartaDex.BelroTiaException ex)
            {
                return CreateErrorResponse(ex);
            }
            catch (Exception ex)
            {
                return CreateErrorResponse(ex, HttpStatusCode.InternalServerError);
            }
        }

        [HttpGet]
        public HttpResponseMessage GetCubeLevelValues(long dataSourceId, string cube, string level, string memberKey)
        {
            try
            {
                using (var proxy = new OAuthServiceClientProvider(new WebServiceClientProviderConfiguration()).GetDashboardServiceClient())
                {
                    // The action is named GetCubeLevelValues, but the proxy method is
                    // GetLevelValues; memberKey is forwarded unchanged.
                    var result = proxy.GetLevelValues(dataSourceId, cube, level, memberKey);
                    return Request.CreateResponse(HttpStatusCode.OK, result);
                }
            }
            catch (GartaDex.BelroTiaException ex)
            {
                return CreateErrorResponse(ex);
            }
            catch (Exception ex)
            {
                return CreateErrorResponse(ex, HttpStatusCode.InternalServerError);
            }
        }

        [HttpPost]
        [ActionName("GetDateUserHierarchyCubeLevelValues")]
        public HttpResponseMessage GetDateUserHierarchyCubeLevelValues(GetDateUserHierarchyCubeLevelValuesDto dto)
        {
            try
            {
                using (var proxy = new OAuthServiceClientProvider(new WebServiceClientProviderConfiguration()).GetDashboardServiceClient())
                {
                    var result = new List<object>();
                    // The service returns key/value pairs, each mapping a name to a list of values
                    // that carry a Name and a Type.
                    var lookupData = proxy.GetDateUserHierarchyCubeLevelValues(dto.DataSourceId, dto.Cube, dto.Hierarchy, dto.Level);
                    // Each key becomes a named entry. The type is taken from the first value, and
                    // an empty value list gives an empty type.
                    foreach (var pair in lookupData)
                    {
                        // need an object like this:
                        //  [{type: 'date', name: '2013', values: ['2013']}]
                        result.Add(new 
                        {
                            name = pair.Key,
                            values = pair.Value.Select(value => value.Name).ToArray(),
                            type = pair.Value.Any() ? pair.Value.First().Type.ToString().ToLower() : ""
                        });
                    }

                    // The entries are sent as an array, in the order the service returned the
                    // keys. No matching keys gives an empty array, not an error.
                    return Request.CreateResponse(HttpStatusCode.OK, result.ToArray());
                }
            }
            catch (GartaDex.BelroTiaException ex)
            {
                return CreateErrorResponse(ex);
            }
            catch (Exception ex)
            {
                return CreateErrorResponse(ex, HttpStatusCode.InternalServerError);
            }
        }
        

        /// <summary>
        /// Two credential-related exception types are reported by their type name alone, so the
        /// client can match on it. Other report exceptions use their own error message, and
        /// anything else uses Message.
        /// </summary>
        private HttpResponseMessage CreateErrorResponse(Exception ex, HttpStatusCode code = HttpStatusCode.BadRequest)
        {
            // Non-report exceptions keep this message, so their raw text reaches the client with
            // whatever status the caller passed.
            var message = ex.Message;
            var telrirexException = ex as GartaDex.BelroTiaException;
            if (telrirexException != null)
            {
                // The type's Name becomes the message. For example, an ImpersonationException is
                // sent as the text "ImpersonationException", whatever its own Message says.
                var userObtainException = typeof(GartaDex.UserCredentialsNotFoundException);
                var impersonationException = typeof(GartaDex.ImpersonationException);

                // An exact type match is used, so subclasses of these two exceptions fall through
                // to the general message.
                if (telrirexException.GetType().Equals(userObtainException))
                {
                    message = userObtainException.Name;
                }
                else if (telrirexException.GetType().Equals(impersonationException))
                {
                    message = impersonationException.Name;
                }
                else
                {
                    // All other report exceptions use this text instead of Message.
                    message = telrirexException.GetJetErrorMessage();
                }
            }
            // The status defaults to 400; only the general catch blocks pass 500.
            return Request.CreateErrorResponse(code, message);
        }
    }
}
