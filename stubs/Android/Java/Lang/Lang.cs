// Stand-in for Mono.Android: Java.Lang (the bound Java base types: Object, Throwable, Class, Integer, Runtime, Process).
using System;
using System.Collections.Generic;
using System.IO;

namespace Java.Lang
{
    /// <summary>Base of every bound Java class. There is no Java VM, so Handle stays zero.</summary>
    public class Object : IDisposable
    {
        public IntPtr Handle { get; protected set; }

        public Class Class => Class.FromType(GetType());

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Does nothing in this stub, whereas Xamarin's version removes the instance's registration
        /// with the Java interop runtime.
        /// </summary>
        public void UnregisterFromRuntime()
        {
        }

        /// <summary>
        /// Gives the .NET type name, whereas a bound Java object returns Java's toString, which by
        /// default is the class name, an at sign and a hash code.
        /// </summary>
        public override string ToString() => base.ToString();

        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(bool value) => new Boolean(value);

        public static explicit operator string(Object value) => value?.ToString();
    }

    public interface ICharSequence
    {
    }

    /// <summary>A Java string (boxes a .NET string).</summary>
    public sealed class String : Object, ICharSequence
    {
        readonly string value;

        public String(string value)
        {
            this.value = value;
        }

        public override string ToString() => value;
    }

    public sealed class Integer : Object
    {
        readonly int value;

        public Integer(int value)
        {
            this.value = value;
        }

        public int IntValue() => value;

        public override string ToString() => value.ToString();

        public static explicit operator int(Integer value) => value.value;
    }

    public sealed class Boolean : Object
    {
        readonly bool value;

        public Boolean(bool value)
        {
            this.value = value;
        }

        public bool BooleanValue() => value;

        public override string ToString() => value ? "true" : "false";
    }

    /// <summary>A Java class reference, standing for the .NET type it binds.</summary>
    public sealed class Class : Object
    {
        Class(Type type)
        {
            Type = type;
        }

        public Type Type { get; }

        public string Name => Type.FullName;

        public static Class FromType(Type type) => new Class(type);
    }

    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message)
            : base(message)
        {
        }

        public Throwable(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message)
            : base(message)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException()
        {
        }

        public RuntimeException(string message)
            : base(message)
        {
        }
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    /// <summary>java.lang.Runtime: Exec starts the named program on the host.</summary>
    public class Runtime : Object
    {
        static readonly Runtime runtime = new Runtime();

        public static Runtime GetRuntime() => runtime;

        public virtual Process Exec(string[] progArray)
        {
            // Only standard output is redirected, so the child inherits the host's standard input
            // and error, whereas Java pipes all three streams to the parent.
            var info = new System.Diagnostics.ProcessStartInfo(progArray[0])
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            for (int i = 1; i < progArray.Length; i++)
                info.ArgumentList.Add(progArray[i]);
            try
            {
                return new HostProcess(System.Diagnostics.Process.Start(info));
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                throw new Java.IO.IOException("Cannot run program \"" + progArray[0] + "\": " + e.Message);
            }
        }

        sealed class HostProcess : Process
        {
            readonly System.Diagnostics.Process process;

            public HostProcess(System.Diagnostics.Process process)
            {
                this.process = process;
            }

            public override Stream InputStream => process.StandardOutput.BaseStream;

            public override void Destroy()
            {
                try
                {
                    if (!process.HasExited)
                        process.Kill();
                }
                catch (InvalidOperationException)
                {
                }
            }
        }
    }

    public abstract class Process : Object
    {
        public abstract Stream InputStream { get; }

        public abstract void Destroy();
    }

    public interface IRunnable
    {
        void Run();
    }
}

namespace Java.Lang
{
    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException()
        {
        }

        public IllegalStateException(string message)
            : base(message)
        {
        }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException()
        {
        }

        public IllegalArgumentException(string message)
            : base(message)
        {
        }
    }
}

namespace Java.Lang
{
    public class IndexOutOfBoundsException : RuntimeException
    {
        public IndexOutOfBoundsException(string message)
            : base(message)
        {
        }
    }
}

namespace Java.Lang
{
    public class NullPointerException : RuntimeException
    {
        public NullPointerException(string message)
            : base(message)
        {
        }
    }
}
