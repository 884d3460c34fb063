using System;
using System.IO;
using Android.Content;
using Xunit;

namespace lordaLix.Tests.Droid
{
    /// <summary>
    /// The Droid tests share the application context and AppManager's statics, so they run alone.
    /// </summary>
    [CollectionDefinition("Droid", DisableParallelization = true)]
    public class DroidCollection
    {
    }

    /// <summary>
    /// The device's app folders for the Droid code under test: GetDir and the external files
    /// folder live under one temporary folder per test class.
    /// </summary>
    public class TestDeviceContext : Context
    {
        public string Root { get; }

        public TestDeviceContext()
        {
            Root = Path.Combine(Path.GetTempPath(), "lordaLix.Droid.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
        }

        public override Java.IO.File GetDir(string name, FileCreationMode mode) => new Java.IO.File(Path.Combine(Root, "app_" + name));

        public override Java.IO.File GetExternalFilesDir(string type) => new Java.IO.File(Path.Combine(Root, "files", type ?? ""));

        public static TestDeviceContext Install()
        {
            var context = new TestDeviceContext();
            Android.App.Application.Context = context;
            lordaLix.RT.AppManager.SetStorage(new lordaLix.Droid.Library.DependencyServices.DSStoragePath());
            return context;
        }
    }
}
