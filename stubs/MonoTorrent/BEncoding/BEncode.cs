// Stand-in for MonoTorrent.BEncoding (a private MonoTorrent fork no registry serves): bencoding as the
// callers use it — strings, numbers, lists and dictionaries, encoded and decoded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MonoTorrent.BEncoding
{
    public interface IBEncodedValue
    {
        byte[] Encode();
        void Encode(Stream s);
    }

    public static class BEncode
    {
        public static IBEncodedValue Decode(byte[] data)
        {
            if (data == null) throw new ArgumentNullException("data");
            int pos = 0;
            IBEncodedValue v = Read(data, ref pos);
            return v;
        }

        private static IBEncodedValue Read(byte[] d, ref int pos)
        {
            if (pos >= d.Length) throw new BEncodingException("Unexpected end of data");
            switch ((char)d[pos])
            {
                case 'i':
                {
                    int end = Array.IndexOf(d, (byte)'e', pos);
                    if (end < 0) throw new BEncodingException("Unterminated number");
                    long n = long.Parse(Encoding.ASCII.GetString(d, pos + 1, end - pos - 1));
                    pos = end + 1;
                    return new BEncodedNumber(n);
                }
                case 'l':
                {
                    pos++;
                    BEncodedList l = new BEncodedList();
                    while (pos < d.Length && d[pos] != 'e') l.Add(Read(d, ref pos));
                    if (pos >= d.Length) throw new BEncodingException("Unterminated list");
                    pos++;
                    return l;
                }
                case 'd':
                {
                    pos++;
                    BEncodedDictionary dic = new BEncodedDictionary();
                    while (pos < d.Length && d[pos] != 'e')
                    {
                        BEncodedString key = Read(d, ref pos) as BEncodedString;
                        if (key == null) throw new BEncodingException("Dictionary key is not a string");
                        dic[key] = Read(d, ref pos);
                    }
                    if (pos >= d.Length) throw new BEncodingException("Unterminated dictionary");
                    pos++;
                    return dic;
                }
                default:
                {
                    int colon = Array.IndexOf(d, (byte)':', pos);
                    int len;
                    if (colon < 0 || !int.TryParse(Encoding.ASCII.GetString(d, pos, colon - pos), out len) || len < 0 || colon + 1 + len > d.Length)
                        throw new BEncodingException("Invalid string at " + pos);
                    byte[] b = new byte[len];
                    Buffer.BlockCopy(d, colon + 1, b, 0, len);
                    pos = colon + 1 + len;
                    return new BEncodedString(b);
                }
            }
        }

        internal static byte[] ToBytes(IBEncodedValue v)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                v.Encode(ms);
                return ms.ToArray();
            }
        }

        internal static void WriteAscii(Stream s, string text)
        {
            byte[] b = Encoding.ASCII.GetBytes(text);
            s.Write(b, 0, b.Length);
        }
    }

    public class BEncodingException : Exception
    {
        public BEncodingException(string message) : base(message) { }
    }

    public class BEncodedString : IBEncodedValue, IComparable<BEncodedString>
    {
        private byte[] textBytes;

        public BEncodedString() : this(new byte[0]) { }
        public BEncodedString(string text) : this(Encoding.UTF8.GetBytes(text)) { }
        public BEncodedString(byte[] bytes) { textBytes = bytes; }

        public string Text
        {
            get { return Encoding.UTF8.GetString(textBytes); }
            set { textBytes = Encoding.UTF8.GetBytes(value); }
        }

        public byte[] TextBytes { get { return textBytes; } }

        public static BEncodedString FromUTF8(string text) { return new BEncodedString(text); }

        public static implicit operator BEncodedString(string value) { return new BEncodedString(value); }

        public byte[] Encode() { return BEncode.ToBytes(this); }

        public void Encode(Stream s)
        {
            BEncode.WriteAscii(s, textBytes.Length + ":");
            s.Write(textBytes, 0, textBytes.Length);
        }

        public int CompareTo(BEncodedString other)
        {
            int n = Math.Min(textBytes.Length, other.textBytes.Length);
            for (int i = 0; i < n; i++)
                if (textBytes[i] != other.textBytes[i]) return textBytes[i].CompareTo(other.textBytes[i]);
            return textBytes.Length.CompareTo(other.textBytes.Length);
        }

        public override bool Equals(object obj)
        {
            BEncodedString o = obj as BEncodedString;
            return o != null && CompareTo(o) == 0;
        }

        public override int GetHashCode()
        {
            int h = 17;
            foreach (byte b in textBytes) h = h * 31 + b;
            return h;
        }

        public override string ToString() { return Text; }
    }

    public class BEncodedNumber : IBEncodedValue
    {
        public BEncodedNumber(long number) { Number = number; }

        public long Number { get; set; }

        public static implicit operator BEncodedNumber(long value) { return new BEncodedNumber(value); }

        public byte[] Encode() { return BEncode.ToBytes(this); }
        public void Encode(Stream s) { BEncode.WriteAscii(s, "i" + Number + "e"); }

        public override bool Equals(object obj)
        {
            BEncodedNumber o = obj as BEncodedNumber;
            return o != null && o.Number == Number;
        }

        public override int GetHashCode() { return Number.GetHashCode(); }
        public override string ToString() { return Number.ToString(); }
    }

    public class BEncodedList : List<IBEncodedValue>, IBEncodedValue
    {
        public byte[] Encode() { return BEncode.ToBytes(this); }

        public void Encode(Stream s)
        {
            s.WriteByte((byte)'l');
            foreach (IBEncodedValue v in this) v.Encode(s);
            s.WriteByte((byte)'e');
        }
    }

    public class BEncodedDictionary : IBEncodedValue, IDictionary<BEncodedString, IBEncodedValue>
    {
        private readonly SortedDictionary<BEncodedString, IBEncodedValue> items =
            new SortedDictionary<BEncodedString, IBEncodedValue>(Comparer<BEncodedString>.Create((a, b) => a.CompareTo(b)));

        public IBEncodedValue this[BEncodedString key]
        {
            get { return items[key]; }
            set { items[key] = value; }
        }

        public void Add(BEncodedString key, IBEncodedValue value) { items.Add(key, value); }
        public void Add(BEncodedString key, BEncodedString value) { items.Add(key, value); }
        public bool ContainsKey(BEncodedString key) { return items.ContainsKey(key); }
        public bool Remove(BEncodedString key) { return items.Remove(key); }
        public bool TryGetValue(BEncodedString key, out IBEncodedValue value) { return items.TryGetValue(key, out value); }
        public ICollection<BEncodedString> Keys { get { return items.Keys; } }
        public ICollection<IBEncodedValue> Values { get { return items.Values; } }
        public int Count { get { return items.Count; } }
        public bool IsReadOnly { get { return false; } }
        public void Clear() { items.Clear(); }

        public void Add(KeyValuePair<BEncodedString, IBEncodedValue> item) { items.Add(item.Key, item.Value); }
        public bool Contains(KeyValuePair<BEncodedString, IBEncodedValue> item) { return ((ICollection<KeyValuePair<BEncodedString, IBEncodedValue>>)items).Contains(item); }
        public void CopyTo(KeyValuePair<BEncodedString, IBEncodedValue>[] array, int index) { items.CopyTo(array, index); }
        public bool Remove(KeyValuePair<BEncodedString, IBEncodedValue> item) { return ((ICollection<KeyValuePair<BEncodedString, IBEncodedValue>>)items).Remove(item); }
        public IEnumerator<KeyValuePair<BEncodedString, IBEncodedValue>> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }

        public byte[] Encode() { return BEncode.ToBytes(this); }

        /// <summary>The dictionary encoded; bencoding is bytes, so the encoding only names the callers' text form.</summary>
        public byte[] Encode(Encoding encoding) { return Encode(); }

        public void Encode(Stream s)
        {
            s.WriteByte((byte)'d');
            foreach (KeyValuePair<BEncodedString, IBEncodedValue> kv in items)
            {
                kv.Key.Encode(s);
                kv.Value.Encode(s);
            }
            s.WriteByte((byte)'e');
        }
    }
}
