using System;
using System.IO;
using System.Runtime.Serialization;

namespace GartaDex.Networking
{
	/// <summary>
	/// Serialization extensions for taking instances of types and image instances
	/// into steams of bytes suitable for being sent over an IPC mechanisms hsn can then
	/// be deserialized into instances of those types on the else edge of the IPC
	/// </summary>
	static class SerializationExtensions
	{
		/// <summary>
		/// Highest number of objects the serializer accepts in one graph, so there is no practical
		/// cap.
		/// </summary>
		const int MAX_READ_SIZE = int.MaxValue;
		/// <summary>
		/// Serialized an instance of type S into a byte array.
		/// </summary>
		/// <typeparam name="S"></typeparam>
		/// <param name="toSerialize"></param>
		/// <returns></returns>
		public static byte[] Serialize<S>(this S toSerialize, Type[] knownTypes = null)
		{
			if (toSerialize == null) throw new ArgumentNullException("toSerialize");
			if (knownTypes == null) knownTypes = Type.EmptyTypes;
			// No ignoring of extension data (false), object references preserved (true), no
			// surrogate. Shared and cyclic references survive, and Deserialize must use the same
			// settings.
			DataContractSerializer dcs = new DataContractSerializer(typeof(S), knownTypes, MAX_READ_SIZE, false, true, null);
			using (MemoryStream ms = new MemoryStream())
			{
				dcs.WriteObject(ms, toSerialize);
				ms.Position = 0;
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Deserialized a byte array with serialized data into an instance of type S
		/// </summary>
		/// <typeparam name="S"></typeparam>
		/// <param name="toDeserialize"></param>
		/// <returns></returns>
		public static S Deserialize<S>(this byte[] toDeserialize, Type[] knownTypes = null)
		{
			if (toDeserialize == null) throw new ArgumentNullException("toDeserialize");
			if (knownTypes == null) knownTypes = Type.EmptyTypes;
			// Wraps the given array without copying it for reading.
			using (MemoryStream ms = new MemoryStream(toDeserialize))
			{
				DataContractSerializer dcs = new DataContractSerializer(typeof(S), knownTypes, MAX_READ_SIZE, false, true, null);
				// Any type in the data other than S must be listed in knownTypes, or ReadObject
				// throws.
				return (S)dcs.ReadObject(ms);
			}
		}
	}
}
