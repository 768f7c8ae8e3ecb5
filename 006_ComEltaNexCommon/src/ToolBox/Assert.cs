using System;
using System.IO;

namespace Com.EltaNex.Common.ToolBox
{
    /// <summary>
    /// Checks of arguments and state. A bad argument throws an ArgumentException (or one of its
    /// subclasses); anything else the code expected to hold throws InvalidStateException.
    /// </summary>
    public static class Assert
    {
        public static void Argument(object o, String name)
        {
            if (o == null) throw new ArgumentNullException(name);
        }

        public static void String(String s, String name)
        {
            // The message is the code "invalid_string". What counts as valid is
            // StringUtilities.IsValid's rule.
            if (!StringUtilities.IsValid(s)) throw new ArgumentException("invalid_string", name);
        }

        public static void Date(DateTime d, String name)
        {
            // MinValue and MaxValue are taken as unset dates.
            if (d == DateTime.MinValue || d == DateTime.MaxValue) throw new ArgumentOutOfRangeException(name, d, "invalid_date");
        }

        public static void NaturalPositive(int i)
        {
            NaturalPositive(i, "value");
        }

        public static void NaturalPositive(int i, String name)
        {
            // Zero counts as not positive.
            if (i <= 0) throw new ArgumentOutOfRangeException(name, i, "not_natural_positive");
        }

        public static void Directory(String path, String name)
        {
            // The string is checked first, so an invalid path throws ArgumentException rather than
            // DirectoryNotFoundException.
            String(path, name);
            if (!System.IO.Directory.Exists(path)) throw new DirectoryNotFoundException(name + ": " + path);
        }

        public static void IsValid(object o)
        {
            IsValid(o, "invalid_object");
        }

        public static void IsValid(object o, String m)
        {
            if (o == null) throw new InvalidStateException(m);
        }

        /// <summary>
        /// IsValid, State and Create differ only in their message. All three throw
        /// InvalidStateException on null.
        /// </summary>
        public static void State(object o, String name)
        {
            if (o == null) throw new InvalidStateException("invalid_state: " + name);
        }

        public static void Create(object o)
        {
            if (o == null) throw new InvalidStateException("cannot_create");
        }

        public static void True(bool b)
        {
            True(b, "assertion_failed");
        }

        public static void True(bool b, String m)
        {
            if (!b) throw new InvalidStateException(m);
        }

        public static void False(bool b)
        {
            // Without a message, this fails with "assertion_failed", the same as True.
            True(!b);
        }

        public static void False(bool b, String m)
        {
            True(!b, m);
        }

        public static void ReadStream(Stream s)
        {
            // A null stream counts as a failed state, not as a null argument.
            if (s == null || !s.CanRead) throw new InvalidStateException("cannot_read_stream");
        }

        public static void WriteStream(Stream s)
        {
            if (s == null || !s.CanWrite) throw new InvalidStateException("cannot_write_stream");
        }
    }
}
