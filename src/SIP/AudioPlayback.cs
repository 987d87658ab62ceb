using System;
using System.IO;
using Microsoft.DirectX.DirectSound;
using Device = Microsoft.DirectX.DirectSound.Device;
using Buffer = Microsoft.DirectX.DirectSound.Buffer;

namespace SIP
{
  /// <summary>
  /// Plays received 8 kHz 16-bit mono audio through a looping DirectSound buffer.
  /// </summary>
  public class AudioPlayback : RTP.RTPCallback
  {
    private Device device;
    private int bufferFrames;
    private AudioStreams.Silence silence;

    private bool playing;
    private Buffer soundBuffer;
    private AudioStreams.Mixer mixer;
    private int soundBufPos;
    private int soundBufSize, soundBufDelay;
    public bool startWait;

    public AudioPlayback(Device device, int bufferFrames)
    {
      BufferDescription desc;
      WaveFormat fmt = new WaveFormat();

      this.device = device;
      soundBuffer = null;
      soundBufPos = 0;

      // Buffer of 50 frames of 160 samples at 2 bytes each, 16000 bytes or one second; the startup
      // delay is 4 frames, 1280 bytes or 80 ms.
      soundBufSize = 160 * 2 * 50;
      soundBufDelay = 160 * 2 * 4;

      playing = false;
      silence = new AudioStreams.Silence();
      this.bufferFrames = bufferFrames;

      fmt.BitsPerSample = 16;
      fmt.BlockAlign = 2;
      fmt.Channels = 1;
      fmt.AverageBytesPerSecond = 16000;
      fmt.SamplesPerSecond = 8000;
      fmt.FormatTag = WaveFormatTag.Pcm;

      desc = new BufferDescription();
      desc.ControlVolume = true;
      desc.ControlPan = false;
      desc.ControlFrequency = false;
      desc.ControlPositionNotify = true;
      desc.GlobalFocus = true;
      desc.DeferLocation = true;
      desc.CanGetCurrentPosition = true;
      desc.Format = fmt;
      desc.BufferBytes = soundBufSize;
      soundBuffer = new Buffer(desc, device);

      mixer = new AudioStreams.Mixer();
    }

    // Helper function; calculates the difference between a buffer-position and a write-position 
    // inside a circular buffer.
    private int CursorDiff(int size, int play, int write)
    {
      if (write > play)
      {
        return write - play;
      }
      else
      {
        return size - play + write;
      }
    }

    // Adds a data stream which will be mixed with the current audio
    public void AddStream(Stream stream)
    {
      mixer.AddStream(stream);
    }

    // Removes a data stream from the mixer
    public void RemoveStream(Stream stream)
    {
      mixer.RemoveStream(stream);
    }

    // Delivers audio data to the soundBuffer
    public void DataDelivery(byte[] data)
    {
      // Start playback once we have been notified that the 
      // audio channel is up and running.
      if (!playing && startWait)
      {
        startWait = false;
        Start();
      }

      int pp, pw;

      soundBuffer.GetCurrentPosition(out pp, out pw);
      soundBuffer.Write(soundBufPos, data, LockFlag.None);
      soundBufPos += data.Length;
      soundBufPos %= soundBufSize;
    }

    public void DataDelivery(short[] data)
    {
      // Start playback once we have been notified that the 
      // audio channel is up and running.
      if (!playing && startWait)
      {
        startWait = false;
        Start();
      }

      int pp, pw, diff;

      // What the mixer holds (such as a local DTMF tone) is added to the received audio.
      byte[] mix = new byte[data.Length * 2];
      mixer.Read(mix, 0, mix.Length);
      for (int i = 0; i < data.Length; i++)
        data[i] = (short)Math.Max(-32768, Math.Min(32767, data[i] + (short)(mix[i * 2] | (mix[i * 2 + 1] << 8))));

      soundBuffer.GetCurrentPosition(out pp, out pw);
      diff = CursorDiff(soundBufSize, pp, soundBufPos);
      soundBuffer.Write(soundBufPos, data, LockFlag.None);
      // Each short sample takes two bytes in the buffer.
      soundBufPos += data.Length * 2;
      soundBufPos %= soundBufSize;
    }

    // Returns the difference between the current playback and 
    // capture position of the soundBuffer in number of samples
    public int BufferSize()
    {
      int pp, pw;
      soundBuffer.GetCurrentPosition(out pp, out pw);
      return CursorDiff(soundBufSize, pp, soundBufPos) / 2;
    }

    // Returns our delay in number of samples
    public int BufferDelay()
    {
      return soundBufDelay / 2;
    }

    public bool Playing()
    {
      return playing;
    }

    // Start the playback
    public void Start()
    {
      if (playing)
      {
        return;
      }

      playing = true;
      soundBuffer.Stop();
      soundBuffer.SetCurrentPosition(0);
      soundBuffer.Write(0, silence, soundBufDelay, LockFlag.None);
      soundBufPos = soundBufDelay;
      soundBuffer.Play(0, BufferPlayFlags.Looping);
    }

    // Stops the playback
    public void Stop()
    {
      if (!playing)
      {
        return;
      }

      soundBuffer.Stop();
      soundBuffer.SetCurrentPosition(0);
      mixer.ClearStreams();
      playing = false;
    }
  }
}
