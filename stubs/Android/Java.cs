// Stand-in for Mono.Android's Java.Lang and Java.IO bindings: the Java base object, IOException and File.
using System;

namespace Java.Lang
{
    /// <summary>The base of every Java-backed object.</summary>
    public class Object
    {
    }
}

namespace Java.IO
{
    public class IOException : System.Exception
    {
        public IOException(string message, System.Exception cause = null) : base(message, cause) { }
    }

    /// <summary>A path on the phone's file system.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path) => AbsolutePath = System.IO.Path.GetFullPath(path);

        public string AbsolutePath { get; }
    }
}
