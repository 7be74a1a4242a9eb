/*
 * Wraps a path to a file in an injected file system as a disposable handle that deletes the file
 * on Dispose or finalization, after which Path, OpenRead and OpenWrite throw
 * ObjectDisposedException. Also declares an exception for a missing zip entry.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Runtime.Serialization;


namespace SelviZa.Stelvio.Core.IO
{
	public sealed class TempFile : ITempFile
	{
		private readonly IFileSystem _fileSystem;
		private string _path;


		public TempFile(IFileSystem fileSystem, string path)
		{
			if (String.IsNullOrEmpty(path))
				throw new ArgumentNullException(nameof(path));

			_fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
			_path = path;
		}

		public Stream OpenRead()
		{
			return _fileSystem.File.OpenRead(Path);
		}

		public Stream OpenWrite()
		{
			return _fileSystem.File.OpenWrite(Path);
		}

		public string Path
		{
			get
			{
				if (null == _path)
					throw new ObjectDisposedException(nameof(TempFile));
				return _path;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// A null path marks the handle disposed, so repeated Dispose calls and a later
			// finalizer do nothing.
			if (_path == null)
				return;

			// A failed delete is ignored; the path is still cleared.
			try
			{
				_fileSystem.File.Delete(_path);
			}
			catch
			{ }
			_path = null;
		}

		~TempFile()
		{
			Dispose(false);
		}
	}

	[Serializable]
	public class ZipEntryNotFoundException : Exception
	{
		public ZipEntryNotFoundException()
		{ }

		public ZipEntryNotFoundException(string message) : base(message)
		{ }

		protected ZipEntryNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
		{ }
	}
}
