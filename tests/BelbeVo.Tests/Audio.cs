using System;

namespace BelbeVo.Tests
{
	/// <summary>
	/// Test signals and their comparison.
	/// </summary>
	static class Audio
	{
		public static short[] Sine(double freq, int samples)
		{
			short[] s = new short[samples];
			for (int i = 0; i < samples; i++)
				s[i] = (short)(8000 * Math.Sin(2 * Math.PI * freq * i / 8000));
			return s;
		}

		public static byte[] Bytes(short[] s, int from, int count)
		{
			byte[] b = new byte[count * 2];
			Buffer.BlockCopy(s, from * 2, b, 0, count * 2);
			return b;
		}

		/// <summary>
		/// Largest normalised correlation of 1600 samples of the reference against got, over
		/// delays up to maxLag.
		/// </summary>
		public static double BestCorrelation(short[] reference, short[] got, int maxLag)
		{
			int n = Math.Min(1600, reference.Length);
			double best = 0;
			for (int start = 0; start + n <= got.Length && start <= maxLag; start++)
			{
				double xy = 0, xx = 0, yy = 0;
				for (int i = 0; i < n; i++)
				{
					xy += reference[i] * (double)got[start + i];
					xx += reference[i] * (double)reference[i];
					yy += got[start + i] * (double)got[start + i];
				}
				if (xx > 0 && yy > 0)
					best = Math.Max(best, xy / Math.Sqrt(xx * yy));
			}
			return best;
		}
	}
}
