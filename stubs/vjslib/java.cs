// Stands in for the J# runtime (vjslib): the java.io streams and the java.util.zip.ZipOutputStream
// that the zip download writes, handed on to System.IO and System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;

namespace java.io
{
	/// <summary>
	/// Raised when a stream operation fails; wraps the System.IO error.
	/// </summary>
	public class IOException : System.Exception
	{
		public IOException(string message, System.Exception inner) : base(message, inner)
		{
		}
	}

	/// <summary>
	/// A byte source; only closing is used.
	/// </summary>
	public abstract class InputStream
	{
		public abstract void close();
	}

	/// <summary>
	/// A byte sink writing to the System.IO stream set by the subclass.
	/// </summary>
	public abstract class OutputStream
	{
		internal Stream stream;

		public virtual void write(byte[] b, int off, int len)
		{
			Run(delegate { stream.Write(b, off, len); });
		}

		public virtual void close()
		{
			Run(delegate { stream.Dispose(); });
		}

		internal static void Run(Action action)
		{
			try
			{
				action();
			}
			catch (System.IO.IOException e)
			{
				throw new IOException(e.Message, e);
			}
		}
	}

	/// <summary>
	/// Creates (or truncates) the named file and writes to it.
	/// </summary>
	public class FileOutputStream : OutputStream
	{
		public FileOutputStream(string name)
		{
			stream = new FileStream(name, FileMode.Create, FileAccess.Write);
		}
	}
}

namespace java.util.zip
{
	/// <summary>
	/// Names one file inside the zip.
	/// </summary>
	public class ZipEntry
	{
		internal readonly string name;

		public ZipEntry(string name)
		{
			this.name = name;
		}
	}

	/// <summary>
	/// Writes a zip archive onto another stream: putNextEntry starts an entry, write adds its
	/// bytes, closeEntry ends it and close writes the directory and closes the target stream.
	/// </summary>
	public class ZipOutputStream : java.io.OutputStream
	{
		private readonly ZipArchive archive;
		private CompressionLevel level = CompressionLevel.Optimal;

		public ZipOutputStream(java.io.OutputStream @out)
		{
			archive = new ZipArchive(@out.stream, ZipArchiveMode.Create, false);
		}

		/// <summary>
		/// Level 0 stores entries, 1 to 5 compress fast, 6 to 9 compress best.
		/// </summary>
		public void setLevel(int level)
		{
			this.level = level == 0 ? CompressionLevel.NoCompression : level <= 5 ? CompressionLevel.Fastest : CompressionLevel.Optimal;
		}

		public void putNextEntry(ZipEntry e)
		{
			closeEntry();
			Run(delegate { stream = archive.CreateEntry(e.name, level).Open(); });
		}

		public void closeEntry()
		{
			if (stream != null)
			{
				base.close();
				stream = null;
			}
		}

		public override void close()
		{
			closeEntry();
			Run(archive.Dispose);
		}
	}
}
