using System;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

namespace GartaDex.Networking
{

	/// <summary>
	/// This is an abstraction over the System.IO.Pipes.NamedPipeServerStream for serlization of objects over the stream
	/// For reads/writes it uses the SerializationExtensions class and the general PipeBase class's read/write implementations
	/// </summary>
	class PipeServer : PipeBase<NamedPipeServerStream>
	{

		/// <summary>
		/// Constructs a PipeServer based on the pipename, specific user, and known types
		/// </summary>
		/// <param name="pipeName"></param>
		/// <param name="user"></param>
		/// <param name="knownTypes"></param>
		/// <param name="async"></param>
		public PipeServer(string pipeName, string user, Type[] knownTypes, int timeout = 3000, bool async = false)
			: base(timeout, knownTypes)
		{
			// user must be a SID in string form, which SecurityIdentifier parses. A malformed
			// value throws.
			if (String.IsNullOrEmpty(pipeName)) throw new ArgumentNullException("pipeName");
			if (String.IsNullOrEmpty(user)) throw new ArgumentNullException("user");

			// The ACL holds a single allow rule, so only that SID gets read and write access.
			PipeSecurity ps = new PipeSecurity();
			PipeAccessRule par = new PipeAccessRule(new SecurityIdentifier(user), PipeAccessRights.ReadWrite, AccessControlType.Allow);

			ps.AddAccessRule(par);

			// -1 means the system maximum number of instances. In synchronous mode only one
			// instance is allowed, so a second server with the same name fails.
			int maxInstances = async ? -1 : 1;

			PipeOptions options = async ? PipeOptions.Asynchronous : PipeOptions.None;

			// Byte mode with 1024-byte in and out buffers. Message boundaries come from the length
			// prefix in PipeBase.
			Stream = new NamedPipeServerStream(pipeName, PipeDirection.InOut, maxInstances, PipeTransmissionMode.Byte, options, 1024, 1024, ps);
		}


		/// <summary>
		/// Blocks the calling thread until a client connects to this pipe.
		/// </summary>
		public void WaitForConnection()
		{
			Stream.WaitForConnection();
		}

		/// <summary>
		/// Waits in an async fashion for this pipe to receive a connection from a client.
		/// The specified callback action is called when the connection is received.
		/// </summary>
		/// <param name="callback">The action to call when a client connects</param>
		public void WaitForConnectionAsync(Action callback)
		{
			if (callback == null) throw new ArgumentNullException("callback");

			//http://stackoverflow.com/questions/12196315/creating-multiple-named-pipes-listening-async-using-namedpipeserverstream-and-bu
			Stream.BeginWaitForConnection((result) =>
			{
				// Runs on a pool thread. If completing the wait throws, callback is not called.
				try
				{
					Stream.EndWaitForConnection(result);
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				catch (System.IO.IOException)
				{
					return;
				}
				callback();
			}, null);
		}

		/// <summary>
		/// Runs a Task worker that impersonates the client that connected to this pipe.
		/// This is typically done to read the pipe stream.
		/// </summary>
		/// <param name="task">PipeStreamImpersonationWorker task that will be running as the client</param>
		public void RunAsClient(PipeStreamImpersonationWorker task)
		{
			if (task == null) throw new ArgumentNullException("task");
			// The worker runs under the connected client's identity, which the client allowed by
			// connecting with the Impersonation level.
			Stream.RunAsClient(task);
		}

		/// <summary>
		/// Disconnect from the connected client.
		/// </summary>
		public void Disconnect()
		{
			Stream.Disconnect();
		}
		public override void Dispose()
		{
			// A connected client is disconnected before the stream is disposed.
			if (Stream?.IsConnected == true)
				Stream.Disconnect();
			base.Dispose();
		}
	}
}
