/*
 * Collects static helpers used in SIP parsing and id generation: trimming spaces, finding a
 * character outside quotes and angle brackets, token checks, lower-case hex, splitting comma
 * lists, hashed ids and big-endian reads.
 */
namespace SIP
{
	using System;
	using System.Security.Cryptography;
	using System.Text;
	using System.Threading;

	public class Util
	{
		/// <summary>
		/// Trims only the space character, not tabs. For "  ab " beginIndex is 2 and endIndex is 3,
		/// giving "ab"; an empty or all-space string gives "".
		/// </summary>
		public static string trimSpaces(string str)
		{
			int beginIndex = 0;
			int endIndex;
			for (endIndex = 0; endIndex < str.Length; endIndex++) {
				if (str[endIndex] != ' ') {
					beginIndex = endIndex;
					break;
				}
			}
			if (endIndex == str.Length) {
				return "";
			}
			for (endIndex = str.Length - 1; endIndex >= 0; endIndex--) {
				if (str[endIndex] != ' ') {
					break;
				}
			}
			return str.Substring(beginIndex, endIndex + 1 - beginIndex);
		}

		/// <summary>
		/// Returns the first c that is outside "..." and &lt;...&gt;, or -1. In "\"a,b\"
		/// &lt;x,y&gt;, z" with ',' it returns 11. It throws only when no bare c is found and the
		/// text ends inside quotes or brackets.
		/// </summary>
		public static int indexOfBareChar(string s, char c) {
			int i = 0;
			int state = 0;

			for (; i < s.Length; i++) {
				switch (state) {
				  case 0:
					if (s[i] == c) {
					} else if (s[i] == '"') {
						state = 1;
					} else if (s[i] == '<') {
						state = 2;
					}
					break;
				  case 1:
					if (s[i] == '"') {
						state = 0;
					}
					break;
				  case 2:
					if (s[i] == '>') {
						state = 0;
					}
					break;
				}
				if (state == 0) {
					if (s[i] == c) {
						return i;
					}
				}
			}
			if (state == 1) {
				throw new Exception("Unclosed quotes in Contacts");
			} else if (state == 2) {
				throw new Exception("Unclosed bracket in Contacts");
			}

			return -1;
		}

		/// <summary>
		/// Accepts letters, digits and the listed specials; an empty string counts as a token, and
		/// Char.IsLetter also accepts non-ASCII letters.
		/// </summary>
		public static bool IsToken(string s)
		{
			int i, j;
			string specials = "-.!%*_+`'~";

			for (i = 0; i < s.Length; i++) {
				for (j = 0; j < specials.Length; j++) {
					if (s[i] == specials[j]) {
						break;
					}
				}
				if (j >= specials.Length) {
					if (Char.IsLetter(s[i]) == true || Char.IsDigit(s[i]) == true) {
						// alphanumeric
					} else {
						return false;
					}
				}
			}

			/* Found all OK */
			return true;

		}

		/// <summary>
		/// Two lower-case hex digits per byte, high nibble first: {0x0F, 0xA0} gives "0fa0".
		/// </summary>
		public static string ToHex(byte[] data)
		{
			string hex= "0123456789abcdef";

			byte[] newData = new byte[data.Length * 2];

			for (int x = 0; x < data.Length ; x++) {
				newData[x<<1] = (byte)hex[(data[x] >> 4) & 0x0f];
				newData[(x<<1) + 1] = (byte)hex[data[x] & 0x0f];
			}
			return System.Text.Encoding.ASCII.GetString(newData);
		}


		/// <summary>
		/// Splits at the first comma outside double quotes. For "\"a,b\",c" it returns "\"a,b\""
		/// and sets left to "c". With no such comma, or an unclosed quote, it returns all of data
		/// and sets left to null.
		/// </summary>
		public static string NextQuotedOrNot(string data, out string left)
		{
			int comma;
			int pos;

			for (pos = 0; pos < data.Length; pos++) {
				comma = data.IndexOf(",", pos);
				pos = data.IndexOf("\"", pos);
				if (comma >= 0 && (comma < pos || pos < 0)) {
					pos = comma;
				}
				if (pos < 0) {
					/* No quoted data */
					left = null;
					return data;
				}
				if (data[pos] == ',') {
					/* Return left data + remaining */
					left = data.Substring(pos + 1);
					return data.Substring(0, pos);
				}
				/* Skip to the closing quote; the loop goes on after it */
				pos = data.IndexOf("\"", pos + 1);
				if (pos < 0) {
					break;
				}
			}

			left = null;
			return data;
		}

		/// <summary>
		/// Appends the thread's hash code, a dash and the current tick count to the seed, then
		/// returns the MD5 of that string as 32 lower-case hex characters.
		/// </summary>
		public static string GenerateGUID(string seed)
		{
			MD5 newMd5;
			seed += Thread.CurrentThread.GetHashCode();
			seed += "-";
			seed += DateTime.Now.Ticks;

			newMd5 = new MD5CryptoServiceProvider();
			byte[] binary = newMd5.ComputeHash(Encoding.ASCII.GetBytes(seed));
			return ToHex(binary);
		}

		/// <summary>
		/// Reads four bytes big-endian from offset: 01 02 03 04 gives 0x01020304, which is
		/// 16909060.
		/// </summary>
		public static uint ByteToUint32(byte[] data, int offset)
		{
			return (((uint)data[offset] << 24) + ((uint)data[offset + 1] << 16)
				  + ((uint)data[offset + 2] << 8) + (uint)data[offset + 3]);
		}
	}
}
