using System;
using System.Collections.Generic;
using System.Threading;
using RTP;
using RTP.Codecs;
using Xunit;

namespace BelbeVo.Tests
{
	public class RTPTests
	{
		class Collector : RTPCallback
		{
			public List<short> samples = new List<short>();
			public void DataDelivery(short[] data) { lock (samples) samples.AddRange(data); }
			public int BufferSize() { return BufferDelay(); }
			public int BufferDelay() { return 640; }
		}

		[Fact]
		public void AudioSentFromOneChannelIsDecodedAndDeliveredByTheOther()
		{
			RTPChannel rx = new RTPChannel(0, "0.0.0.0", 0);
			rx.AddCodec(new RTPCodec(0, 0, new ULaw(), "pcmu", 8000, 1));
			Assert.True(rx.Start());
			RTPChannel tx = new RTPChannel(0, "127.0.0.1", rx.localPort);
			tx.AddCodec(new RTPCodec(0, 0, new ULaw(), "pcmu", 8000, 1));
			Assert.True(tx.Start());
			Collector c = new Collector();
			rx.inStream.SetCallback(c);
			rx.inStream.Start();
			try
			{
				short[] tone = Audio.Sine(400, 8000);
				for (int f = 0; f < 25; f++)
				{
					tx.outStream.Write(Audio.Bytes(tone, f * 160, 160), 0, 320);
					Thread.Sleep(20);
				}
				Thread.Sleep(400);
			}
			finally
			{
				rx.inStream.Stop();
				rx.Stop();
				tx.Stop();
			}
			short[] got;
			lock (c.samples) got = c.samples.ToArray();
			Assert.True(got.Length >= 3000, "delivered " + got.Length);
			Assert.True(Audio.BestCorrelation(Audio.Sine(400, 8000), got, 800) > 0.9);
		}
	}
}
