/*
 * Lock state as a data contract: a lock type and the locking user. DashboardInfo creates one with
 * type None and no user. It has no equality overrides, so instances compare by reference.
 */
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
	[Obfuscation(Exclude = true)]
	[DataContract(Name = "DashboardLock", Namespace = "http://BelroTia/PrinoRio/Schemas/2015/3")]
	internal class DashboardLock : IExtensibleDataObject
	{

		#region Public properties

		#region Type

		[DataMember(Name = "type")]
		public DashboardLockType Type { get; set; }

		#endregion

		#region LockingUser

		[DataMember(Name = "lockingUser")]
		public User LockingUser { get; set; }

		#endregion

		public ExtensionDataObject ExtensionData { get; set; }

		#endregion

	}
}
