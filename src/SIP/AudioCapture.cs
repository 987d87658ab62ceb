/*
 * Captures mono 16-bit PCM at 8000 Hz from a DirectSound capture device and writes it to a
 * caller-supplied stream in 320-byte blocks (160 samples, 20 ms). The constructor sets up a
 * circular capture buffer with a notification at the last byte of each block, all signalling one
 * AutoResetEvent. Start launches a background thread that waits on that event and copies every
 * whole block behind the read cursor. Stop halts the buffer, clears the flag and sets the event so
 * the thread can leave its wait.
 */
using System.Threading;
using System.IO;
using Microsoft.DirectX.DirectSound;
using Device = Microsoft.DirectX.DirectSound.Device;

namespace SIP
{
  public class AudioCapture
  {
    private Capture device;
    private CaptureBuffer buffer;

    private AutoResetEvent soundEvent;
    private Notify soundNotify;

    private bool capturing;
    private Thread captureThread;
    private int capturePos;

    private Stream stream;

    public AudioCapture(Capture device)
    {
      CaptureBufferDescription desc;
      WaveFormat fmt = new WaveFormat();

      capturing = false;
      
      this.device = device;

      capturePos = 0;

      fmt.FormatTag = WaveFormatTag.Pcm;
      fmt.BitsPerSample = 16;
      fmt.BlockAlign = 2;
      fmt.Channels = 1;
      fmt.SamplesPerSecond = 8000;
      fmt.AverageBytesPerSecond = 16000;

      desc = new CaptureBufferDescription();
      // At 16000 bytes per second, 3200 bytes hold 200 ms, or ten 320-byte blocks; the thread's
      // wraparound arithmetic depends on this size.
      desc.BufferBytes = 3200;
      desc.Format = fmt;
      desc.WaveMapped = true;

      buffer = new CaptureBuffer(desc, device);
      soundNotify = new Notify(buffer);

      BufferPositionNotify[] bufferPositionNotify = new BufferPositionNotify[10];

      soundEvent = new System.Threading.AutoResetEvent(false);
      for (int i=0; i<bufferPositionNotify.Length; i++)
      {
        // Offsets 319, 639, … 3199 fall on the final byte of each block, so the event fires as
        // each block fills.
        bufferPositionNotify[i].Offset = i * 320 + 319;
        bufferPositionNotify[i].EventNotifyHandle = soundEvent.Handle; 
      }
      soundNotify.SetNotificationPositions(bufferPositionNotify);
    }

    /// <summary>
    /// Returns false when capture is already running. The thread is started before the buffer so
    /// that no early notification is missed.
    /// </summary>
    public bool Start(Stream stream)
    {
      if (capturing)
      {
        return false;
      }

      this.stream = stream;

      capturing = true;
      captureThread = new Thread(new ThreadStart(this.SoundBufferThread));
      captureThread.IsBackground = true;
      captureThread.Start();

      buffer.Start(true);

      return true;
    }

    // Thread which delivers incoming audio data to the RTP channel
    private void SoundBufferThread()
    {
      int diff;
      int curCapture, curRead;
      byte[] data;

      while (capturing)
      {
        soundEvent.WaitOne(Timeout.Infinite, true);

        buffer.GetCurrentPosition(out curCapture, out curRead);
        // Distance from where the last read stopped to the read cursor, with wraparound; for
        // example, a read cursor at 320 and a last read at 2880 give 640.
        diff = curRead - capturePos;
        if (diff < 0)
        {
          diff += 3200;
        }
        // Rounds down to whole blocks: a distance of 700 bytes reads 640 and leaves 60 for a later
        // pass.
        diff -= diff % 320;
        if (diff > 0)
        {
          data = (byte[])buffer.Read(capturePos, typeof(byte), LockFlag.None, diff);
          capturePos += diff;
          capturePos %= 3200;
          stream.Write(data, 0, data.Length);
        }
      }
    }

    public void Stop()
    {
      if (!capturing)
      {
        return;
      }

      buffer.Stop();
      capturing = false;
      // Wakes the thread so that it sees the cleared flag. It may copy one last batch before the
      // loop condition is checked.
      soundEvent.Set();
    }
  }
}
