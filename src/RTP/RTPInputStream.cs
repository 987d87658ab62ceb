/*
 * Turns incoming RTP packets into timed audio delivery. The receive path calls Process, which
 * routes each packet to a Participant keyed by SSRC. A background thread started by Start wakes
 * every 5 to 20 ms, asks the participants when the next frame is due, and calls Deliver to hand
 * frames and padding to the callback. A single Mutex guards the participant list and callback. The
 * delivery thread holds it except while sleeping, so Process runs only between delivery passes.
 */
namespace RTP
{
   using System;
   using System.Runtime;
   using System.Collections;
   using System.Threading;

   public class RTPInputStream
   {
      private RTPChannel      chan;
      private Mutex           mutex;

      private RTPCallback     callback;

      private Thread          thread;
      private bool            active;

      private Jitter          jitter;

      private long            startSeq;

      private long            totalPkts;
      private long            lostPkts;

      private ArrayList       participants;

      private long            nextDeliveryTS;

   public RTPInputStream(RTPChannel chan)
   {
      this.chan = chan;
      this.mutex = new Mutex();
      this.active = false;
      this.jitter = new Jitter(200, 160, 400, true);
      this.participants = new ArrayList();
      this.callback = null;

      this.nextDeliveryTS = -1;
   }

   /// <summary>
   /// Must be set before any participant exists, because Deliver calls the callback without a null
   /// check.
   /// </summary>
   public void SetCallback(RTPCallback callback)
   {
      this.mutex.WaitOne();
      this.callback = callback;
      this.mutex.ReleaseMutex();
   }

   /// <summary>
   /// Sets active before the thread exists. Marking the thread as background keeps it from holding
   /// the process open.
   /// </summary>
   public void Start()
   {
      active = true;

      SIP.Logger.Debug("Starting delivery thread");
      this.thread = new Thread(new ThreadStart(this.DeliveryThread));
      thread.Name = "RTP delivery thread";
      thread.IsBackground = true;
      thread.Start();
      SIP.Logger.Debug("Delivery thread started");
   }

   /// <summary>
   /// Only clears the flag. The thread notices at the top of its next loop, after at most one more
   /// sleep and Deliver, and then releases the mutex.
   /// </summary>
   public void Stop()
   {
      this.mutex.WaitOne();
      this.active = false;
      this.mutex.ReleaseMutex();
   }

   /// <summary>
   /// Returns the earliest Participant.NextDelivery value in milliseconds, or -1 when there are no
   /// participants.
   /// </summary>
   public long NextDelivery()
   {
      long     next = -1;

      for (int i = 0; i < this.participants.Count; i++) {
         Participant part = (Participant)this.participants[i];
         long     tick = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

         if (tick % 20 != 0) {
            tick += (20 - (tick % 20));
         }
         if (next < 0 || part.NextDelivery() < next) {
            next = part.NextDelivery();
         }
      }

      return next;
   }

   /// <summary>
   /// Runs until Stop. The sleep is the next due time minus now in ms, clamped: 40 becomes 20, 3
   /// becomes 5 and 13 stays 13. Zero or less (already due, or no participants) skips the sleep,
   /// but the mutex is still released and retaken so Process can get in.
   /// </summary>
   public void DeliveryThread()
   {
      SIP.Logger.Debug("DeliveryThread started");
      this.mutex.WaitOne();

      while (active) {
         long     now = DateTime.Now.Ticks;
         long     diff = this.NextDelivery();

         if (diff < 0) {
            diff = 0;
         } else {
            diff -= now / TimeSpan.TicksPerMillisecond;
         }
         if (diff > 20) {
            diff = 20;
         } else if (diff > 0 && diff < 5) {
        diff = 5;
     }
         if (diff > 0) {
            this.mutex.ReleaseMutex();
            Thread.Sleep((int)diff);
            this.mutex.WaitOne();
         } else {
            SIP.Logger.Debug("No sleep: " + diff);
            this.mutex.ReleaseMutex();
            this.mutex.WaitOne();
         }
         this.Deliver();
      }
      this.mutex.ReleaseMutex();
      SIP.Logger.Debug("DeliveryThread terminated");
   }

   /// <summary>
   /// Returns the requested number of zero-valued 16-bit samples. A count of zero gives an empty
   /// array.
   /// </summary>
   public short[] Silence(int samples)
   {
      short[]     buffer = new short[samples];

      for (int i = 0; i < samples; i++) {
         buffer[i] = 0;
      }

      return buffer;
   }

   /// <summary>
   /// Called with the mutex held. Only the first participant added, i.e. the first SSRC heard, is
   /// played, and a frame is fetched only once its due time has passed. If the callback's buffered
   /// amount is more than 160 below its target delay, the gap is padded: delay 800 and size 500
   /// pads 300. Always returns 20.
   /// </summary>
   public int Deliver()
   {
     long       now = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
     short []   buf = null;
     short []   pad = null;

     // Audio is delivered from the first participant only.
     Participant        part = null;

     for (int i = 0; i < this.participants.Count; i++) {
        part = (Participant)this.participants[i];
        break;
     }

     if (part != null) {
        if (now >= part.NextDelivery()) {
           buf = part.NextFrame((ulong)now);
        }
        if (buf != null) {
           callback.DataDelivery(buf);
        }

        int       bsize = callback.BufferSize();
        int       bdelay = callback.BufferDelay();

        if (bsize < bdelay - 160) {
          Console.WriteLine("Padding for audio");
          pad = part.Pad(bdelay - bsize, (ulong)now);
        } else {
          pad = null;
        }

        if (pad != null) {
           callback.DataDelivery(pad);
        }
     }
     return 20;
   }

   /// <summary>
   /// Runs on the socket receive thread and blocks while the delivery thread holds the mutex. An
   /// unknown SSRC gets a new Participant appended, so arrival order decides which source Deliver
   /// plays.
   /// </summary>
   public void Process(RTPPacket pkt)
   {
      Participant    part = null;

      this.mutex.WaitOne();
      for (int i = 0; i < this.participants.Count; i++) {
         part = (Participant)this.participants[i];
         if (part.ssrc == pkt.ssrc) {
            break;
         }
         part = null;
      }

      if (part == null) {
         part = new Participant(this.chan, pkt.ssrc);
         this.participants.Add(part);
      }

      part.Process(pkt);
      this.mutex.ReleaseMutex();
   }
   }
}
