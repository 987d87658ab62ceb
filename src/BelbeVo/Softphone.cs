using System;
using System.Collections;
using System.Windows.Forms;

using SIP;
using RTP;
using BelbeVo.Debug;
using BelbeVo.Settings;

namespace BelbeVo
{
	/// <summary>
	/// This class is responsible for things like initializing the sipagent, creating audio and RTP channels... 
	/// </summary>
	public class Softphone {
		private UA sipUA = null;
		private Call call = null;
		private AudioPlayback playback;
		private AudioCapture capture;
		private Register reg = null;
		MyDebug D;

		private Sound inbRing = null;
		private Sound outbRing = null;
		private Sound busyRing = null;

		private ArrayList missedCallList = null;

		public Softphone() {
			this.D = MyDebug.GetInstance();
    }

		//this function should do all the work settings up and staring...
		public void initSoftPhone(Form owner, bool start) {
			this.D.Write("Initializing Softphone...");
		  SIP.UAConfig config = new SIP.UAConfig();
			RegistrySetting settings = RegistrySetting.GetInstance();
			
			// Empty stored name or address falls back to the built-in defaults, so Address.Parse
			// always gets a non-empty display name and URI.
			config.address = SIP.Address.Parse("\"" + (settings.SipName.Length > 0 ? settings.SipName : "Welvotec user") + "\" <sip:" + (settings.SipAddress.Length > 0 ? settings.SipAddress : "unknown@welvotec.com") + ">");
			config.userAgent = "welvotec/1.0";
			config.AddCodec(RTP.AVP.TelephoneEvent, 0);

			UICallback ui = new MyCallback(this);
			this.sipUA = new UA(config, ui);

			// The UA stays locked while transport and authorization are added and it is started,
			// so none of its work sees half-built config.
			this.sipUA.Lock();
			// Listens on all local interfaces at UDP port 5060, the standard SIP port.
			this.sipUA.AddTransport(new TransportUDP("0.0.0.0", 5060, this.sipUA));

			// Authorization and the 600 registration timeout are only set when the address splits
			// into exactly user and domain; an empty address or one without a single '@' gets
			// neither.
			string[] split = settings.SipAddress.Split('@');
			if (split != null && split.Length == 2) {
				this.sipUA.config.AddAuthorization(split[1], split[0], settings.Password);
				this.D.Write("Added auth: " + split[0] + " " + split[1]);
				this.sipUA.config.regTimeout = 600;
			}

			// With start false the UA is configured but not started; Cleanup still calls Stop on
			// it.
			if (start) {
				this.sipUA.Start();
				this.D.Write("Softphone started.");
			}
			this.sipUA.Unlock();

			Microsoft.DirectX.DirectSound.Device dev = new Microsoft.DirectX.DirectSound.Device();
			Microsoft.DirectX.DirectSound.Capture capt = new Microsoft.DirectX.DirectSound.Capture();

			// DirectSound needs a cooperative level on the device before playing; it is tied to
			// the owner form's window.
			dev.SetCooperativeLevel(owner, Microsoft.DirectX.DirectSound.CooperativeLevel.Priority);
			this.playback = new AudioPlayback(dev, 2);

			this.capture = new AudioCapture(capt);

			// One Sound per tone, so each has its own ring thread and can be stopped on its own.
			this.inbRing = new Sound();
			this.outbRing = new Sound();
			this.busyRing = new Sound();

			this.missedCallList = new ArrayList();
					
		}

		public UA SipUA {
			get { return this.sipUA; }
			set { this.sipUA = value; }
		}
		public Call Call {
			get { return this.call; }
			set { this.call = value; }
		}
		public AudioPlayback Playback {
			get { return this.playback; }
			set { this.playback = value; }
		}
		public AudioCapture Capture {
			get { return this.capture; }
			set { this.capture = value; }
		}
		public Sound InbRing {
			get { return this.inbRing; }
		}
		public Sound OutbRing {
			get { return this.outbRing; }
		}
		public Sound BusyRing {
			get { return this.busyRing; }
		}
		//enables for missed calls to be added to our log when the sip user didnt catch the call...
		public ArrayList MissedCallList {
			get { return this.missedCallList; }
		}
		//
    // Callbacks.
    //------------------
    public class MyCallback : UICallback {
			private Softphone softphone;
			//if there should be things to do if something happends... Like connected, ringing, registered
			public MyCallback(Softphone softphone) {
				this.softphone = softphone;
			}

			public void OutboundCompleted(SIP.Call call, SIP.ResponseMessage res) {
				lock (this.softphone) {
					// Events for any call other than the tracked one are only logged.
					if (call != this.softphone.call) {
						this.softphone.D.Write("Completed on unknown call!");
					}else if (!call.inbound) {
						// Any final failure ends the call and its ringback; 486 also plays the busy
						// tone.
						this.softphone.outbRing.StopRing();
						if (res.status.Equals("486")) {
							this.softphone.busyRing.StartRing("sound/busyBeep.wav", 700);
						}
						this.softphone.D.Write("Outbound completed: " + res.status);
						this.softphone.TellStateChange("SIP " + res.reason);

						this.softphone.call = null;
					}
				 }
			 }

			public void OutboundProceeding(SIP.Call call, SIP.ResponseMessage res) {
				lock (this.softphone) {
					if (call != this.softphone.call) {
						this.softphone.D.Write("Proceeding on unknown call!");
					} else {
						this.softphone.D.Write("Outbound proceeding: " + res.status);
						this.softphone.TellStateChange("SIP " + res.reason);
						if (!call.inbound) {
							// Both 180 and 183 start the ringback tone, repeated every 4500 ms.
							if (res.status.Equals("180") || res.status.Equals("183")) {
								this.softphone.outbRing.StartRing("sound/outBeep.wav", 4500);
							}
						}
					}
				}
			}
			//when the call is connected... do this..
			public void OutboundConnected(SIP.Call call) {
				lock (this.softphone) {
					if (call != this.softphone.call) {
						this.softphone.D.Write("Connected on unknown call!");
					} else {
						this.softphone.D.Write("Outbound connected: " + call.rtpChannel.outStream);
						// Capture feeds the call's outgoing RTP stream; playback is attached to
						// the incoming stream before that stream starts.
						this.softphone.capture.Start(call.rtpChannel.outStream);
						this.softphone.playback.startWait = true;

						SIP.AudioStreams.Mixer mixer = new SIP.AudioStreams.Mixer();

						call.rtpChannel.inStream.SetCallback(this.softphone.playback);
						call.rtpChannel.inStream.Start();

						this.softphone.outbRing.StopRing();

						this.softphone.TellStateChange("SIP Connected");
					}
				}
			}
			//whenr we timeout call... just log it and tell the cti about it...
			public void OutboundTimeout(SIP.Call call) {
				lock (this.softphone) {
					this.softphone.D.Write("Outbound timeout");
					if (call == this.softphone.call) {
						this.softphone.outbRing.StopRing();
						this.softphone.call = null;
					}
					//update status in the cti..
					this.softphone.TellStateChange("SIP No answer");
				}
			}

			public void OutboundRedirect(SIP.Call orig, SIP.Call redirected) {
				lock (this.softphone) {
					// The redirected call replaces the tracked one so later events for it pass the
					// identity check.
					if (orig == this.softphone.call) {
						this.softphone.call = redirected;
						this.softphone.D.Write("Redirected to " + redirected.remoteAddr);
						//update status in the cti.. for redirects..
						this.softphone.TellStateChange("Redirect " + redirected.remoteAddr);
					} else {
						this.softphone.D.Write("Redirect on unknown call");						
					}
				}
			}

			/// <summary>
			/// Every request is accepted here; Ring decides whether the call is taken.
			/// </summary>
			public bool CallRequest(SIP.Call call) {
				lock (this.softphone) {
					this.softphone.D.Write("!!! CALL REQUEST FROM " + call.remoteAddr);
					return true;  
				}
			}

			// should play a ring for inbound calls...
			public bool Ring(SIP.Call call) {
				lock (this.softphone) {
					// Only one call at a time: a new inbound call is taken only when none is
					// tracked, otherwise false is returned.
					if (this.softphone.call == null) {
						this.softphone.call = call;
						string callerstring = "";
						/**
						 * here the call.sip header is found... the diplaname gets retrieved and the uri from our
						 * specific call gets "added"...
						 */
						FromHeader from = (FromHeader)call.invite.FindHeader(Header.HeaderType.From, 1);
						// Gives "name<uri>" when the From header has a display name, else the bare
						// URI.
						if (from.from.displayName != null) {
							callerstring += from.from.displayName + "<" + from.from.uri + ">";
						} else {
							callerstring += from.from.uri;
						}

						this.softphone.TellStateChange(callerstring);
						//and play the inbound ring...
						this.softphone.inbRing.StartRing("sound/ring.wav", 3000);
						this.softphone.D.Write("RING() Inbound call from: " + callerstring + " -(playing ring tone)-");
						return true;
					}
					return false;
				}
			}


			//this finalizes connection after everything is sat up and running...
			public void Connected(SIP.Call call) {
				this.softphone.D.Write("!!! CONNECTED");
				this.softphone.call = call;
				this.softphone.capture.Start(call.rtpChannel.outStream);
				this.softphone.playback.startWait = true;

				call.rtpChannel.inStream.SetCallback(this.softphone.playback);
				call.rtpChannel.inStream.Start();

				this.softphone.inbRing.StopRing();
				//more status to the cti..
				this.softphone.TellStateChange("SIP Connected");
			}

			// callback to stop the call for good.
			public void Hangup(SIP.Call call) {
				lock (this.softphone) {
					this.softphone.D.Write("!!! HANGUP");
					if (call != this.softphone.call) {
						this.softphone.D.Write("Invalid call");
					} else {
						// Capture, playback and the incoming stream are stopped before End
						// releases the call.
						this.softphone.capture.Stop();
						this.softphone.playback.Stop();
						call.rtpChannel.inStream.Stop();
						//remove references..
						call.End();

						this.softphone.call = null;
						this.softphone.TellStateChange("SIP Disconnected");
					}
				}
			}

			// from UA.
			public void UAOutput(string message) {
				this.softphone.D.Write("[UA]: " + message);
			}

			public void Authenticate(string realm) {
				this.softphone.D.Write("Need authorization for realm " + realm);
			}

			// to cancel calls that never got through.. so we can tell the cti that the calls are "over" XD
			public void Canceled(SIP.Call call) {
				lock (this.softphone) {
					this.softphone.D.Write("!!! CANCELLED");
					this.softphone.inbRing.StopRing();
					this.softphone.call = null;
					//grab the argument numbers and names of the calls that was not answered..
					if (this.softphone.missedCallList != null) {
						FromHeader fromHdr = (FromHeader)call.invite.FindHeader(Header.HeaderType.From, 1);
						string displayname = fromHdr.from.displayName != null ? fromHdr.from.displayName : "";
						this.softphone.missedCallList.Add(new BelbeVo.Utils.MissedSIPCall(displayname, call.remoteAddr));
					}
					this.softphone.TellStateChange("MISSED CALL");
				}
			}

			public void RegisterCompleted(string id, SIP.ResponseMessage res) {
				// Any status other than exactly "200" counts as a failed registration.
				if (!res.status.Equals("200")) {
					this.softphone.TellStateChange("Register failed.");
					this.softphone.D.Write("Register <" + id + "> failed: " + res.status + " - " + res.reason);
				} else {
					this.softphone.D.Write("Register OK");
				}				
			}

			public void RegisterTimeout(string id) {
				this.softphone.TellStateChange("Register timed out.");
			}
		}

    // subscription
		internal event SIPStateChangeHandler StateChange;
		//write status to cti
		public void TellStateChange(string msg) {
			SIPStateChangeEventArg arg = new SIPStateChangeEventArg();
			arg.Message = msg;
			if (StateChange != null) {
				StateChange(this, arg);
			}
		}


		//in the future maybe this should be handled differently :D but its nice to emit multitones and to play em from the softphone sid...
		public void PlayDTMF(char c) {
			// The tone is always played locally; it is sent over the call only while one is
			// tracked.
			this.playback.AddStream(new SIP.AudioStreams.DTMF(c, 1600));
			if (this.call != null) {
				// 1600 samples of tone at 8 kHz are 200 ms; SendDTMF takes milliseconds.
				this.call.SendDTMF(c, 200);
			}
		}
		/// <summary>
		/// EventHandler signature, so it can be attached directly to an event.
		/// </summary>
		public void Cleanup(Object sender, EventArgs e) {
			// The UA lock is taken first, as the UA's callbacks take it before this one; exiting
			// while a BYE arrives then cannot deadlock.
			if (this.sipUA != null) {
				this.SipUA.Lock();
				lock (this) {
					this.sipUA.Stop();
					// Call audio and the tones stop with SIP.
					this.capture.Stop();
					this.playback.Stop();
					this.inbRing.StopRing();
					this.outbRing.StopRing();
					this.busyRing.StopRing();
				}
				this.SipUA.Unlock();
				this.D.Write("Softphone stopped.");
			}
		}
	}
}
