// Stand-in for Mono.Android: Java.Lang.Object, the base of every bound Java class.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public IntPtr Handle { get; protected set; }

        public virtual void Dispose()
        {
        }
    }
}
