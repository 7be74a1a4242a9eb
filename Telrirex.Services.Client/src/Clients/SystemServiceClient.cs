/*
 * Implements ISystemService by passing each call to the channel through the base class's Invoke.
 * Arguments are checked for null before any remote call is made.
 */
using Telrirex.Services.Client.MessageHeaderProviders;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Telrirex.Services.Client.Clients
{
    internal class SystemServiceClient : ServiceClientBase<ISystemService>, ISystemService
    {
        public SystemServiceClient(IMessageHeaderProvider[] headerProviders, Binding binding, EndpointAddress remoteAddress)
            : base(headerProviders, binding, remoteAddress)
        {
        }

        public TestConnectionResult TestServiceConnection(bool requireAdminPrivileges = false)
        {
            // The requireAdminPrivileges flag is passed through unchanged, and it defaults to
            // false.
            var result = Invoke(() => Channel.TestServiceConnection(requireAdminPrivileges));

#warning Sortof an isolated use for this but it does work.
            // The result is stored in the shared ServiceTierInfo instance only after Invoke
            // returns; if Invoke throws, SetResult is not reached.
            ServiceTierInfo.Instance.SetResult(result);

            return result;
        }
        
        public bool InstallerIsAvailable()
        {
            return Invoke(() => Channel.InstallerIsAvailable());
        }

        public CeipInfo GetCeipInfo()
        {
            return this.Invoke(() => Channel.GetCeipInfo());
        }

        public void SetCeipInfo(CeipInfo ceipInfo)
        {
            // Throwing here means no remote call is made for a null argument.
            if (ceipInfo == null)
                throw new ArgumentNullException("ceipInfo");

            this.Invoke(() => Channel.SetCeipInfo(ceipInfo));
        }

        public void SendInviteEmails(Guid[] userUuids)
        {
            // An empty array is not rejected and is still passed to the service.
            if (userUuids == null)
                throw new ArgumentNullException(nameof(userUuids));

            this.Invoke(() => Channel.SendInviteEmails(userUuids));
        }
    }
}
