using System;
using System.Collections;

namespace BelbeVo
{
	public class RegisterEntry {
		public int id;
		public string uri;
		public RegisterEntry(String uri, int id) {
			this.uri = uri;
			this.id = id;
		}
	}

	/**
	 * Just a very simple holder class for the registrations we do against the sip server.
	 */
	public class Register {
		private ArrayList pending;

		public Register() {
			this.pending = new ArrayList();
		}
		public void Add(String uri, int id) {
			RegisterEntry re = new RegisterEntry(uri, id);
			lock (this.pending) {
				this.pending.Add(re); // automagically casts to base object type...
			}
		}
		/// <summary>
		/// Removes and returns the first entry with the id; a duplicate id stays for a later call.
		/// Returns null when none matches.
		/// </summary>
		public RegisterEntry FindAndRemove(int id) {
			lock (this.pending) {
				for (int n = 0; n < this.pending.Count; n++) {
					RegisterEntry re = (RegisterEntry)this.pending[n];
					if (re.id == id) {
						this.pending.Remove(re);
						return re;
					}
				}
			}
			return null;
		}
	}
}
