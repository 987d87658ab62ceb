/*
 * Consumes a string piece by piece: next returns the text before a separator and drops it with the
 * separator, rest returns all that remains. Once nothing remains, next and rest return null and
 * HasMore is false, but an empty remainder still counts as more.
 */
using System;

namespace SIP
{
	public class Tokenizer
	{
		private string orig;
		private string s;

		public Tokenizer(string s)
		{
			this.s = s;
			orig = s;
		}
		
		/// <summary>
		/// Restores the full original string, so parsing can start over.
		/// </summary>
		public void rewind()
		{
			s = orig;
		}
		
		public bool HasMore() {
			if( s == null ) {
				return false;
			}
			return true;
		}

		public void trim() {
			if( s == null ) {
				return;
			}
			s = Util.trimSpaces(s);
		}

		public string next(char sep, bool stripWs)
		{
			string res;
			res = next(sep);
			if( stripWs ) {
				return Util.trimSpaces(res);
			}
			return res;
		}

		public string next(char sep)
		{
			if( s == null ) {
				return null;
			}
			int index = s.IndexOf(sep);
			string res;
			if( index >= 0 ) {
				res = s.Substring(0, index);
				s = s.Substring(index+1);
				return res;
			} else {
				res = s;
				s = null;
				return res;
			}
		}

		public string rest()
		{
			string res = s;
			s = null;
			return res;
		}
	}
}
