/*
 * Declares the message contract: an id, an encoded byte length, and encoding into or decoding from
 * a byte array or ArraySegment at an offset. Handlers try to process raw bytes together with their
 * header.
 */
namespace Com.DrareNor.Network.Message {
   using System;
   using Com.EltaNex.Common.Network;
   using buffer = System.ArraySegment<byte>;

   public interface INetMessage {
      short MessageId { get; }
      int ByteLength { get; }
      int Encode (byte[] buffer, int offset);
      int Encode (ArraySegment<byte> buffer, int offset);
      void Decode (byte[] buffer, int offset, int length);
      void Decode (ArraySegment<byte> buffer, int offset, int length);
   }

   public interface INetMessageHandler {
      bool TryHandle (ConnectionContext ctxt, AMessageHeader head, byte[] msg);
   }
}
