namespace RTP
{
   using System;
   using System.Collections;

   // Participant
   //
   // The receive side of one remote source (SSRC): packets are decoded
   // through the channel's inbound codec, held in sequence order in a
   // jitter buffer and handed on in 20 ms frames. RTPInputStream calls
   // it with its mutex held.
   public class Participant
   {
      public uint             ssrc;

      private RTPChannel      chan;
      private Jitter          jitter;
      private ArrayList       queue;
      private int             queued;
      private uint            seqWrap;
      private long            lastSeq;
      private long            played;
      private long            nextDelivery;

      private const int       frameSamples = 160;
      private const int       frameMs = 20;

      public Participant(RTPChannel chan, uint ssrc)
      {
         this.chan = chan;
         this.ssrc = ssrc;
         this.jitter = new Jitter(60, 20, 200, true);
         this.queue = new ArrayList();
         this.queued = 0;
         this.seqWrap = 0;
         this.lastSeq = -1;
         this.played = -1;
         this.nextDelivery = -1;
      }

      private static long Now()
      {
         return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
      }

      public void Process(RTPPacket pkt)
      {
         // Payloads that are not audio (telephone-event) have no inbound codec.
         RTPCodec    codec = this.chan.InboundCodec((int)pkt.type);

         if (codec == null) {
            return;
         }
         short[]     data = codec.codec.ToLinear(pkt.payload);

         if (data == null) {
            return;
         }
         long        now = Now();

         if (this.lastSeq >= 0 && pkt.seq < (this.lastSeq & 0xFFFF) &&
               (this.lastSeq & 0xFFFF) - pkt.seq > 32768) {
            this.seqWrap++;
         }
         RTPData     d = new RTPData(pkt, data, this.seqWrap);

         d.received = (ulong)now;
         // Too late: its place has already been played.
         if (d.seq <= this.played) {
            return;
         }
         if (d.seq > this.lastSeq) {
            this.lastSeq = d.seq;
         }
         this.jitter.Update(pkt.timestamp / 8, (uint)now);

         int         i = this.queue.Count;

         while (i > 0 && ((RTPData)this.queue[i - 1]).seq >= d.seq) {
            if (((RTPData)this.queue[i - 1]).seq == d.seq) {
               return;
            }
            i--;
         }
         this.queue.Insert(i, d);
         this.queued += data.Length;

         // The first packet after silence waits for the jitter buffer to fill.
         if (this.nextDelivery < 0) {
            this.nextDelivery = now + this.jitter.Current;
         }
         // Keep the delay bounded: drop the oldest audio when far more than the buffer holds.
         while (this.queue.Count > 1 &&
               this.queued > this.jitter.CurrentSamples(8000) + 4 * frameSamples) {
            RTPData  old = (RTPData)this.queue[0];

            this.queued -= old.data.Length - old.consumed;
            this.played = old.seq;
            this.queue.RemoveAt(0);
         }
      }

      // Time (ms) the next frame is due; none is due before the first packet.
      public long NextDelivery()
      {
         if (this.nextDelivery < 0) {
            return long.MaxValue;
         }
         return this.nextDelivery;
      }

      public short[] NextFrame(ulong now)
      {
         if (this.nextDelivery < 0) {
            return null;
         }
         if (this.queued == 0) {
            // Ran dry: wait for the buffer to fill again.
            this.nextDelivery = -1;
            return null;
         }
         this.nextDelivery += frameMs;
         if (this.nextDelivery < (long)now - 5 * frameMs) {
            this.nextDelivery = (long)now + frameMs;
         }

         short[]     frame = new short[Math.Min(frameSamples, this.queued)];
         int         n = 0;

         while (n < frame.Length) {
            RTPData  d = (RTPData)this.queue[0];
            int      take = Math.Min(frame.Length - n, d.data.Length - d.consumed);

            Array.Copy(d.data, d.consumed, frame, n, take);
            d.consumed += take;
            n += take;
            if (d.consumed == d.data.Length) {
               d.delivery = now;
               this.played = d.seq;
               this.queue.RemoveAt(0);
            }
         }
         this.queued -= n;
         return frame;
      }

      // Silence to fill the player when it runs short of audio.
      public short[] Pad(int samples, ulong now)
      {
         return new short[samples];
      }
   }
}
