/*
 * Holds one RTP packet and converts it to and from the wire form: a 12-byte big-endian fixed
 * header, then the CSRC list, then the payload. Parse serves the receive path and returns null
 * rather than throwing on short datagrams. Assemble builds datagrams for the output stream.
 */
namespace RTP
{
   using System;
   using System.Net.Sockets;

   public class RTPPacket
   {
      public byte   ver;
      public bool   pad;
      public bool   ext;
      public byte   cc;
      public bool   mark;
      public uint   type;
      public ushort seq;
      public uint   timestamp;
      public uint   ssrc;
      public uint[] csrc;
      public byte[] payload;
      public long   received;

      public RTPPacket()
      {
         // New packets default to version 2 and every other field starts at zero or null. Callers
         // must set payload, and csrc when cc is nonzero, before Assemble.
         ver = 2;
      }

      public static RTPPacket Parse(byte[] data)
      {
         RTPPacket         pkt = new RTPPacket();

         if (data.Length < 12) {
        SIP.Logger.Debug("Invalid RTP packet length: " + data.Length);
            return null;
         }
         // The first byte packs version (top two bits), padding, extension and CSRC count. The
         // second packs the marker bit and a 7-bit payload type.
         pkt.ver = (byte)((data[0] & 0xC0) >> 6);
         pkt.pad = ((data[0] & 0x20) > 0 ? true : false);
         pkt.ext = ((data[0] & 0x10) > 0 ? true : false);
         pkt.cc = (byte)((data[0] & 0x0F));
         pkt.mark = ((data[1] & 0x80) > 0 ? true : false);
         pkt.type = (uint)(data[1] & 0x7F);
         pkt.seq = (ushort)((data[2] << 8) + data[3]);
         pkt.timestamp = ((uint)data[4] << 24) + ((uint)data[5] << 16) +
                      ((uint)data[6] << 8) + (uint)data[7];
         pkt.ssrc = ((uint)data[8] << 24) + ((uint)data[9] << 16) +
                      ((uint)data[10] << 8) + (uint)data[11];
         Console.WriteLine("Seq: " + pkt.seq);

         // Each CSRC takes four bytes after the fixed header, so cc 2 needs at least 20 bytes, and
         // the payload then starts at offset 20.
         if (data.Length < 12 + (pkt.cc * 4)) {
        SIP.Logger.Debug("Invalid RTP packet length 2: " + data.Length);
            return null;
         }

         pkt.csrc = new uint[pkt.cc];
         int     i;
         for (i = 0; i < pkt.csrc.Length; i++) {
            pkt.csrc[i] = ((uint)data[12 + (i * 4)] << 24) +
                         ((uint)data[13 + (i * 4)] << 16) +
                         ((uint)data[14 + (i * 4)] << 8) +
                         (uint)data[15 + (i * 4)];
         }

         // The rest of the datagram after the header is the payload
         pkt.payload = new byte[(data.Length - (12 + (i * 4)))];
         // The padding and extension flags are recorded, but the bytes they describe stay in the
         // payload.
         Array.Copy(data, 12 + (i * 4), pkt.payload, 0,
               pkt.payload.Length);

         return pkt;
      }

      public byte[] Assemble()
      {
         int      i;
         // Sized from cc rather than csrc.Length, so cc must not exceed the length of the csrc
         // array.
         byte[]   data = new byte[12 +
             (this.cc * 4) + this.payload.Length];

         // Version 2 shifted left six gives 0x80. A cc above 15 or a type above 127 would spill
         // into neighbouring bits.
         data[0] = (byte)((this.ver << 6) +
               (this.pad ? 0x20 : 0) + (this.ext ? 0x10 : 0) +
               this.cc);
         data[1] = (byte)((this.mark ? 0x80 : 0) + this.type);
         data[2] = (byte)((this.seq >> 8) & 0xFF);
         data[3] = (byte)(this.seq & 0xFF);
         data[4] = (byte)((this.timestamp >> 24) & 0xFF);
         data[5] = (byte)((this.timestamp >> 16) & 0xFF);
         data[6] = (byte)((this.timestamp >> 8) & 0xFF);
         data[7] = (byte)(this.timestamp & 0xFF);
         data[8] = (byte)((this.ssrc >> 24) & 0xFF);
         data[9] = (byte)((this.ssrc >> 16) & 0xFF);
         data[10] = (byte)((this.ssrc >> 8) & 0xFF);
         data[11] = (byte)(this.ssrc & 0xFF);

         for (i = 0; i < this.cc; i++) {
            data[12 + (i * 4)] = (byte)((this.csrc[i] >> 24) & 0xFF);
            data[13 + (i * 4)] = (byte)((this.csrc[i] >> 16) & 0xFF);
            data[14 + (i * 4)] = (byte)((this.csrc[i] >> 8) & 0xFF);
            data[15 + (i * 4)] = (byte)((this.csrc[i]) & 0xFF);
         }
         // i equals cc after the loop, so the payload lands right after the CSRC list.
         this.payload.CopyTo(data, 12 + (i * 4));

         return data;
      }

      /// <summary>
      /// Multi-line debug dump. The CSRC line prints the count, then each id on its own line.
      /// </summary>
      public override string ToString()
      {
         string         str = "Version: " + this.ver + "\n";

         str += "Padding: " + this.pad + "\n";
         str += "Extended: " + this.ext + "\n";
         str += "CC: " + this.cc + "\n";
         str += "Mark: " + this.mark + "\n";
         str += "Type: " + this.type + "\n";
         str += "Seq: " + this.seq + "\n";
         str += "Timestamp: " + this.timestamp + "\n";
         str += "SSRC: " + this.ssrc + "\n";
         str += "CSRC: " + this.cc + "\n";

         for (int i = 0; i < this.cc; i++) {
            str += "  " + this.csrc[i] + "\n";
         }

         return str;
      }
      
   }
}
