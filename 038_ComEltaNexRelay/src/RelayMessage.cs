/*
 * Wraps a slice of a byte buffer for relaying and lets later messages be merged into it while room
 * remains, keeping each merged message's callback and state. After sending, InvokeCallbacks fires
 * this message's callback and every merged one, once, with the completion flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Com.EltaNex.Relay
{
    public class RelayMessage 
    {
        /// <summary>
        /// Works out to 24 bytes: 16 single bytes plus two 4-byte ints.
        /// </summary>
        public const int AUTH_HEAD_SIZE = sizeof(byte)*16 + sizeof(int)*2;
        public const int MSG_HEAD_SIZE  = sizeof(byte)*36+ sizeof(int)*1;

        public byte[] Buffer;

        readonly public int Offset = 0;
        private int _count;
        public bool invoked = false;

        private readonly AsyncCallback _callback = null;
        private readonly object _aSyncResult = null;

        private List<AsyncCallback> _callbacks = null;
        private List<object> _asrObjs = null;

        public RelayMessage(byte[] buf, int offset, int count)
        {
            this.Offset = offset;
            this._count = count;
            this.Buffer = buf;
        }

        public RelayMessage(byte[] buf, int offset, int count, AsyncCallback cb, object ar)
        {
            this.Offset = offset;
            this._count = count;
            this.Buffer = buf;
            this._callback = cb;
            this._aSyncResult = ar;
        }

        public int Count { get { return _count; } }
        public AsyncCallback ASyncCallback { get { return _callback; } }
        public object ASyncResultObject { get { return _aSyncResult; } }

        /// <summary>
        /// Writes msg right after the current data, so Buffer must have free space after
        /// Offset+Count; with Offset 0, count 100, msg.Count 30 and a 120-byte buffer, 130 exceeds
        /// 120 and nothing changes.
        /// </summary>
        public bool TryAppend(RelayMessage msg)
        {
            if (Buffer.Length < Offset + _count + msg.Count)
                return false;
            
            Array.Copy(msg.Buffer, msg.Offset, Buffer, Offset + _count, msg.Count);
            _count += msg.Count;

            if (msg._callback != null)
            {
                // Both lists are created together and filled in step, so index i pairs a callback
                // with its state object.
                if (_callbacks == null)
                {
                    _callbacks = new List<AsyncCallback>();
                    _asrObjs = new List<object>();
                }
                _callbacks.Add(msg._callback);
                _asrObjs.Add(msg._aSyncResult);
            }

            return true;
        }

        public void InvokeCallbacks(bool completed)
        {
            // Only the first caller passes the flag check; later calls return without firing
            // anything.
            lock (this)
            {
                if (invoked == true) return;
                invoked = true;
            }

            try
            {
                if (_callback != null)
                    _callback.BeginInvoke(new AsyncRelayResult(_aSyncResult, completed), null, null);

                if (_callbacks != null)
                {
                    for (int i = 0; i < _callbacks.Count; i++)
                        _callbacks[i].BeginInvoke(new AsyncRelayResult(_asrObjs[i], completed), null, null);
                }
            }
            catch (System.Exception ex)
            {
                // A throw here ends the loop, so callbacks after it are not started.
                System.Diagnostics.Trace.WriteLine("Error.InvokeCbs: " + ex);
            }
        }
    }
}
