// Stand-in for Mono.Android: Java.IO (files, file descriptors and the byte/char streams), over System.IO.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException()
        {
        }

        public IOException(string message)
            : base(message)
        {
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message)
            : base(message)
        {
        }
    }

    /// <summary>java.io.File: a path on the host file system.</summary>
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        public File(File parent, string child)
        {
            Path = System.IO.Path.Combine(parent.Path, child);
        }

        public File(string parent, string child)
        {
            Path = System.IO.Path.Combine(parent, child);
        }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path);
        /// <summary>
        /// Built from the absolute path, so a bare relative name such as "a" gets the working
        /// directory as its parent, where Java returns null for a path that has no parent.
        /// </summary>
        public string Parent => System.IO.Path.GetDirectoryName(AbsolutePath);
        public File ParentFile => Parent == null ? null : new File(Parent);
        public bool IsDirectory => Directory.Exists(Path);
        public bool IsFile => System.IO.File.Exists(Path);

        public virtual bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

        public virtual bool Mkdirs()
        {
            if (Directory.Exists(Path))
                return false;
            Directory.CreateDirectory(Path);
            return true;
        }

        public virtual bool Mkdir()
        {
            if (Directory.Exists(Path) || !Directory.Exists(Parent))
                return false;
            Directory.CreateDirectory(Path);
            return true;
        }

        public virtual bool Delete()
        {
            if (System.IO.File.Exists(Path)) { System.IO.File.Delete(Path); return true; }
            if (Directory.Exists(Path) && Directory.GetFileSystemEntries(Path).Length == 0) { Directory.Delete(Path); return true; }
            return false;
        }

        public override string ToString() => Path;
    }

    /// <summary>An open file handle (the stand-in keeps its path).</summary>
    public sealed class FileDescriptor : Java.Lang.Object
    {
        public FileDescriptor(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public abstract class InputStream : Java.Lang.Object
    {
        public virtual int Read(byte[] b) => Read(b, 0, b.Length);

        public abstract int Read(byte[] b, int off, int len);

        public virtual void Close()
        {
        }

        public virtual Task<int> ReadAsync(byte[] b, int off, int len) => Task.FromResult(Read(b, off, len));
    }

    public abstract class OutputStream : Java.Lang.Object
    {
        public abstract void Write(byte[] b, int off, int len);

        public virtual void Flush()
        {
        }

        public virtual void Close()
        {
        }

        public virtual Task WriteAsync(byte[] b, int off, int len)
        {
            Write(b, off, len);
            return Task.CompletedTask;
        }
    }

    /// <summary>A Java input stream reading a .NET stream (the binding's stream adapters).</summary>
    public class FilterInputStream : InputStream
    {
        protected Stream stream;

        protected FilterInputStream(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>Returns the number of bytes read, or -1 at the end of the stream as Java does.</summary>
        public override int Read(byte[] b, int off, int len)
        {
            int n = stream.Read(b, off, len);
            return n == 0 && len > 0 ? -1 : n;
        }

        public override void Close() => stream.Dispose();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
        }
    }

    public class FilterOutputStream : OutputStream
    {
        protected Stream stream;

        protected FilterOutputStream(Stream stream)
        {
            this.stream = stream;
        }

        public override void Write(byte[] b, int off, int len) => stream.Write(b, off, len);
        public override void Flush() => stream.Flush();
        public override void Close() => stream.Dispose();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
        }
    }

    public class BufferedInputStream : FilterInputStream
    {
        public BufferedInputStream(Stream @in)
            : base(@in)
        {
        }
    }

    public class BufferedOutputStream : FilterOutputStream
    {
        public BufferedOutputStream(Stream @out)
            : base(@out)
        {
        }
    }

    public class FileInputStream : FilterInputStream
    {
        public FileInputStream(File file)
            : base(OpenRead(file.Path))
        {
        }

        public FileInputStream(string name)
            : base(OpenRead(name))
        {
        }

        static Stream OpenRead(string path)
        {
            // A directory also fails this check, and it gets the "No such file or directory"
            // message, where Java reports "(Is a directory)".
            if (!System.IO.File.Exists(path))
                throw new FileNotFoundException(path + " (No such file or directory)");
            return System.IO.File.OpenRead(path);
        }
    }

    public class FileOutputStream : FilterOutputStream
    {
        /// <summary>
        /// Opens the descriptor's path again with FileMode.Create, which truncates the file,
        /// whereas Java writes through the already-open descriptor without truncating it.
        /// </summary>
        public FileOutputStream(FileDescriptor fdObj)
            : base(System.IO.File.Open(fdObj.Path, FileMode.Create, FileAccess.Write))
        {
        }

        public FileOutputStream(File file)
            : base(System.IO.File.Open(file.Path, FileMode.Create, FileAccess.Write))
        {
        }
    }

    public abstract class Reader : Java.Lang.Object
    {
        internal abstract TextReader TextReader { get; }

        public virtual void Close() => TextReader.Dispose();
    }

    public class InputStreamReader : Reader
    {
        readonly StreamReader reader;

        public InputStreamReader(Stream @in)
        {
            reader = new StreamReader(@in);
        }

        internal override TextReader TextReader => reader;
    }

    public class BufferedReader : Reader
    {
        readonly Reader @in;

        public BufferedReader(Reader @in)
        {
            this.@in = @in;
        }

        internal override TextReader TextReader => @in.TextReader;

        public virtual string ReadLine() => TextReader.ReadLine();
    }
}
