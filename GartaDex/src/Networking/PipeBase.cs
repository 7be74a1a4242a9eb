using System;
using System.IO;
using System.IO.Pipes;

namespace GartaDex.Networking
{
	/// <summary>
	/// A named pipe abstraction base that by default takes in a type set implmeneting a serilaizer to use for these types
	/// The bulk of the connection communication (actual reads/writes) are in this base and leverage the known types and serializer
	/// </summary>
	/// <typeparam name="T"></typeparam>
	abstract class PipeBase<T> : IDisposable
		where T : PipeStream
	{
		/// <summary>
		/// Framing used in both directions: a 4-byte big-endian length, then the DataContract
		/// payload.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				return Stream.IsConnected;
			}
		}
		protected int Timeout { get; private set; }
		protected T Stream { get; set; }
		private Type[] KnownTypes { get; set; }
		protected PipeBase(int timeout, Type[] knownTypes)
		{
			// Zero is allowed; only negative timeouts are rejected.
			if (timeout < 0) throw new ArgumentOutOfRangeException("timeout");
			Timeout = timeout;
			if (knownTypes == null)
				knownTypes = Type.EmptyTypes;
			KnownTypes = knownTypes;
		}

		public S Read<S>()
		{
			var buffer = ReadBytes();
			return buffer.Deserialize<S>(KnownTypes);
		}

		public void Write<S>(S contract)
		{
			if (contract == null) throw new ArgumentNullException("contract");
			var serialized = contract.Serialize(KnownTypes);
			WriteBytes(serialized);
		}

		/// <summary>
		/// Reads bytes from the underlying stream. Expects the first 4 bytes to represent the length of the message
		/// </summary>
		/// <returns></returns>
		private byte[] ReadBytes()
		{
			byte[] lenBuf = new byte[4];
			int headerRead = 0;
			while (headerRead < 4)
			{
				int n = Stream.Read(lenBuf, headerRead, 4 - headerRead);
				if (n == 0) throw new EndOfStreamException("Stream ended before the message length was read.");
				headerRead += n;
			}
			int len = lenBuf.ToInt();
			// A header whose first byte is 0x80 or more decodes as a negative length.
			if (len < 0) throw new InvalidDataException("Invalid message length.");
			using (MemoryStream buffer = new MemoryStream())
			{
				// Reads in chunks of at most 4096 bytes, so a large declared length is not
				// allocated up front. A length of zero gives an empty array.
				byte[] chunk = new byte[Math.Min(len, 4096)];
				int read = 0;
				while (read < len)
				{
					int count = Stream.Read(chunk, 0, Math.Min(chunk.Length, len - read));
					// End of stream stops the loop early, returning fewer bytes than the header
					// declared.
					if (count == 0) break;
					buffer.Write(chunk, 0, count);
					read += count;
				}
				return buffer.ToArray();
			}
		}

		/// <summary>
		/// Writes a serializd byte array to the underlying stream
		/// </summary>
		/// <param name="bytes"></param>
		/// <returns></returns>
		private int WriteBytes(byte[] bytes)
		{
			byte[] sizeBuf = bytes.Length.ToBytes();
			// The length prefix must go before the payload, in the order ReadBytes expects.
			Stream.Write(sizeBuf, 0, 4);
			Stream.Write(bytes, 0, bytes.Length);
			Stream.Flush();
			return bytes.Length + 4;
		}
		//IDisposable implementation

		/// <summary>
		/// Indicates whether or not the underlying streal was already disposed
		/// </summary>
		private bool Disposed { get; set; }
		public virtual void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Disposes of the undelrying NamedPipeStream if it was not alerady disposed.
		/// </summary>
		/// <param name="disposing"></param>
		protected void Dispose(bool disposing)
		{
			// Repeated calls do nothing after the first.
			if (!Disposed)
			{
				if (disposing)
				{
					if (Stream != null)
					{
						Stream.Dispose();
						Stream = null;
					}
				}
				Disposed = true;
			}
		}
		~PipeBase()
		{
			// From the finalizer, only the flag is set and managed objects are not touched.
			Dispose(false);
		}
	}
}
