namespace Telrirex.Services.Shared.Models.Activation
{
	using System;
	using System.Reflection;
	using System.Runtime.Serialization;
	using GartaDex;

	/// <summary>
	/// Information about a user's feature license from the license service
	/// </summary>
	[Obfuscation(Exclude = true)]
	[DataContract(Name = nameof(FeatureInfo), Namespace = DataContracts.SchemaNamespace)]
	internal class FeatureInfo
	{
		/// <summary>
		/// When the license will expire
		/// </summary>
		[DataMember]
		public DateTime? ExpirationDate { get; private set; }

        /// <summary>
        /// Reason the feature is unlicensed
        /// </summary>
        [DataMember]
        public int UnlicensedReason { get; private set; }

        /// <summary>
        /// Constructor accessing properties
        /// </summary>
		/// <param name="expirationDate">Value for <see cref="ExpirationDate" /></param>
        /// <param name="unlicensedReason">value for <see cref="UnlicensedReason" /></param>
		public FeatureInfo(DateTime? expirationDate, UnlicensedReason unlicensedReason) => (ExpirationDate, UnlicensedReason) = (expirationDate, (int)unlicensedReason);

		/// <summary>
		/// Compares this to another <see cref="FeatureInfo" />
		/// </summary>
		/// <param name="obj">Other instance</param>
		/// <returns>True if the other object equals the current object</returns>
		public override bool Equals(object obj)
		{
			if(obj == null || GetType() != obj.GetType() || !(obj is FeatureInfo featureInfo))
			{
				return false;
			}
			// Expiration dates are compared with a precision of 3 rather than exactly, so small
			// differences in time after a round trip do not break equality.
			return ExpirationDate.CompareWithPrecision(featureInfo.ExpirationDate, 3)
                && UnlicensedReason == featureInfo.UnlicensedReason;
		}

		/// <summary>
		/// Gets the hash code of the object
		/// </summary>
		/// <returns>Hash code</returns>
		public override int GetHashCode()
		{
			// The hash uses the exact expiration date, so two objects that are equal within that
			// precision may still hash differently.
			return 0 ^ ExpirationDate.GetHashCode() ^ UnlicensedReason.GetHashCode();
		}

	}
}
