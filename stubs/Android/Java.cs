// Stand-in for Mono.Android: the Java.* types the app calls (Java.Lang.Object, Class, Java.IO.File, Java.Security.MessageDigest
// hashing for real with System.Security.Cryptography, Java.Text.SimpleDateFormat, Java.Util.Date, Java.Interop).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;

namespace Java.Lang
{
    public interface ICharSequence : IEnumerable<char> { }

    /// <summary>Base of every Java-side object; an array of them converts to one (Android.Runtime.JavaArray) as in Xamarin.</summary>
    public class Object : IDisposable
    {
        public bool IsDisposed { get; private set; }
        public void Dispose() { if (IsDisposed) return; Dispose(true); IsDisposed = true; }
        protected virtual void Dispose(bool disposing) { }
        public static implicit operator Object(Object[] value) => value == null ? null : new Android.Runtime.JavaArray<Object>(value);
    }

    /// <summary>java.lang.String: carries a .NET string (the result of WebView.EvaluateJavascript, a CharSequence).</summary>
    public sealed class String : Object, ICharSequence
    {
        readonly string value;
        public String(string value) { this.value = value ?? ""; }
        public IEnumerator<char> GetEnumerator() => value.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => value;
    }

    public class Class : Object
    {
        public Type Type { get; }
        Class(Type type) { Type = type; }
        public static Class FromType(Type type) => new Class(type);
    }

    public class RuntimeException : System.Exception { public RuntimeException(string message) : base(message) { } }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public static readonly string Separator = "/";
        public string AbsolutePath { get; }
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public File(File parent, string child) : this(System.IO.Path.Combine(parent.AbsolutePath, child)) { }
        public override string ToString() => AbsolutePath;
        public bool Mkdirs() => System.IO.Directory.CreateDirectory(AbsolutePath).Exists;
    }
}

namespace Java.Security
{
    public class NoSuchAlgorithmException : System.Exception { public NoSuchAlgorithmException(string message) : base(message) { } }

    /// <summary>java.security.MessageDigest over .NET's hash algorithms (names as in Java: MD5, SHA-1, SHA-256, SHA-384, SHA-512).</summary>
    public class MessageDigest : Java.Lang.Object
    {
        readonly IncrementalHash hash;
        MessageDigest(HashAlgorithmName name) { hash = IncrementalHash.CreateHash(name); }

        public static MessageDigest GetInstance(string algorithm)
        {
            switch ((algorithm ?? "").ToUpperInvariant().Replace("-", ""))
            {
                case "MD5": return new MessageDigest(HashAlgorithmName.MD5);
                case "SHA": case "SHA1": return new MessageDigest(HashAlgorithmName.SHA1);
                case "SHA256": return new MessageDigest(HashAlgorithmName.SHA256);
                case "SHA384": return new MessageDigest(HashAlgorithmName.SHA384);
                case "SHA512": return new MessageDigest(HashAlgorithmName.SHA512);
                default: throw new NoSuchAlgorithmException(algorithm + " MessageDigest not available");
            }
        }

        public void Update(byte[] input) => hash.AppendData(input);
        public byte[] Digest() => hash.GetHashAndReset();
    }
}

namespace Java.Util
{
    public class Date : Java.Lang.Object
    {
        /// <summary>Milliseconds since 1970-01-01 UTC.</summary>
        public long Time { get; set; }
        public Date(long time) { Time = time; }
    }
}

namespace Java.Text
{
    /// <summary>java.text.SimpleDateFormat parsing the date patterns .NET shares with Java (yyyy, MM, dd, HH, mm, ss), in the local time zone.</summary>
    public class SimpleDateFormat : Java.Lang.Object
    {
        readonly string pattern;
        public SimpleDateFormat(string pattern) { this.pattern = pattern; }

        public Java.Util.Date Parse(string source)
        {
            if (!DateTime.TryParseExact(source, pattern, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var date))
                throw new FormatException("Unparseable date: \"" + source + "\"");
            return new Java.Util.Date(new DateTimeOffset(date).ToUnixTimeMilliseconds());
        }
    }
}

namespace Java.Interop
{
    /// <summary>Keeps the namespace the app imports (none of its members is called).</summary>
    public static class JavaObjectExtensions { }
}
