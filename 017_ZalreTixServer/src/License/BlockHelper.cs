/*
 * Stores, reads and deletes one text message in the shared configuration storage under one fixed
 * key. The setter turns the string into UTF-16 bytes and then Base64, and the getter reverses both
 * steps, so the value survives a store that keeps strings. All three members catch every exception
 * and write it to trace output. On failure a caller gets an empty string or a silent no-op, never
 * an exception.
 */
using System;
using System.Diagnostics;
using System.Text;
using Com.EltaNex.Common.Configuration;

namespace ZalreTix.Server.License
{
    public static class BlockHelper
    {
        /// <summary>
        /// Fixed storage key for the message; Delete, the getter and the setter must all use this
        /// same value to reach the same entry.
        /// </summary>
        private const string CONST_BLCK_KEY = "4FEED863-A368-47d4-8276-ED84F1AFE9A2";

        public static void Delete()
        {
            try {

                // When the storage returns null, Delete simply does nothing.
                var cStrg = AConfigStorage.Get();
                if (cStrg != null)
                {
                    cStrg.Delete(CONST_BLCK_KEY);
                }
            }
            catch(Exception exc)
            {
                Trace.WriteLine(String.Concat("!> BMD =", exc));
            }
        }

        public static string Message
        {
            get
            {
                var m = string.Empty;
                try {

                    var cStrg = AConfigStorage.Get();
                    if (cStrg != null)
                    {
                        // A missing key leaves m as the empty string, so callers cannot tell "no
                        // message" from an empty saved message.
                        if (cStrg.ContainsKey(CONST_BLCK_KEY))
                        {
                            var sVal = cStrg.Get(CONST_BLCK_KEY);

                            // Malformed Base64 throws a FormatException, which is caught below,
                            // and the getter then returns the empty string.
                            var b = Convert.FromBase64String(sVal);

                            m = Encoding.Unicode.GetString(b);
                        }
                    }
                }
                catch (Exception exc)
                {
                    Trace.WriteLine(String.Concat("!> BMS =", exc));
                }

                return m;
            }
            set
            {
                try
                {
                    // Writes are dropped, not queued, until the storage reports it is initialized.
                    if (!AConfigStorage.IsInitialized) return;
                    var cStrg = AConfigStorage.Get();
                    if (cStrg != null)
                    {
                        // A null value makes GetBytes throw; the catch below traces it and nothing
                        // is saved.
                        var b = Encoding.Unicode.GetBytes(value);

                        cStrg.Save(CONST_BLCK_KEY, Convert.ToBase64String(b));
                    }
                }
                catch (Exception exc)
                {
                    Trace.WriteLine(String.Concat("!> BMG =", exc));
                }
            }
        }
    }
}
