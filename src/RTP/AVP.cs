/*
 * Describes RTP payload types. Each AVP pairs a numeric payload type with an encoding name, a
 * clock rate, a channel count and whether it carries audio. Six shared instances cover the
 * supported formats. GetAVP maps a type back to its shared instance, and GetCodec builds a codec
 * object for it. Both return null for enum values they have no case for, such as G729.
 */
using System;
using RTP.Codecs;

namespace RTP
{
	/// <summary>
	/// Not really AVP RTP/AVP, but closely based on it
	/// Codec Type Information
	/// </summary>
	public class AVP
	{
		public AVPType type;
		public string name;
		public int freq;
		public int channels;
		public bool audio;

		public AVP(AVPType type, string name, int freq, int channels, bool audio)
		{
			this.type = type;
			this.name = name;
			this.freq = freq;
			this.channels = channels;
			this.audio = audio;
		}

		public string GetString()
		{
			// Yields text such as "0 pcmu/8000" for PCMU: the numeric type, the name and the clock
			// rate, with no channel count.
			return (int)type + " " + name +"/" + freq;
		}
	
	        public static AVP PCMU=new AVP (AVPType.PCMU, "pcmu", 8000, 1, true);
        	public static AVP GSM=new AVP (AVPType.GSM, "gsm", 8000, 1, true);
		public static AVP PCMA=new AVP (AVPType.PCMA, "pcma", 8000, 1, true);
		public static AVP TelephoneEvent=new AVP (AVPType.TelephoneEvent, "telephone-event", 8000, 1, false);
		public static AVP iLBC=new AVP(AVPType.iLBC, "iLBC", 8000, 1, true);
		public static AVP Speex=new AVP(AVPType.Speex, "speex", 8000, 1, true);

		public enum AVPType
		{
			PCMU=0,
			GSM=3, 
			G723=4, 
			LPC=7, 
			PCMA=8,
			G722=9, 
			L16_2=10, 
			L16_1=11, 
			QCELP=12, 
			CN=13, 
			MPA=14, 
			G728=15, 
			G729=18, 
			iLBC=97,
			Speex=98,
			TelephoneEvent=101
		}

		/// <summary>
		/// Each call constructs a new codec, so codecs that hold native encoder and decoder state
		/// are not shared between callers.
		/// </summary>
		public static Codec GetCodec(AVPType type)
		{
			switch(type)
			{
				case AVPType.PCMU:
					return new ULaw();
				case AVPType.GSM:
					return new RTP.Codecs.GSM();
				case AVPType.PCMA:
					return new ALaw();
				case AVPType.iLBC:
					return new RTP.Codecs.iLBC();
				case AVPType.Speex:
					return new RTP.Codecs.Speex();
				case  AVPType.TelephoneEvent:
					return new RTP.Codecs.TelephoneEvent();
			}
			return null;
		}

		public static AVP GetAVP(AVPType type)
		{
			switch(type)
			{
				case AVPType.PCMU:
					return PCMU;
				case AVPType.GSM:
					return GSM;
				case AVPType.PCMA:
					return PCMA;
				case AVPType.iLBC:
					return iLBC;
				case AVPType.Speex:
					return Speex;
				case  AVPType.TelephoneEvent:
					return TelephoneEvent;
			}
			return null;
		}
	}
}
