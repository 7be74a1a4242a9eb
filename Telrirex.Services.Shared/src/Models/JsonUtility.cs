/*
 * Converts objects to and from JSON with DataContractJsonSerializer. ToJson serializes the
 * object's runtime type rather than the declared type, so derived contracts are written in full.
 * The two FromJson forms differ only in whether the target type is given as a generic argument or
 * as a Type at run time.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Telrirex.Services.Shared.Models
{
    internal static class JsonUtility
        {
        public static string ToJson(this object toConvert)
            {
            if (toConvert == null) throw new ArgumentNullException("toConvert");

            using (var ms = new MemoryStream())
                {
                new DataContractJsonSerializer(toConvert.GetType()).WriteObject(ms, toConvert);
                // The serializer leaves the stream positioned at its end; without rewinding,
                // ReadToEnd would return an empty string.
                ms.Position = 0;
                using (var sr = new StreamReader(ms))
                    {
                    return sr.ReadToEnd();
                }
            }
        }

        public static T FromJson<T>(this string json)
            {
            if (json == null) throw new ArgumentNullException("json");

            // The text is encoded as UTF-8 bytes, which is the encoding DataContractJsonSerializer
            // reads by default.
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                return (T)new DataContractJsonSerializer(typeof (T)).ReadObject(ms);
                }
            }

        public static object FromJson(string json, Type type)
            {
            if (json == null) throw new ArgumentNullException("json");

            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                return new DataContractJsonSerializer(type).ReadObject(ms);
            }
        }

        }
    }
