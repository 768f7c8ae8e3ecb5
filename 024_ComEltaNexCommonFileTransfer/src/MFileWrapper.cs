/*
 * Wraps a stream as an MMessageWrapper tagged CausalEventType.LMessage, passing the id, stream and
 * int straight to the base class, with an optional BitMap header.
 */
using System;
using System.IO;

using Com.EltaNex.Common.MessageProcessor;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Global;

using Com.DrareNor.Network;
using Com.EltaNex.Common.FileTransfer.Message;

namespace Com.EltaNex.Common.FileTransfer
{
	public class MFileWrapper : MMessageWrapper
	{
		public MFileWrapper(Guid id, Stream f, int l)
			: base(id, CausalEventType.LMessage, f, l) { }

		public MFileWrapper(Guid id, Stream f, int l, BitMap hdr)
			: base(id, CausalEventType.LMessage, f, l, hdr) { }
	}
}
