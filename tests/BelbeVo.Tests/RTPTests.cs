/*
 * Checks the RTP layer directly. Two channels send a uLaw tone over loopback, and a single write
 * must send only the range it was given. The tests also cover a channel started with a host name,
 * uLaw saturation near full scale, an iLBC payload holding two frames, the jitter order of one
 * participant, and parsing of a compound RTCP buffer. Channels are built with a codec and started
 * before use, then stopped afterwards.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RTP;
using RTP.Codecs;
using Xunit;

namespace BelbeVo.Tests
{
	public class RTPTests
	{
		/// <summary>
		/// Receives decoded samples from the receiving stream and keeps them for the assertions.
		/// </summary>
		class Collector : RTPCallback
		{
			public List<short> samples = new List<short>();
			/// <summary>
			/// Called from the stream's thread, so the list is locked while samples are added and
			/// while the test reads them.
			/// </summary>
			public void DataDelivery(short[] data) { lock (samples) samples.AddRange(data); }
			public int BufferSize() { return BufferDelay(); }
			/// <summary>
			/// BufferSize returns the same 640 as BufferDelay.
			/// </summary>
			public int BufferDelay() { return 640; }
		}

		[Fact]
		public void AudioSentFromOneChannelIsDecodedAndDeliveredByTheOther()
		{
			// Port 0 asks for any free port; the chosen one is read from localPort.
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
					// 25 frames of 160 samples (320 bytes) sent 20 ms apart, 4000 samples in all.
					tx.outStream.Write(Audio.Bytes(tone, f * 160, 160), 0, 320);
					Thread.Sleep(20);
				}
				// Leaves time for the last frames to be delivered before the streams stop.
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
			// At least 3000 of the 4000 samples sent must arrive.
			Assert.True(got.Length >= 3000, "delivered " + got.Length);
			Assert.True(Audio.BestCorrelation(Audio.Sine(400, 8000), got, 800) > 0.9);
		}

		[Fact]
		public void WriteSendsOnlyTheGivenRangeOfTheBuffer()
		{
			UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
			peer.Client.ReceiveTimeout = 2000;
			RTPChannel tx = new RTPChannel(0, "127.0.0.1", ((IPEndPoint)peer.Client.LocalEndPoint).Port);
			tx.AddCodec(new RTPCodec(0, 0, new ULaw(), "pcmu", 8000, 1));
			Assert.True(tx.Start());
			short[] tone = Audio.Sine(400, 480);
			// Offset 320 and count 320 bytes pick samples 160 to 319 out of the 480.
			tx.outStream.Write(Audio.Bytes(tone, 0, 480), 320, 320);
			tx.Stop();
			IPEndPoint from = null;
			byte[] p = peer.Receive(ref from);
			// A pause, then no second datagram must be waiting.
			Thread.Sleep(100);
			Assert.Equal(0, peer.Available);
			peer.Close();
			// The payload after the 12-byte header must equal the uLaw of exactly those 160
			// samples.
			Assert.Equal<byte>(new ULaw().FromLinear(Audio.Bytes(tone, 160, 160)), new ArraySegment<byte>(p, 12, p.Length - 12));
		}

		[Fact]
		public void ChannelToARemoteHostNameStarts()
		{
			RTPChannel chan = new RTPChannel(0, "localhost", 4000);
			Assert.True(chan.Start());
			chan.Stop();
		}

		[Fact]
		public void ULawSaturatesSamplesNearFullScale()
		{
			ULaw ulaw = new ULaw();
			// 32767 and 32700 both come back as 32124, and -32768 as -32124.
			Assert.Equal(new short[] {32124, -32124, 32124}, ulaw.ToLinear(ulaw.FromLinear(new short[] {32767, -32768, 32700})));
		}

		[Fact]
		public void ILBCPayloadOfTwoFramesDecodesBoth()
		{
			iLBC enc = new iLBC();
			short[] tone = Audio.Sine(400, 480);
			byte[] payload = new byte[100];
			// Each 240-sample block encodes to 50 bytes, so two fill the 100-byte payload and
			// decode to 480 samples.
			enc.FromLinear(Audio.Bytes(tone, 0, 240)).CopyTo(payload, 0);
			enc.FromLinear(Audio.Bytes(tone, 240, 240)).CopyTo(payload, 50);
			short[] got = new iLBC().ToLinear(payload);
			Assert.Equal(480, got.Length);
			Assert.True(Audio.BestCorrelation(tone, got, 10) > 0.9);
		}

		static RTPPacket Packet(ushort seq, short level)
		{
			RTPPacket pkt = new RTPPacket();
			pkt.type = 0;
			pkt.ssrc = 7;
			pkt.seq = seq;
			// Timestamps advance 160 per sequence number; 65535 times 160 still fits in a uint.
			pkt.timestamp = (uint)(seq * 160);
			short[] s = new short[160];
			for (int i = 0; i < s.Length; i++)
				s[i] = level;
			pkt.payload = new ULaw().FromLinear(s);
			return pkt;
		}

		[Fact]
		public void ParticipantPlaysPacketsInSequenceOrderAndDropsLateOnes()
		{
			RTPChannel chan = new RTPChannel(0, "0.0.0.0", 0);
			chan.AddCodec(new RTPCodec(0, 0, new ULaw(), "pcmu", 8000, 1));
			Participant part = new Participant(chan, 7);
			// Arrival order is 65535, 1, 0, 0 with one duplicate; playback must follow sequence
			// order across the wrap, 65535, 0, 1, so levels 1000, 2000, 3000.
			part.Process(Packet(65535, 1000));
			part.Process(Packet(1, 3000));
			part.Process(Packet(0, 2000));
			part.Process(Packet(0, 2000));
			ulong now = (ulong)part.NextDelivery();
			Assert.InRange(part.NextFrame(now)[0], 900, 1100);
			Assert.InRange(part.NextFrame(now + 20)[0], 1900, 2100);
			// Sequence 0 arrives again after it has been played and is dropped, so the next frame
			// is still level 3000.
			part.Process(Packet(0, 5000));
			Assert.InRange(part.NextFrame(now + 40)[0], 2900, 3100);
			// With the queue empty, NextFrame returns null and NextDelivery reports long.MaxValue.
			Assert.Null(part.NextFrame(now + 60));
			Assert.Equal(long.MaxValue, part.NextDelivery());
		}

		[Fact]
		public void CompoundRTCPIsParsedPacketByPacketAndATruncatedOneRefused()
		{
			// Two 8-byte packets whose length field is one word; the first is expected as RR and
			// the second as BYE.
			byte[] data = {0x81, 201, 0, 1, 0, 0, 0, 9, 0x81, 203, 0, 1, 0, 0, 0, 9};
			int off = 0;
			Assert.Equal(RTCPPacket.RTCPType.RR, RTCPPacket.Parse(data, ref off, data.Length).type);
			Assert.Equal(RTCPPacket.RTCPType.BYE, RTCPPacket.Parse(data, ref off, data.Length).type);
			// After both parses the offset is at the end, 16.
			Assert.Equal(16, off);
			// Starting at 8 with the end set at 12 leaves 4 bytes for an 8-byte packet, so Parse
			// throws.
			off = 8;
			Assert.Throws<RTCPException>(() => RTCPPacket.Parse(data, ref off, 12));
		}
	}
}
