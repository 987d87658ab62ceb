/*
 * Packetises raw 16-bit linear audio written by the caller into RTP and sends it through the
 * channel. Write stores bytes in a fixed 8000-byte ring buffer. While at least one encoder frame
 * (frame size times two bytes) is buffered, TransmitChunk removes it, encodes it with the
 * channel's outbound codec and sends it. SendDTMF shares the same SSRC and sequence counter, so
 * audio and DTMF packets form one stream. The stream is write-only: Read and Seek throw.
 */
namespace RTP
{
   using System;
   using System.Runtime;
   using System.IO;
   using System.Net.Sockets;
   using System.Security.Cryptography;

   // RTPOutStream
   // Class for sending RTP.  Inherits from Stream and is written
   // to with Write just like any other stream.  The stream is a
   // data stream of raw audio.  It will be converted into RTP by
   // the class itself and sent through the channel given as an
   // argument to the constructor.
   public class RTPOutStream : Stream
   {
     /// <summary>
     /// Ring buffer state: cur is the read index, write the write index and count the bytes held.
     /// Both indexes wrap modulo buffer.Length.
     /// </summary>
     private int          cur = 0;
     private int          write = 0;
     private int          count = 0;
     private byte[]       buffer;
     private RTPChannel   chan;

     /// <summary>
     /// Chosen at random per stream. SSRC and timestamp keep 31 bits; seq starts from 16 random
     /// bits and is cast to ushort when sent, so it wraps at 65536.
     /// </summary>
     private uint         ssrc;
     private uint         seq;
     private uint         timestamp;

     private bool         telephoneEvent;
     private bool         outboundWarn;

     public RTPOutStream(RTPChannel chan)
     {
        buffer = new byte[8000];
        this.chan = chan;
        this.cur = this.write = this.count = 0;
        this.telephoneEvent = false;
        this.outboundWarn = false;

        RNGCryptoServiceProvider    rng =
              new RNGCryptoServiceProvider();
        byte[]                      rbuf = new byte[4];

        rng.GetBytes(rbuf);
        ssrc = (((uint)rbuf[3]) << 24) + (((uint)rbuf[2]) << 16) +
              (((uint)rbuf[1]) << 8) + rbuf[0];
        ssrc &= 0x7FFFFFFF;

        rng.GetBytes(rbuf);
        seq = (((uint)rbuf[1]) << 8) + rbuf[0];

        rng.GetBytes(rbuf);
        timestamp = (((uint)rbuf[3]) << 24) + (((uint)rbuf[2]) << 16) +
              (((uint)rbuf[1]) << 8) + rbuf[0];
        timestamp &= 0x7FFFFFFF;
        rng.Dispose();
     }

     public void EnableTelephoneEvent(bool enable)
     {
        this.telephoneEvent = enable;
     }

     public override bool CanWrite
     {
        get {
           return true;
        }
     }

     public override bool CanSeek
     {
        get {
           return false;
        }
     }

     public override bool CanRead
     {
        get {
           return false;
        }
     }

     /// <summary>
     /// Reports the bytes buffered but not yet sent, not a total written length.
     /// </summary>
     public override long Length
     {
        get {
           return count;
        }
     }

     public override long Position
     {
        get {
           return 0;
        }

        set {
        }
     }

   public override void Flush()
   {
   }

   /// <summary>
   /// Runs under lock(this), taken in Write. The timestamp advances by one frame of samples even
   /// when the channel is down, while seq advances only for packets handed to SendRTP. With frame
   /// size 160, it consumes 320 bytes and moves the timestamp by 160.
   /// </summary>
   private void TransmitChunk(RTPCodec codec)
   {
        RTPPacket      pkt = new RTPPacket();

        pkt.pad = false;
        pkt.ext = false;
        pkt.cc = 0;
        pkt.mark = false;
        pkt.type = (uint)codec.outboundType;
        pkt.timestamp = timestamp;
      this.timestamp += (uint)codec.codec.EncoderFrameSize();
        pkt.ssrc = ssrc;
        pkt.csrc = null;

        // Get the chunk to use for the packet and then
        // encode it into the payload
        byte[]      chunk = Consume(codec.codec.EncoderFrameSize() * 2);

        pkt.payload = codec.codec.FromLinear(chunk);

      if (!this.chan.up) {
         return;
      }
      pkt.seq = (ushort)(this.seq++);
        this.chan.SendRTP(pkt.Assemble());
   }

   /// <summary>
   /// Returns 0 instead of failing when the buffer is empty, so a short read is filled with zero
   /// bytes.
   /// </summary>
   private byte Consume()
   {
      byte     data;

      if (this.count == 0) {
         return 0;
      }

      data = this.buffer[this.cur++];
      this.cur %= buffer.Length;
      this.count --;

      return data;
   }

   private byte[] Consume(int size)
   {
      byte[]      data = new byte[size];

      lock (this) {
         for (int i = 0; i < size; i++) {
            data[i] = Consume();
         }
      }
      return data;
   }

   /// <summary>
   /// When the buffer is full, the oldest byte is discarded by advancing cur, so it keeps the
   /// newest 8000 bytes.
   /// </summary>
   private void Push(byte data)
   {
      // Assumes it's pushing in order so we just drop data
      // at the end so that shouldn't cause too big of a problem
      // since it will get older and older.

      if (count == buffer.Length) {
         cur++;
         count--;
         cur %= buffer.Length;
      }

      buffer[write++] = data;
      write %= buffer.Length;
      count ++;
   }

   private void Push(byte[] data, int offset, int count)
   {
      lock (this) {
         for (int i = offset; i < offset + count; i++) {
            this.Push(data[i]);
         }
      }
   }

   /// <summary>
   /// With no outbound codec yet, the data is dropped and the warning is logged once per stream.
   /// With a 160-sample frame, writing 1000 bytes sends three packets and leaves 40 bytes for the
   /// next Write.
   /// </summary>
   public override void Write(byte[] buffer, int offset, int count)
   {
        RTPCodec    codec;

        codec = this.chan.OutboundCodec();
        if (codec == null) {
       if (!outboundWarn) {
          SIP.Logger.Debug("Could not find outbound codec");
          outboundWarn = true;
       }
      return;
        }

        // Push the new data onto the end of our buffer for processing
        this.Push(buffer, offset, count);

        lock (this) {
         // Send out every complete chunk
           while (this.count >= codec.codec.EncoderFrameSize() * 2) {
              TransmitChunk(codec);
           }
        }
   }

    /// <summary>
    /// Keys outside the sixteen-character set are ignored. The event code is the key's index in
    /// that string, so '5' is 5, '*' is 10, '#' is 11 and 'A' is 12.
    /// </summary>
    public void SendDTMF(char key, int duration)
    {
      string     events = "0123456789*#ABCD";
      RTPCodec   codec = this.chan.SpecificCodec("telephone-event");

      // Events go only to a remote that accepted telephone-event (it has an outbound type).
      if (codec == null || codec.outboundType < 0) {
         SIP.Logger.Debug("Could not find codec for telephone-events");
         return;
      }
      if (events.IndexOf(key) < 0) {
         return;
      }
      /* Convert duration from ms to 8khz timestamp */
      duration = duration * 8000 / 1000;

      RTPPacket      pkt = new RTPPacket();

      pkt.pad = false;
      pkt.ext = false;
      pkt.cc = 0;
      pkt.mark = true;
      pkt.type = (uint)codec.outboundType;
      // Uses the current audio timestamp minus one and does not advance it.
      pkt.timestamp = timestamp - 1;
      pkt.ssrc = ssrc;
      pkt.csrc = null;

      pkt.payload = new byte[4];

      pkt.payload[0] = (byte)events.IndexOf(key);
      pkt.payload[1] = 0x20; /* end of event bit */
      // Duration in 8 kHz units, big-endian: 100 ms gives 800, which is bytes 0x03 and 0x20.
      // Values above 65535 lose their high bits.
      pkt.payload[2] = (byte)((duration >> 8) & 0xFF);
      pkt.payload[3] = (byte)(duration & 0xFF);

      lock (this) {
         // send out twice, at start and end
         pkt.seq = (ushort)(this.seq++);

       // lock(this.chan) is the same monitor SendRTP takes, so up cannot change between the check
       // and both sends. The second copy differs only in seq and in byte 1 having its top bit set
       // (0xA0).
       lock (this.chan) {
          if (this.chan.up) {
             this.chan.SendRTP(pkt.Assemble());
             pkt.seq = (ushort)(this.seq++);
             pkt.payload[1] = 0xA0;
             this.chan.SendRTP(pkt.Assemble());
          }
       }
      }
      SIP.Logger.Debug("DTMF packet sent");
   }

     public override int Read(byte[] buf, int offset, int length)
     {
         throw new NotSupportedException();
     }

     public override long Seek(long pos, SeekOrigin orig)
     {
         throw new NotSupportedException();
     }

     /// <summary>
     /// Ignored, since Length is the buffered byte count.
     /// </summary>
     public override void SetLength(long len)
     {
         return;
     }
  }
}
