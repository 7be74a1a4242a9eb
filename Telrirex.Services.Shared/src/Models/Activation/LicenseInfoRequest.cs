/*
 * Holds a license code along with the domain, machine and user names of the current session, and
 * converts it to and from an encrypted JSON string. The constructor reads the three names from
 * Environment when the instance is created. ToString serializes the object with ServiceStack's
 * JsonSerializer and then encrypts the text with the class's key. Parse reverses those two steps,
 * so it expects the output of ToString.
 */
using System;
using System.Runtime.Serialization;

using ServiceStack.Text;

using Telrirex.Encryption;

namespace Telrirex.Services.Shared.Models.Activation
{
    internal class LicenseInfoRequest
    {
        /// <summary>
        /// Shared by Encrypt in ToString and Decrypt in Parse, so both directions must use the same
        /// value.
        /// </summary>
        private const ulong EncryptionKey = 0UL;

        public Guid Code { get; set; }
        public string DomainName { get; private set; }
        public string MachineName { get; private set; }
        public string UserName { get; private set; }

        public LicenseInfoRequest(Guid code)
        {
            Code = code;
            DomainName = Environment.UserDomainName;
            MachineName = Environment.MachineName;
            UserName = Environment.UserName;
        }

        /// <summary>
        /// Decrypts first and then deserializes. Format, cryptographic and serialization failures
        /// are each rethrown as an ArgumentException that keeps the original as its inner
        /// exception. Any other exception type passes through unchanged.
        /// </summary>
        public static LicenseInfoRequest Parse(string request)
        {
            try {
                return JsonSerializer.DeserializeFromString<LicenseInfoRequest>(request.Decrypt(EncryptionKey));
            } catch(FormatException e) {
                throw new ArgumentException("The specified request was not in the expected format.", e);
            } catch(System.Security.Cryptography.CryptographicException e) {
                throw new ArgumentException("The specified request was not in the expected format.", e);
            } catch(SerializationException e) {
                throw new ArgumentException("The specified request was not in the expected format.", e);
            }
        }

        /// <summary>
        /// Returns true only when the runtime types match exactly and all four members match. The
        /// names are compared with string ==, which is ordinal and case-sensitive.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(obj is null || GetType() != obj.GetType()) {
                return false;
            }

            var other = (LicenseInfoRequest)obj;
            if(Code != other.Code) {
                return false;
            }

            if(DomainName != other.DomainName) {
                return false;
            }

            if(MachineName != other.MachineName) {
                return false;
            }

            if(UserName != other.UserName) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// XOR of the four member hashes, so equal instances hash alike and the order of the steps
        /// does not change the result.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 0;

            hashCode ^= Code.GetHashCode();
            hashCode ^= DomainName.GetHashCode();
            hashCode ^= MachineName.GetHashCode();
            hashCode ^= UserName.GetHashCode();

            return hashCode;
        }

        /// <summary>
        /// The return value is the encrypted payload, not readable text, and it is the form Parse
        /// accepts.
        /// </summary>
        public override string ToString()
        {
            return JsonSerializer.SerializeToString(this).Encrypt(EncryptionKey);
        }
    }
}
