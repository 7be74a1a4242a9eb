using System;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using Telrirex.Services.Client.MessageHeaderProviders;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Services.Shared;

namespace Telrirex.Services.Client.Clients
{
    internal partial class ServiceClientBase<T>
    {
        /// <summary>
        /// Calls the service with the providers' headers on the message, and turns faults and
        /// communication errors into a <see cref="BelroTiaException"/> that holds the original one.
        /// </summary>
        protected TResult Invoke<TResult>(Func<TResult> method)
        {
            // The service may run on a certificate it generated itself; the validator accepts that one too.
            ServicePointManager.ServerCertificateValidationCallback += JstCertValidator.ValidateJetGeneratedSslCertHandler;
            try
            {
                using (new OperationContextScope(InnerChannel))
                {
                    foreach (var headerProvider in HeaderProviders ?? Array.Empty<IMessageHeaderProvider>())
                    {
                        OperationContext.Current.OutgoingMessageHeaders.Add(headerProvider.GetMessageHeader());
                    }

                    return method();
                }
            }
            catch (FaultException<JetUnexpectedFault> jufe)
            {
                // The service packs its exception into the fault; it is rebuilt and rethrown.
                throw jufe.Detail?.Info?.Deserialize() ?? GetErrorBelroTiaException(jufe.Message, jufe);
            }
            catch (FaultException fe)
            {
                // Callers read the typed fault from InnerException.
                throw GetErrorBelroTiaException(fe.Message, fe);
            }
            catch (TimeoutException te)
            {
                Abort();
                throw GetErrorBelroTiaException(StringResources.TimeoutExceptionMessage, te);
            }
            catch (EndpointNotFoundException enfe)
            {
                Abort();
                throw GetErrorBelroTiaException(string.Format(StringResources.InvalidConfigurationServiceUriMessage, Endpoint.Address), enfe);
            }
            catch (ActionNotSupportedException anse)
            {
                Abort();
                var clientVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                throw GetErrorBelroTiaException(string.Format(StringResources.ActionNotSupportedExceptionMessage, clientVersion), anse);
            }
            catch (CommunicationException ce)
            {
                Abort();
                throw GetErrorBelroTiaException(StringResources.CommunicationExceptionMessage, ce);
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback -= JstCertValidator.ValidateJetGeneratedSslCertHandler;
            }
        }

        protected void Invoke(Action method)
        {
            Invoke(() =>
            {
                method();
                return 0;
            });
        }
    }
}
