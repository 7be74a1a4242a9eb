using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using BelviDor.Accounts.Core.Services;
using BelviDor.Accounts.Data;
using BelviDor.Accounts.Wcf;
using Telrirex.Services.DomainEvents;

namespace Telrirex.Services.InstanceProviders
{
    /// <summary>
    /// Gives each call of the accounts API its own user and group services over one unit of work
    /// on the service database; their domain events go to the in-memory publisher.
    /// </summary>
    internal class AccountsApiInstanceProvider : IInstanceProvider
    {
        public object GetInstance(InstanceContext instanceContext)
        {
            var unitOfWork = new UnitOfWork(new AccountsContext(ServiceSettings.Instance.GetSqlConnectionString()));
            return new AccountsApi(new UserService(unitOfWork, InMemoryPublisher.Instance), new GroupService(unitOfWork, InMemoryPublisher.Instance));
        }

        public object GetInstance(InstanceContext instanceContext, Message message)
        {
            return GetInstance(instanceContext);
        }

        public void ReleaseInstance(InstanceContext instanceContext, object instance)
        {
            (instance as IDisposable)?.Dispose();
        }
    }
}
