using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;

namespace GartaDex.Networking
{
	/// <summary>
	/// A PipeClient provides an abstraction over a System.IO.Pipes.NamedPipeClientStream
	/// to serialize objects over network layer for IPC
	/// </summary>
	class PipeClient : PipeBase<NamedPipeClientStream>
	{
		/// <summary>
		/// Constructs a PipeClient that communicates with a PipeServer.
		/// Prior to calling any read/write on this class, the Connect() method needs to be called.
		/// </summary>
		/// <param name="pipeName">Name of the pipe to read from/write to</param>
		/// <param name="server">local host or domain name of the machine to connect to.</param>
		/// <param name="knownTypes">
		/// This class uses reflection to serialize objects so it needs a list of known 
		/// subtypes that it might encounter in the stream.  <b>Note: just because
		/// you give a base type, that doesn't mean it is implicitly know all subtypes</b>
		/// </param>
		/// <param name="timeout">
		/// When connecting to a pipe or reading/writing from it.  
		/// The timeout specifies how long to wait before timing out
		/// and throwing an exception.  If reads/writes are not happening
		/// in a timely manner, it can be an indication that the process
		/// is hung so a timeout helps prevent hung processes
		/// by bailing out instead of hanging.  Timeout is in milliseconds 
		/// </param>
		public PipeClient(string pipeName, string server = ".", Type[] knownTypes = null, int timeout = 3000)
			: base(timeout, knownTypes)
		{
			// These run after the base constructor, so a negative timeout is reported first.
			if (String.IsNullOrEmpty(server)) throw new ArgumentNullException("server");
			if (String.IsNullOrEmpty(pipeName)) throw new ArgumentNullException("pipeName");

			// The stream is created here but not connected; Connect must run before Read or Write.
			// Impersonation level lets the server act as this client, which PipeServer.RunAsClient
			// relies on.
			Stream = new NamedPipeClientStream(server, pipeName, PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.Impersonation);
		}

		/// <summary>
		/// Attempts to connect to the specified pipe name with the specified host with a timeout.
		/// </summary>
		public void Connect()
		{
			// Throws TimeoutException when no server accepts within Timeout milliseconds.
			Stream.Connect(Timeout);
		}

		/// <summary>
		/// Wait for the other end to contain all bytes that were written to this stream before this call.
		/// </summary>
		public void WaitForPipeDrain()
		{
			// Blocks until the server has read everything written so far. Use it after Write when
			// the server must consume the data before this end closes.
			Stream.WaitForPipeDrain();
		}
	}
}
