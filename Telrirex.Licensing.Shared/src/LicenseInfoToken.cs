/*
 * Holds a license's designer and viewer name lists and converts them to and from an encrypted JSON
 * string. ToString serializes the token to JSON and encrypts it with a fixed key. Parse decrypts
 * with that key and deserializes, rethrowing format, cryptographic and serialization errors as
 * BelroTiaException with the original exception inside.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using Telrirex.Encryption;
using Telrirex.Services.Shared.Models.Activation;
using GartaDex;
using ServiceStack.Text;
using StringCollection = GartaDex.StringCollection;

namespace Telrirex.Licensing.Shared
{
    internal class LicenseInfoToken
    {
        public StringCollection Designers { get; private set; }
        public StringCollection Viewers { get; private set; }

        /// <summary>
        /// Both lists start empty, so Equals and GetHashCode on a new token do not meet null
        /// collections.
        /// </summary>
        public LicenseInfoToken()
        {
            Designers = new StringCollection();
            Viewers = new StringCollection();
        }

        public static LicenseInfoToken Parse(string token)
        {
            try
            {
                return JsonSerializer.DeserializeFromString<LicenseInfoToken>(token.Decrypt(8074310940316512295ul));
            }
            catch (FormatException e)
            {
                throw new BelroTiaException(e.Message, e);
            }
            catch (CryptographicException e)
            {
                throw new BelroTiaException(e.Message, e);
            }
            catch (SerializationException e)
            {
                throw new BelroTiaException(e.Message, e);
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var token = (LicenseInfoToken) obj;

            // Two tokens are equal when both their collections are equal by
            // StringCollection.Equals.
            return Designers.Equals(token.Designers) &&
                   Viewers.Equals(token.Viewers);
        }

        public override int GetHashCode()
        {
            // XOR is order-independent, so swapping the designer and viewer lists leaves the hash
            // unchanged.
            var hash = 0;

            hash ^= Designers.GetHashCode();
            hash ^= Viewers.GetHashCode();

            return hash;
        }

        public override string ToString()
        {
            return JsonSerializer.SerializeToString(this).Encrypt(8074310940316512295ul);
        }

        /// <summary>
        /// Wraps the given lists in new StringCollections and rethrows a FormatException from that
        /// as BelroTiaException.
        /// </summary>
        public static LicenseInfoToken GeneratePlatformToken(List<string> designers, List<string> viewers)
        {
            try
            {
                return new LicenseInfoToken
                {
                    Designers = new StringCollection(designers),
                    Viewers = new StringCollection(viewers),
                };
            }
            catch (FormatException e)
            {
                throw new BelroTiaException(e.Message, e);
            }
        }
    }
}
