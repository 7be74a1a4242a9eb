/*
 * Builds and exposes the protobuf reflection descriptor for a schema of user-related messages and
 * enums, so that the protobuf reflection API can describe those types at run time. A static
 * constructor does all the work, once and before the first read of Descriptor. It turns an
 * embedded Base64 text into descriptor bytes, then passes them to FileDescriptor.FromGeneratedCode
 * along with the descriptors of the imported files and a table that binds each declared enum and
 * message to its CLR type. The only shared state is the private descriptor field, which is written
 * in that constructor and read through the public property.
 */
using Google.Protobuf.Collections;
using Google.Protobuf.WellKnownTypes;
using System;
using pbr = global::Google.Protobuf.Reflection;

namespace CloudPlatform.Licensing.API.Generated.V1 {
    /// <summary>Holder for reflection information generated from insight/licensing/v1/user.proto</summary>
    public static class UserReflection {

        #region Descriptor
        /// <summary>File descriptor for insight/licensing/v1/user.proto</summary>
        public static pbr::FileDescriptor Descriptor {
            // The first read of this property triggers the static constructor, so a caller never
            // sees the field before it has been assigned. If that constructor throws, this read
            // and every later access to the class raise TypeInitializationException instead of
            // returning a value.
            get { return descriptor; }
        }
        /// <summary>
        /// Set only by the static constructor and never reassigned afterward. Because the runtime
        /// runs a type initializer once and blocks other threads until it finishes, concurrent
        /// readers of Descriptor need no locking of their own.
        /// </summary>
        private static pbr::FileDescriptor descriptor;

        /// <summary>
        /// Steps must run in this order: decode the bytes, then build the descriptor from them.
        /// Reading the imported files' Descriptor properties inside the argument list runs their
        /// own static initializers first. As a result, every dependency is fully built before this
        /// file's descriptor is linked against it.
        /// </summary>
        static UserReflection() {
            // The serialized descriptor is stored as many short Base64 literals, which
            // string.Concat joins into one string before decoding. Editing, dropping or reordering
            // any single piece corrupts the whole payload. Convert.FromBase64String throws
            // FormatException if the joined text is not valid Base64, for example when its length
            // is not a multiple of four. Here that would surface to callers only as a type
            // initialization failure on Descriptor.
            byte[] descriptorData = global::System.Convert.FromBase64String(
                string.Concat(
                  "Ch9pbnNpZ2h0L2xpY2Vuc2luZy92MS91c2VyLnByb3RvEhRpbnNpZ2h0Lmxp",
                  "Y2Vuc2luZy52MRofZ29vZ2xlL3Byb3RvYnVmL3RpbWVzdGFtcC5wcm90bxoe",
                  "Z29vZ2xlL3Byb3RvYnVmL3dyYXBwZXJzLnByb3RvGiJpbnNpZ2h0L2xpY2Vu",
                  "c2luZy92MS9saWNlbnNlLnByb3RvGidpbnNpZ2h0L2xpY2Vuc2luZy92MS9v",
                  "cmdhbml6YXRpb24ucHJvdG8aGmluc2lnaHQvcnBjL2F1ZGl0aW5nLnByb3Rv",
                  "IvsGCg5Vc2VyUHJvZmlsZUR0bxIKCgJpZBgBIAEoBRIRCgllbnRpdHlfaWQY",
                  "AiABKAkSMQoLZXh0ZXJuYWxfaWQYAyABKAsyHC5nb29nbGUucHJvdG9idWYu",
                  "U3RyaW5nVmFsdWUSDQoFZW1haWwYBCABKAkSFAoMZGlzcGxheV9uYW1lGAUg",
                  "ASgJEhIKCmZpcnN0X25hbWUYBiABKAkSEQoJbGFzdF9uYW1lGAcgASgJEkUK",
                  "EWFzc2lnbmVkX2xpY2Vuc2VzGAggAygLMiouaW5zaWdodC5saWNlbnNpbmcu",
                  "djEuTGljZW5zZUFzc2lnbm1lbnREdG8SOwoMb3JnYW5pemF0aW9uGAkgASgL",
                  "MiUuaW5zaWdodC5saWNlbnNpbmcudjEuT3JnYW5pemF0aW9uRHRvEjUKCXVz",
                  "ZXJfdHlwZRgKIAEoDjIiLmluc2lnaHQubGljZW5zaW5nLnYxLlVzZXJUeXBl",
                  "c0R0bxI4Cgt1c2VyX3N0YXR1cxgLIAEoDjIjLmluc2lnaHQubGljZW5zaW5n",
                  "LnYxLlVzZXJTdGF0dXNEdG8SPAoNdXNlcl9zZXR0aW5ncxgMIAEoCzIlLmlu",
                  "c2lnaHQubGljZW5zaW5nLnYxLlVzZXJTZXR0aW5nc0R0bxI8Cg1vcmdhbml6",
                  "YXRpb25zGA0gAygLMiUuaW5zaWdodC5saWNlbnNpbmcudjEuT3JnYW5pemF0",
                  "aW9uRHRvEjgKC3Blcm1pc3Npb25zGA4gAygOMiMuaW5zaWdodC5saWNlbnNp",
                  "bmcudjEuUGVybWlzc2lvbkR0bxIzCg9sYXN0X2xvZ29uX2RhdGUYDyABKAsy",
                  "Gi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1wEhQKDGlzX211bHRpX29yZxgQ",
                  "IAEoCBI8Cg1zaWduaW5fbWV0aG9kGBEgASgOMiUuaW5zaWdodC5saWNlbnNp",
                  "bmcudjEuU2lnbkluTWV0aG9kRHRvEjkKFGhvbWVfb3JnYW5pemF0aW9uX2lk",
                  "GBIgASgLMhsuZ29vZ2xlLnByb3RvYnVmLkludDMyVmFsdWUSSgoUdXNlcl9t",
                  "ZW1iZXJzaGlwX3R5cGUYEyABKA4yLC5pbnNpZ2h0LmxpY2Vuc2luZy52MS5V",
                  "c2VyTWVtYmVyc2hpcFR5cGVzRHRvEhAKCHJvbGVfaWRzGBQgAygFIs4GCgdV",
                  "c2VyRHRvEhAKAmlkGAEgASgFQgSIshkBEhEKCWVudGl0eV9pZBgTIAEoCRIx",
                  "CgtleHRlcm5hbF9pZBgCIAEoCzIcLmdvb2dsZS5wcm90b2J1Zi5TdHJpbmdW",
                  "YWx1ZRINCgVlbWFpbBgDIAEoCRIUCgxkaXNwbGF5X25hbWUYBCABKAkSEgoK",
                  "Zmlyc3RfbmFtZRgFIAEoCRIRCglsYXN0X25hbWUYBiABKAkSRQoRYXNzaWdu",
                  "ZWRfbGljZW5zZXMYByADKAsyKi5pbnNpZ2h0LmxpY2Vuc2luZy52MS5MaWNl",
                  "bnNlQXNzaWdubWVudER0bxJBCgxvcmdhbml6YXRpb24YCCABKAsyJS5pbnNp",
                  "Z2h0LmxpY2Vuc2luZy52MS5Pcmdhbml6YXRpb25EdG9CBIiyGQESNQoJdXNl",
                  "cl90eXBlGAkgASgOMiIuaW5zaWdodC5saWNlbnNpbmcudjEuVXNlclR5cGVz",
                  "RHRvEjgKC3VzZXJfc3RhdHVzGAogASgOMiMuaW5zaWdodC5saWNlbnNpbmcu",
                  "djEuVXNlclN0YXR1c0R0bxI8Cg1vcmdhbml6YXRpb25zGAsgAygLMiUuaW5z",
                  "aWdodC5saWNlbnNpbmcudjEuT3JnYW5pemF0aW9uRHRvEj4KC3Blcm1pc3Np",
                  "b25zGAwgAygOMiMuaW5zaWdodC5saWNlbnNpbmcudjEuUGVybWlzc2lvbkR0",
                  "b0IEiLIZARIzCg9sYXN0X2xvZ29uX2RhdGUYDSABKAsyGi5nb29nbGUucHJv",
                  "dG9idWYuVGltZXN0YW1wEhQKDGlzX211bHRpX29yZxgOIAEoCBI8Cg1zaWdu",
                  "aW5fbWV0aG9kGA8gASgOMiUuaW5zaWdodC5saWNlbnNpbmcudjEuU2lnbklu",
                  "TWV0aG9kRHRvEjkKFGhvbWVfb3JnYW5pemF0aW9uX2lkGBAgASgLMhsuZ29v",
                  "Z2xlLnByb3RvYnVmLkludDMyVmFsdWUSSgoUdXNlcl9tZW1iZXJzaGlwX3R5",
                  "cGUYESABKA4yLC5pbnNpZ2h0LmxpY2Vuc2luZy52MS5Vc2VyTWVtYmVyc2hp",
                  "cFR5cGVzRHRvEhYKCHJvbGVfaWRzGBIgAygFQgSIshkBIoACCgtVc2VyUm9s",
                  "ZUR0bxIKCgJpZBgBIAEoBRI0Cg9vcmdhbml6YXRpb25faWQYAiABKAsyGy5n",
                  "b29nbGUucHJvdG9idWYuSW50MzJWYWx1ZRIMCgRuYW1lGAMgASgJEjEKC2Rl",
                  "c2NyaXB0aW9uGAQgASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVl",
                  "EjgKC3Blcm1pc3Npb25zGAUgAygOMiMuaW5zaWdodC5saWNlbnNpbmcudjEu",
                  "UGVybWlzc2lvbkR0bxI0CghhdWRpZW5jZRgGIAMoDjIiLmluc2lnaHQubGlj",
                  "ZW5zaW5nLnYxLlVzZXJUeXBlc0R0byIjCg9Vc2VyU2V0dGluZ3NEdG8SEAoI",
                  "bGFuZ3VhZ2UYASABKAkieAoSVXNlclBlcm1pc3Npb25zRHRvEg8KB3VzZXJf",
                  "aWQYASABKAUSFwoPb3JnYW5pemF0aW9uX2lkGAIgASgFEjgKC3Blcm1pc3Np",
                  "b25zGAMgAygOMiMuaW5zaWdodC5saWNlbnNpbmcudjEuUGVybWlzc2lvbkR0",
                  "byppCgxVc2VyVHlwZXNEdG8SFAoQVVNFUl9UWVBFX0NMSUVOVBAAEhQKEFVT",
                  "RVJfVFlQRV9TWVNURU0QARIWChJVU0VSX1RZUEVfSU5URVJOQUwQAhIVChFV",
                  "U0VSX1RZUEVfUEFSVE5FUhADKl0KDVVzZXJTdGF0dXNEdG8SFwoTVVNFUl9T",
                  "VEFUVVNfUEVORElORxAAEhYKElVTRVJfU1RBVFVTX0FDVElWRRABEhsKF1VT",
                  "RVJfU1RBVFVTX0RFQUNUSVZBVEVEEAIq4hQKDVBlcm1pc3Npb25EdG8SFwoT",
                  "UEVSTUlTU0lPTl9BRERfVVNFUhAAEhgKFFBFUk1JU1NJT05fRURJVF9VU0VS",
                  "EAESGgoWUEVSTUlTU0lPTl9ERUxFVEVfVVNFUhACEh4KGlBFUk1JU1NJT05f",
                  "REVBQ1RJVkFURV9VU0VSEAMSHgoaUEVSTUlTU0lPTl9SRUFDVElWQVRFX1VT",
                  "RVIQBBIiCh5QRVJNSVNTSU9OX1JFU0VORF9JTlZJVEVfRU1BSUwQCxIbChdQ",
                  "RVJNSVNTSU9OX0lNUE9SVF9VU0VSUxAMEiAKHFBFUk1JU1NJT05fQlVMS19V",
                  "U0VSX0FDVElPTlMQBxIZChVQRVJNSVNTSU9OX1ZJRVdfVVNFUlMQCBIdChlQ",
                  "RVJNSVNTSU9OX0VESVRfVVNFUl9UWVBFEAkSKgomUEVSTUlTU0lPTl9BU1NP",
                  "Q0lBVEVfVVNFUl9XSVRIX0FDQ09VTlQQChIlCiFQRVJNSVNTSU9OX0lOVklU",
                  "RV9VU0VSX1RPX0FDQ09VTlQQJxIiCh5QRVJNSVNTSU9OX0VYUE9SVF9VU0VS",
                  "U19SRVBPUlQQKRIkCiBQRVJNSVNTSU9OX1NFVF9IT01FX09SR0FOSVpBVElP",
                  "ThArEh0KGVBFUk1JU1NJT05fQVNTSUdOX0xJQ0VOU0UQBRIfChtQRVJNSVNT",
                  "SU9OX1VOQVNTSUdOX0xJQ0VOU0UQBhIjCh9QRVJNSVNTSU9OX1ZJRVdfTElD",
                  "RU5TRV9TVU1NQVJZEA0SKQolUEVSTUlTU0lPTl9WSUVXX0xJQ0VOU0VfVVNB",
                  "R0VfU1VNTUFSWRAOEiEKHVBFUk1JU1NJT05fVklFV19BQ0NPVU5UU19MSVNU",
                  "EA8SIgoeUEVSTUlTU0lPTl9NQU5BR0VfQUNDT1VOVF9MSVNUEBASKAokUEVS",
                  "TUlTU0lPTl9NQU5BR0VfQUNDT1VOVF9QUklWSUxFR0VTEBISMAosUEVSTUlT",
                  "U0lPTl9WSUVXX0FTU09DSUFURURfQ1VTVE9NRVJfQUNDT1VOVFMQExIpCiVQ",
                  "RVJNSVNTSU9OX1ZJRVdfQUxMX0NVU1RPTUVSX0FDQ09VTlRTEBQSMwovUEVS",
                  "TUlTU0lPTl9WSUVXX0FMTF9JTlRFUk5BTF9BQ0NPVU5UU19BTkRfVVNFUlMQ",
                  "FRIzCi9QRVJNSVNTSU9OX1ZJRVdfQUxMX0VYVEVSTkFMX0FDQ09VTlRTX0FO",
                  "RF9VU0VSUxAWEicKI1BFUk1JU1NJT05fU1VTUEVORF9FWFRFUk5BTF9BQ0NP",
                  "VU5UEBcSJwojUEVSTUlTU0lPTl9SRVNUT1JFX0VYVEVSTkFMX0FDQ09VTlQQ",
                  "GBInCiNQRVJNSVNTSU9OX1NVU1BFTkRfSU5URVJOQUxfQUNDT1VOVBAZEicK",
                  "I1BFUk1JU1NJT05fUkVTVE9SRV9JTlRFUk5BTF9BQ0NPVU5UEBoSJQohUEVS",
                  "TUlTU0lPTl9BRERfRlNTT19GVU5DVElPTkFMSVRZEBsSJgoiUEVSTUlTU0lP",
                  "Tl9FRElUX0ZTU09fRlVOQ1RJT05BTElUWRAsEigKJFBFUk1JU1NJT05fREVM",
                  "RVRFX0ZTU09fRlVOQ1RJT05BTElUWRAtEiEKHVBFUk1JU1NJT05fVklFV19P",
                  "UkdBTklaQVRJT05TEC4SHwobUEVSTUlTU0lPTl9BRERfT1JHQU5JWkFUSU9O",
                  "EC8SIAocUEVSTUlTU0lPTl9FRElUX09SR0FOSVpBVElPThAwEiIKHlBFUk1J",
                  "U1NJT05fREVMRVRFX09SR0FOSVpBVElPThAxEiYKIlBFUk1JU1NJT05fREVB",
                  "Q1RJVkFURV9PUkdBTklaQVRJT04QMhImCiJQRVJNSVNTSU9OX1JFQUNUSVZB",
                  "VEVfT1JHQU5JWkFUSU9OEDMSJQohUEVSTUlTU0lPTl9FRElUX09SR0FOSVpB",
                  "VElPTl9UWVBFEDQSLgoqUEVSTUlTU0lPTl9FRElUX09SR0FOSVpBVElPTl9D",
                  "T05GSUdVUkFUSU9OEDUSIQodUEVSTUlTU0lPTl9WSUVXX0hFQUxUSF9TVEFU",
                  "VVMQHBIZChVQRVJNSVNTSU9OX0dFVF9DT1VOVFMQNhIlCiFQRVJNSVNTSU9O",
                  "X0VESVRfTUZBX0NPTkZJR1VSQVRJT04QNxIhCh1QRVJNSVNTSU9OX01BTkFH",
                  "RV9QRVJNSVNTSU9OUxAdEiAKHFBFUk1JU1NJT05fQ1JFQVRFX1VTRVJfUk9M",
                  "RVMQHhIYChRQRVJNSVNTSU9OX1BVTExfTE9HUxAfEi4KKlBFUk1JU1NJT05f",
                  "UFVMTF9BQ0NPVU5UX0lEX0ZST01fU0FMRVNGT1JDRRAgEiEKHVBFUk1JU1NJ",
                  "T05fQ1JFQVRFX09SSUdJTl9VU0VSECESJAogUEVSTUlTU0lPTl9TQUxFU0ZP",
                  "UkNFX01BTkFHRU1FTlQQIhIfChtQRVJNSVNTSU9OX1ZJRVdfUEVSTUlTU0lP",
                  "TlMQOBIeChpQRVJNSVNTSU9OX1ZJRVdfVVNFUl9ST0xFUxA5Eh4KGlBFUk1J",
                  "U1NJT05fRURJVF9VU0VSX1JPTEVTEDoSIAocUEVSTUlTU0lPTl9ERUxFVEVf",
                  "VVNFUl9ST0xFUxA7EiAKHFBFUk1JU1NJT05fVklFV19HTE9CQUxfUk9MRVMQ",
                  "PBIfChtQRVJNSVNTSU9OX0FERF9HTE9CQUxfUk9MRVMQPRIgChxQRVJNSVNT",
                  "SU9OX0VESVRfR0xPQkFMX1JPTEVTED4SIgoeUEVSTUlTU0lPTl9ERUxFVEVf",
                  "R0xPQkFMX1JPTEVTED8SMAosUEVSTUlTU0lPTl9BRERfSU5UUk9EVUNUT1JZ",
                  "X1VSTF9GT1JfUFJPRFVDVFMQIxInCiNQRVJNSVNTSU9OX0VESVRfUFJPRFVD",
                  "VF9JTkZPUk1BVElPThAkEjUKMVBFUk1JU1NJT05fU0VFX1BMQVRGT1JNX0FO",
                  "RF9QUk9EVUNUX0hFQUxUSF9TVEFUVVMQJRIhCh1QRVJNSVNTSU9OX1NFTEVD",
                  "VF9FTlZJUk9OTUVOVBAmEhwKGFBFUk1JU1NJT05fVklFV19QUk9EVUNUUxBA",
                  "EhsKF1BFUk1JU1NJT05fQUREX1BST0RVQ1RTEEESHAoYUEVSTUlTU0lPTl9F",
                  "RElUX1BST0RVQ1RTEEISHgoaUEVSTUlTU0lPTl9ERUxFVEVfUFJPRFVDVFMQ",
                  "QxIhCh1QRVJNSVNTSU9OX01BTkFHRV9DT05ORUNUSU9OUxAoEisKJ1BFUk1J",
                  "U1NJT05fTUFOQUdFX0NVU1RPTUVSX0FQUExJQ0FUSU9OUxAqEikKJVBFUk1J",
                  "U1NJT05fVklFV19DVVNUT01FUl9BUFBMSUNBVElPTlMQRBIoCiRQRVJNSVNT",
                  "SU9OX0FERF9DVVNUT01FUl9BUFBMSUNBVElPTlMQRRIpCiVQRVJNSVNTSU9O",
                  "X0VESVRfQ1VTVE9NRVJfQVBQTElDQVRJT05TEEYSKwonUEVSTUlTU0lPTl9E",
                  "RUxFVEVfQ1VTVE9NRVJfQVBQTElDQVRJT05TEEcqRwoPU2lnbkluTWV0aG9k",
                  "RHRvEhcKE1NJR05JTl9NRVRIT0RfTE9DQUwQABIbChdTSUdOSU5fTUVUSE9E",
                  "X0ZFREVSQVRFRBABKp0BChZVc2VyTWVtYmVyc2hpcFR5cGVzRHRvEh4KGlVT",
                  "RVJfTUVNQkVSU0hJUF9UWVBFX0xPQ0FMEAASHgoaVVNFUl9NRU1CRVJTSElQ",
                  "X1RZUEVfR1VFU1QQARIgChxVU0VSX01FTUJFUlNISVBfVFlQRV9QQVJUTkVS",
                  "EAISIQodVVNFUl9NRU1CRVJTSElQX1RZUEVfSU5URVJOQUwQA0IrqgIoQ2xv",
                  "dWRQbGF0Zm9ybS5MaWNlbnNpbmcuQVBJLkdlbmVyYXRlZC5WMWIGcHJvdG8z"));
            // FromGeneratedCode parses the bytes as a FileDescriptorProto and checks the
            // dependency array against the imports declared there, so these five descriptors must
            // keep the same count and order. The GeneratedClrTypeInfo then binds five top-level
            // enum types, no extensions (the null), and five message types, each with its parser
            // and property names in field order. UserProfileDto lists 20 names and UserDto 19, the
            // only difference being UserSettings. For each message, the four trailing nulls mean
            // no oneofs, nested enums, extensions or nested messages are bound.
            descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
                new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, global::Google.Protobuf.WellKnownTypes.WrappersReflection.Descriptor, global::CloudPlatform.Licensing.API.Generated.V1.LicenseReflection.Descriptor, global::CloudPlatform.Licensing.API.Generated.V1.OrganizationReflection.Descriptor, global::SelviZa.CloudPlatform.Common.Auditing.Grpc.Extensions.AuditingReflection.Descriptor, },
                new pbr::GeneratedClrTypeInfo(new[] {typeof(global::CloudPlatform.Licensing.API.Generated.V1.UserTypesDto), typeof(global::CloudPlatform.Licensing.API.Generated.V1.UserStatusDto), typeof(global::CloudPlatform.Licensing.API.Generated.V1.PermissionDto), typeof(global::CloudPlatform.Licensing.API.Generated.V1.SignInMethodDto), typeof(global::CloudPlatform.Licensing.API.Generated.V1.UserMembershipTypesDto), }, null, new pbr::GeneratedClrTypeInfo[] {
                    new pbr::GeneratedClrTypeInfo(typeof(global::CloudPlatform.Licensing.API.Generated.V1.UserProfileDto), global::CloudPlatform.Licensing.API.Generated.V1.UserProfileDto.Parser, new[]{ "Id", "EntityId", "ExternalId", "Email", "DisplayName", "FirstName", "LastName", "AssignedLicenses", "Organization", "UserType", "UserStatus", "UserSettings", "Organizations", "Permissions", "LastLogonDate", "IsMultiOrg", "SigninMethod", "HomeOrganizationId", "UserMembershipType", "RoleIds" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(global::CloudPlatform.Licensing.API.Generated.V1.UserDto), global::CloudPlatform.Licensing.API.Generated.V1.UserDto.Parser, new[]{ "Id", "EntityId", "ExternalId", "Email", "DisplayName", "FirstName", "LastName", "AssignedLicenses", "Organization", "UserType", "UserStatus", "Organizations", "Permissions", "LastLogonDate", "IsMultiOrg", "SigninMethod", "HomeOrganizationId", "UserMembershipType", "RoleIds" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(global::CloudPlatform.Licensing.API.Generated.V1.UserRoleDto), global::CloudPlatform.Licensing.API.Generated.V1.UserRoleDto.Parser, new[]{ "Id", "OrganizationId", "Name", "Description", "Permissions", "Audience" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(global::CloudPlatform.Licensing.API.Generated.V1.UserSettingsDto), global::CloudPlatform.Licensing.API.Generated.V1.UserSettingsDto.Parser, new[]{ "Language" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(global::CloudPlatform.Licensing.API.Generated.V1.UserPermissionsDto), global::CloudPlatform.Licensing.API.Generated.V1.UserPermissionsDto.Parser, new[]{ "UserId", "OrganizationId", "Permissions" }, null, null, null, null),
                }));
        }
        #endregion

    }
}
