using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel.Channels;
using System.ServiceModel;
using Telrirex.Services.Client.MessageHeaderProviders;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models.Activation;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Services.Client.Clients
{
	/// <summary>
	/// Client for the <see cref="IActivationServiceProxy"/>
	/// </summary>
	internal class ActivationServiceProxyClient : ServiceClientBase<IActivationServiceProxy>, IActivationServiceProxy
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ActivationServiceProxyClient"/> class.
		/// </summary>
		/// <param name="headerProviders">The header providers.</param>
		/// <param name="binding">The WCF binding</param>
		/// <param name="remoteAddress">The remote address</param>
		public ActivationServiceProxyClient(IMessageHeaderProvider[] headerProviders, Binding binding, EndpointAddress remoteAddress)
			: base(headerProviders, binding, remoteAddress)
		{
		}

		/// <summary>
		/// Sends the activation request
		/// </summary>
		/// <param name="activationData">The Activation Data</param>
		/// <returns>An <see cref="ActivateResponse"/>; otherwise <c>null</c></returns>
		public ActivateResponse Activate(Activate activationData)
		{
			// Empty payload data is rejected as well as a null request, so the service never
			// receives an activation without data.
			if (activationData == null || string.IsNullOrEmpty(activationData.Data))
			{
				throw new ArgumentNullException(nameof(activationData));
			}

			return this.InvokeActivationProxyMethod(() => this.Channel.Activate(activationData));
		}

		/// <summary>
		/// Gets the Activation Info
		/// </summary>
		/// <param name="licenseInfo">The Save information to send to retrieve the Activation Info</param>
		/// <returns><see cref="Jet.Services.Shared.Models.Activation.LicenseInfoResponse"/></returns>
		public LicenseInfoResponse GetLicenseInfo(LicenseInfo licenseInfo)
		{
			if (licenseInfo == null || string.IsNullOrEmpty(licenseInfo.Data))
			{
				throw new ArgumentNullException(nameof(licenseInfo));
			}

			return this.InvokeActivationProxyMethod(() => this.Channel.GetLicenseInfo(licenseInfo));
		}

		/// <summary>
		/// Gets a request token to be used to request an activation token or activation code from the portal
		/// </summary>
		/// <returns>A <see cref="ActivationToken"/> object containing the required data</returns>
		public ActivationToken GetActivationToken()
		{
			return this.InvokeActivationProxyMethod(() => this.Channel.GetActivationToken());
		}

		/// <summary>
		/// Gets the activation code.
		/// </summary>
		/// <returns>The activation code</returns>
		public Guid GetActivationCode()
		{
			// With a method group, Channel is read when the delegate is created, before Invoke
			// runs, unlike the lambdas in the other methods.
			return this.InvokeActivationProxyMethod(this.Channel.GetActivationCode);
		}

		/// <summary>
		/// Sets the activation code.
		/// </summary>
		/// <param name="activationCode">The activation code.</param>
		public void SetActivationCode(Guid activationCode)
		{
			this.InvokeActivationProxyMethod(() => this.Channel.SetActivationCode(activationCode));
		}

		/// <summary>
		/// Invokes the specified method.
		/// </summary>
		/// <param name="method">The method.</param>
		private void InvokeActivationProxyMethod(Action method)
		{
			// Wraps the void call in a Func so it passes through the same exception mapping as
			// calls that return a value.
			this.Invoke(() =>
			{
				method();
				return 0;
			});
		}

		/// <summary>
		/// Invokes the specified method.
		/// </summary>
		/// <typeparam name="T">The return type of the method</typeparam>
		/// <param name="method">The method.</param>
		/// <returns>Method return type</returns>
		/// <exception cref="GartaDex.BelroTiaException">
		/// Cannot perform the requested function for this application.  Check if the configuration service is running
		/// or
		/// Cannot perform the requested function for this application.  Please check the Configuration Service URL and try again.
		/// or
		/// Cannot perform the requested function for this application.  Your Configuration Client version is: {0}; This may require a valid access token, you can try re-authenticating
		/// or
		/// Cannot perform the requested function for this application.  Communication issue. Please check to make sure the application
		/// </exception>
		private T InvokeActivationProxyMethod<T>(Func<T> method)
		{
			// Catch order matters. The typed FaultExceptions, EndpointNotFoundException and
			// ActionNotSupportedException all derive from CommunicationException, so they must
			// come before the final catch or they would be reported as generic communication
			// errors.
			try
			{
				return this.Invoke(method);
			}
			catch (FaultException<NoActivationCodeFault> nacfe)
			{
				// Service faults arrive on a channel that still works, so these branches do not
				// abort it.
				throw new BelroTiaException(StringResources.NoActivationCodeExistsMessage, nacfe);
			}
			catch (FaultException<UnauthorizedUserFault> uuf)
			{
				throw new BelroTiaException(StringResources.UnauthorizedUserFaultMessage, uuf);
			}
			catch (FaultException<IncompatibleClientForServiceFault> icfsf)
			{
				throw new BelroTiaException(
					string.Format(StringResources.IncompatibleClientForServiceMessage, icfsf.Detail.ClientVersion, icfsf.Detail.ServiceVersion),
					icfsf);
			}
			catch (FaultException<JetUnexpectedFault> jufe)
			{
				// The service packs an exception into the fault detail, and it is rebuilt and
				// rethrown here instead of being wrapped.
				throw jufe.Detail.Info.Deserialize();
			}
			catch (TimeoutException te)
			{
				// After a timeout or a transport failure the channel cannot be reused, so it is
				// aborted before the error is reported.
				this.Abort();
				throw new BelroTiaException(StringResources.TimeoutExceptionMessage, te);
			}
			catch (EndpointNotFoundException enfe)
			{
				this.Abort();
				// For network-level causes the original message is kept; any other cause is
				// reported as a likely wrong service address.
				throw new BelroTiaException(
					enfe.InnerException is WebException || enfe.InnerException is SocketException
						? enfe.Message
						: string.Format(StringResources.InvalidConfigurationServiceUriMessage, this.Endpoint.Address),
					enfe);
			}
			catch (ActionNotSupportedException anse)
			{
				this.Abort();
				// The client assembly version goes into the message, because an unsupported action
				// points to a client and service mismatch.
				var clientVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
				throw new BelroTiaException(string.Format(StringResources.ActionNotSupportedExceptionMessage, clientVersion), anse);
			}
			catch (CommunicationException ce)
			{
				this.Abort();
				throw new BelroTiaException(StringResources.CommunicationExceptionMessage, ce);
			}
		}
	}
}
