using System;

namespace RTP
{
	/// <summary>
	/// This class is a simple jitter buffer that adapts to network conditions.
	/// It is a bad method. Something described as "intuitive". Changed after
	/// some calls over 300 kbit links with 25% packet loss.
	/// </summary>
	public class Jitter {
		int packets = 0,
			jitterStep = 20,
			jitterInt,
			lowerCount,
			higherCount,
			lowerLimit,
			upperLimit;

		uint lastR, lastS;

		double jitter = 0;

		bool adaptive;

		public Jitter(int start, int lowerLimit, int upperLimit, bool adaptive) {
			this.jitterInt = start;
			this.lowerCount = 0;
			this.higherCount = 0;
			this.lowerLimit = lowerLimit;
			this.upperLimit = upperLimit;
			this.adaptive = adaptive;
		}

		/// <summary>
		/// Smallest multiple of step strictly above val: 35 gives 40, 40 gives 60, 0 gives 20. Step
		/// must be positive or this never returns.
		/// </summary>
		int Ceiling(double val, int step) {
			int i = 0;
			while (true) {
				if (val < i) {
					break;
				}
				i += step;
			}

			return i;
		}

		// Delta of sender vs receiver in ms.
		public double Update(uint s, uint r) {
			// When not adaptive the estimate is always 0 and the buffer stays at its start size.
			if (!this.adaptive) {
				return 0;
			}

			int delta;
			// Work with first packet to get something.
			if (packets > 20) {
				// Change in the receive/send time gap between consecutive packets. Unsigned
				// wraparound is undone by the int cast.
				delta = (int)(r - s - (lastR - lastS));
				if (delta < 0) {
					delta = -delta;
				}
				// Same as smoothed RTT variation in TCP.
				jitter += (delta - jitter) / 16;
			} else {
				jitter = 0;
				packets++;
			}

			int ceil = Ceiling(jitter, jitterStep);
			// The buffer moves one 20 ms step only after more than 20 updates pointing the same
			// way. The counters are only reset when a step is taken.
			if (ceil > jitterInt && jitterInt < upperLimit) {
				higherCount++;
				if (higherCount > 20) {
					jitterInt += jitterStep;
					Console.WriteLine("Adjusted jitter buffer to " + jitterInt);
					higherCount = 0;
				}
			} else if (ceil < jitterInt && jitterInt > lowerLimit) {
				lowerCount++;
				if (lowerCount > 20) {
					jitterInt -= jitterStep;
					Console.WriteLine("Adjusted jitter buffer to " + jitterInt);
					lowerCount = 0;
				}
			}

			lastR = r;
			lastS = s;

			return jitter;
		}

		public int Current {
			get {
				return this.jitterInt;
			}
		}

		/// <summary>
		/// Milliseconds to samples: 60 ms at 8000 Hz gives 480.
		/// </summary>
		public int CurrentSamples(int freq) {
			return this.jitterInt * freq / 1000;
		}
	}
}
