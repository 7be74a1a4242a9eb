/*
 * Builds an activation request from details of the current machine and user, then carries it as
 * text: ToString serializes the instance to JSON with ServiceStack and encrypts it under
 * DataSecret, and Parse decrypts and deserializes such a string back. Equals compares every
 * property value, and GetHashCode XORs the same values, so requests with equal values hash alike.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using Jet.Encryption;
using GartaDex;
using ServiceStack.Text;

namespace Telrirex.Services.Shared.Models.Activation
{
	/// <summary>
	/// Represents a request for activation.
	/// </summary>
	internal class ActivationRequest
	{
		/// <summary>
		/// Provides a secret for data obfuscation and encryption.
		/// </summary>
		private const UInt64 DataSecret = 939964878660721413uL;
        #region Properties
        /// <summary>
        /// ActivationCode
        /// </summary>
        public Guid Code
		{
			// Code and EmailAddress are the only properties with public setters; all others are
			// set by the constructor.
			get;
			set;
		}
        /// <summary>
        /// IsInitialActivation
        /// </summary>
        public Boolean IsInitialActivation
        {
            get;
            private set;
        }
        /// <summary>
        /// JetVersion
        /// </summary>
        public String JetVersion
        {
            get;
            private set;
        }
        /// <summary>
        /// InternalIPAddress
        /// </summary>
        public String InternalIPAddress
        {
            get;
            private set;
        }
        /// <summary>
        /// MACAddress
        /// </summary>
        public String MACAddress
        {
            get;
            private set;
        }
        /// <summary>
        /// DomainName
        /// </summary>
        public String DomainName
        {
            get;
            private set;
        }
        /// <summary>
        /// MachineName
        /// </summary>
        public String MachineName
        {
            get;
            private set;
        }
        /// <summary>
        /// UserName
        /// </summary>
        public String UserName
        {
            get;
            private set;
        }
        /// <summary>
        /// ExcelUserName
        /// </summary>
        public String ExcelUserName
        {
            get;
            private set;
        }
        /// <summary>
        /// DisplayName
        /// </summary>
        public String DisplayName
        {
            get;
            private set;
        }
        /// <summary>
        /// EmailAddress
        /// </summary>
        public String EmailAddress
        {
            get;
            set;
        }
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationRequest" /> class.
        /// </summary>
        public ActivationRequest(Guid code, Boolean isInitialActivation, string jetVersion, string excelUserName, string userName = "", string domain = "", string emailAddress = "", string displayName = "")
        {
            Code = code;
            IsInitialActivation = isInitialActivation;
            JetVersion = jetVersion;
            // The address values are read from the running machine, not taken from the caller, so
            // they describe wherever the request is built.
            InternalIPAddress = EnvironmentUtility.GetInternalIPAddress();
            MACAddress = EnvironmentUtility.GetMACAddress();
            // An empty string means use the current environment, and null means leave it blank. So
            // domain "" gives Environment.UserDomainName, domain null gives String.Empty, and any
            // other value is kept as passed.
            DomainName = domain == String.Empty ? Environment.UserDomainName : domain ?? String.Empty;
            MachineName = Environment.MachineName;
            // This follows the same rule as the domain: userName "" takes Environment.UserName,
            // and null becomes String.Empty.
            UserName = userName == String.Empty ? Environment.UserName : userName ?? String.Empty;
            try
            {
                // Only "" triggers the lookup of the current principal's display name. A null
                // displayName stays null, because there is no coalescing here.
                DisplayName = displayName == String.Empty ? UserPrincipal.Current.DisplayName : displayName;
            }
            catch (Exception e)
            {
                // A failed principal lookup is logged and swallowed. DisplayName is left null and
                // the remaining fields are still assigned.
                JetLogger.Instance.Log(e, "ActivationRequest.ctor()");
            }            
            ExcelUserName = excelUserName;
            // A null email becomes String.Empty, so GetHashCode can call EmailAddress.GetHashCode
            // for requests built here.
            EmailAddress = emailAddress ?? string.Empty;
        }
        /// <summary>
        /// Parse
        /// </summary>
        public static ActivationRequest Parse(String request)
		{
			// Only format, cryptographic and serialization failures are turned into
			// ArgumentException, with the original kept as the inner exception. Any other
			// exception passes through unchanged.
			try
			{
				return JsonSerializer.DeserializeFromString<ActivationRequest>(request.Decrypt(DataSecret));
			}
			catch (FormatException e)
			{
				throw new ArgumentException("The specified request was not in the expected format.", e);
			}
			catch (CryptographicException e)
			{
				throw new ArgumentException("The specified request was not in the expected format.", e);
			}
			catch (SerializationException e)
			{
				throw new ArgumentException("The specified request was not in the expected format.", e);
			}
		}
        /// <summary>
        /// Equals
        /// </summary>
        public override bool Equals(Object obj)
		{
			// result starts true and each check can only set it false. So the separate ifs and the
			// else-if chain below give the same outcome; the chain just stops comparing after the
			// first mismatch from MACAddress on.
			Boolean result = true;
			if (obj == null || GetType() != obj.GetType())
			{
				result = false;
			}
			else
			{
				ActivationRequest other = (ActivationRequest)obj;

				if (Code != other.Code)
				{
					result = false;
				}
				if (IsInitialActivation != other.IsInitialActivation)
				{
					result = false;
				}
				// String properties are compared with the == operator, which is ordinal and
				// case-sensitive, so versions "ABC" and "abc" count as different.
				if (JetVersion != other.JetVersion)
				{
					result = false;
				}
				if (InternalIPAddress != other.InternalIPAddress)
				{
					result = false;
				}
				if (MACAddress != other.MACAddress)
				{
					result = false;
				}
				else if (DomainName != other.DomainName)
				{
					result = false;
				}
				else if (MachineName != other.MachineName)
				{
					result = false;
				}
				else if (UserName != other.UserName)
				{
					result = false;
				}
				else if (ExcelUserName != other.ExcelUserName)
				{
					result = false;
				}
				else if (DisplayName != other.DisplayName)
				{
					result = false;
				}
				else if (EmailAddress != other.EmailAddress)
				{
					result = false;
				}
			}

			return result;
		}
        /// <summary>
        /// GetHashCode
        /// </summary>
        public override Int32 GetHashCode()
		{
			// The hash starts from 0 and XORs in each property's hash. Only DisplayName is
			// null-checked, because the constructor can leave it null when the principal lookup
			// fails.
			return 0
		^	Code.GetHashCode()
		^	IsInitialActivation.GetHashCode()
		^	JetVersion.GetHashCode()
		^	InternalIPAddress.GetHashCode()
		^	MACAddress.GetHashCode()
		^	DomainName.GetHashCode()
		^	MachineName.GetHashCode()
		^	UserName.GetHashCode()
		^	ExcelUserName.GetHashCode()
		^ (DisplayName == null ? 0 : DisplayName.GetHashCode())
		^	EmailAddress.GetHashCode();
		}
        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
		{
			// Encrypt what we have
			return JsonSerializer.SerializeToString(this).Encrypt(DataSecret);
		}
	}
}
