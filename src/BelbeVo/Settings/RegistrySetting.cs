/*
 * A single process-wide store for user settings kept under the current user's registry key. Each
 * value is encrypted with GCrypt before it is written and decrypted when first read. Every
 * property caches its decrypted text in a private field that stays null until it is loaded, and
 * the registry is queried again only while that field is null. Setters encrypt, write and flush,
 * and on the listed registry exceptions they show a message box instead of throwing. String
 * getters mostly return an empty string for missing values, while each boolean getter has its own
 * default. The class also holds the fixed list of supported codecs.
 */
namespace BelbeVo.Settings
{
    using System;
    using System.Collections;
    using System.Windows.Forms;
	using Microsoft.Win32;

	/// <summary>
	/// Summary description for RregistrySettings.
	/// </summary>
	internal class RegistrySetting
	{
		private static RegistrySetting instance = null;
		/// <summary>
		/// Subkey opened in the constructor and shared by all properties; only the finalizer closes
		/// it.
		/// </summary>
		private RegistryKey registry;
		/// <summary>
		/// These caches hold decrypted text, or null while not yet read or when nothing usable was
		/// found.
		/// </summary>
		private String pin  = null;
		private String pwd = null;
		private String email = null;
		private String keepPassword = null;
		private String beep = null;
		private String skin = null;
		private String rate = null;
		private String disableSIP = null;
		private String sipName = null;
		private String sipAddress = null;
		private String sipAuth = null;
		private String useSipAuth = null;
		private String sipProxy = null;
		private String useSipProxy = null;
		private String codecs = null;
		private String expire = null;
		/// <summary>
		/// One instance serves both directions, so the same passphrase and salt must be kept or
		/// previously stored values can no longer be decrypted.
		/// </summary>
		private Utils.GCrypt crypter = new Utils.GCrypt("<crypt-passphrase>", "<crypt-salt>");
		
		// Registry, initiate instance
		private RegistrySetting()
		{
			registry = Registry.CurrentUser;
			// CreateSubKey opens the key if it exists and creates it otherwise, returning a
			// writable handle. The value names used below must match what earlier runs wrote.
			registry = registry.CreateSubKey("Software\\Welvotec\\BelbeVo\\settings");
			this.supportedCodecs = new ArrayList();
			// Each entry pairs a display name with the RTP payload type it maps to, in this fixed
			// order.
			this.supportedCodecs.Add(new CodecType("iLBC", RTP.AVP.iLBC));
			this.supportedCodecs.Add(new CodecType("GSM", RTP.AVP.GSM));
			this.supportedCodecs.Add(new CodecType("aLAW", RTP.AVP.PCMA));
			this.supportedCodecs.Add(new CodecType("uLAW", RTP.AVP.PCMU));
		}

		// Registry, allows acces to instance
		public static RegistrySetting GetInstance()
		{
			// Created on the first request and reused after that.
			if ( instance == null)
			{
				instance = new RegistrySetting();
			}
			return instance;
		}

		// Registry, close registry before app terminates
		~RegistrySetting()
		{
			// Runs only when the garbage collector finalizes the instance, and the static field
			// keeps it alive while the program runs.
			registry.Close();
		}

		// Get email
		public String Email
		{
			get
			{
				if (email == null) 
				{
					// The cast yields null when the value is missing. If the decrypted result is
					// null nothing is cached, and the next read queries the registry again.
					email = crypter.Decrypt((String)registry.GetValue("email"));
				}
				if (email != null) 
				{
					return email;
				}
				// This getter never returns null, because a null cache comes back as an empty
				// string.
				return String.Empty;
			}
			set
			{
				try 
				{
					// The cache is updated only after the write and flush succeed, so a failed
					// write leaves the previous value in place. Password, Skin, Pin and Expire
					// follow the same order.
					registry.SetValue("email", crypter.Encrypt(value));
					registry.Flush();
					email = value;
				}
				catch (ArgumentNullException) 
				{
					// Each caught exception shows a box and returns normally, so the caller gets
					// no signal that the value was not saved.
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (System.Security.SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}

		// Get password
		public String Password
		{
			get
			{
				if (pwd == null) 
				{
					pwd = crypter.Decrypt((String)registry.GetValue("pwd"));
				}
				if (pwd != null) 
				{
					return pwd;
				}
				return String.Empty;
			}
			set
			{
				try 
				{
					registry.SetValue("pwd", crypter.Encrypt(value));
					registry.Flush();
					pwd = value;
				}
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (System.Security.SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}

		// Get skin
		public String Skin
		{
			get
			{
				if (skin == null) 
				{
					// Stored under the short value name s.
					skin = crypter.Decrypt((String)registry.GetValue("s"));
				}
				if (skin != null) 
				{
					return skin;
				}
				return String.Empty;
			}
			set
			{
				try 
				{
					registry.SetValue("s", crypter.Encrypt(value));
					registry.Flush();
					skin = value;
				}
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (System.Security.SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}

		// Get PIN
		public String Pin
		{
			get
			{
				if (pin == null) 
				{
					// Program.Main treats an empty result here as not yet registered.
					pin = crypter.Decrypt((String)registry.GetValue("pin"));
				}
				if (pin != null) 
				{
					return pin;
				}
				return String.Empty;
			}
			set
			{
				try 
				{
					registry.SetValue("pin", crypter.Encrypt(value));
					registry.Flush();
					pin = value;
				}
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (System.Security.SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}

		// Get/Set keypress beep
		public bool KeyPressBeep
		{
			get
			{
				if (beep == null) 
				{
					beep = crypter.Decrypt((String)registry.GetValue("beep"));
				}
				// Check if beep = true
				if ((beep == null) || (beep.Equals(Boolean.TrueString))) 
				{
					// Reached when nothing is stored or when the stored text is exactly True,
					// compared case-sensitively. So beeping is on by default, and any other text,
					// such as False, gives false.
					return true;
				}
				// if beep = false
				return false;
			}
			set
			{
				try 
				{
					String truth;
					if (value) 
					{
						// if beep = true
						truth = Boolean.TrueString;
					}
					else 
					{
						// if beep = false
						truth = Boolean.FalseString;
					}
					registry.SetValue("beep", crypter.Encrypt(truth));
					// bool.ToString gives True or False, the same text as TrueString and
					// FalseString, so the cache matches what was stored.
					beep = value.ToString();
					registry.Flush();
				}
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (System.Security.SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}

		// Get rate
		public String Rate
		{
			get
			{
				if (rate == null) 
				{
					// Stored under the short value name r.
					rate = crypter.Decrypt((String)registry.GetValue("r"));
				}
				if (rate != null) 
				{
					return rate;
				}
				return String.Empty;
			}
			set
			{
				try 
				{
					registry.SetValue("r", crypter.Encrypt(value));
					rate = value;
					registry.Flush();
				}
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (System.Security.SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}

		// Get/Set keep password when closing app
		public bool KeepPassword
		{
			get
			{
				if (keepPassword == null) 
				{
					keepPassword = crypter.Decrypt((String)registry.GetValue("k"));
				}
				// Check if keepPassword = true
				if ((keepPassword != null) && (keepPassword.Equals(Boolean.TrueString))) 
				{
					// The default is the opposite of KeyPressBeep: only a stored True gives true,
					// so a missing value means the password is not kept.
					return true;
				}
				// if keepPassword = false
				return false;
			}
			set
			{
				try 
				{
					String truth;
					if (value) 
					{
						// if keepPassword = true
						truth = Boolean.TrueString;
					}
					else 
					{
						// if keepPassword = false
						truth = Boolean.FalseString;
					}
					keepPassword = value.ToString();
					registry.SetValue("k", crypter.Encrypt(truth));
					registry.Flush();
				}
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (System.Security.SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}

		/// <summary>
		/// Get the SIP-Name
		/// </summary>
		public String SipName
		{
			get
			{
				if (sipName == null) 
				{
					sipName = crypter.Decrypt((String)registry.GetValue("sipName"));
				}
				if (sipName != null) 
				{
					return sipName;
				}
				return String.Empty;
			}
			set
			{
				try 
				{
					registry.SetValue("sipName", crypter.Encrypt(value));
					sipName = value;
					registry.Flush();
				}
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (System.Security.SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}

		/// <summary>
		/// Get the SIP-Address
		/// </summary>
		public String SipAddress
		{
			get
			{
				if (sipAddress == null) 
				{
					sipAddress = crypter.Decrypt((String)registry.GetValue("sipAddress"));
				}
				if (sipAddress != null) 
				{
					return sipAddress;
				}
				return String.Empty;
			}
			set
			{
				try 
				{
					registry.SetValue("sipAddress", crypter.Encrypt(value));
					sipAddress = value;
					registry.Flush();
				}
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (System.Security.SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}

		/// <summary>
		/// Get the SIP-Authentication-Name
		/// </summary>
		public String SipAuth
		{
			get
			{
				if (sipAuth == null) 
				{
					sipAuth = crypter.Decrypt((String)registry.GetValue("sipAuth"));
				}
				if (sipAuth != null) 
				{
					return sipAuth;
				}
				return String.Empty;
			}
			set
			{
				try 
				{
					registry.SetValue("sipAuth", crypter.Encrypt(value));
					sipAuth = value;
					registry.Flush();
				}
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (System.Security.SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}

		// Enable/disable custom sip user
		public bool UseSipAuth
		{
			get
			{
				if (useSipAuth == null) 
				{
					useSipAuth = crypter.Decrypt((String)registry.GetValue("useSipAuth"));
				}
				// Check if useSipAuth = true
				if ((useSipAuth == null) || (useSipAuth.Equals(Boolean.TrueString))) 
				{
					// Like KeyPressBeep, this defaults to true when nothing is stored.
					return true;
				}
				// if useSipAuth = false
				return false;
			}
			set
			{
				try 
				{
					String truth;
					if (value) 
					{
						// if useSipAuth = true
						truth = Boolean.TrueString;
					}
					else 
					{
						// if useSipAuth = false
						truth = Boolean.FalseString;
					}
					registry.SetValue("useSipAuth", crypter.Encrypt(truth));
					useSipAuth = value.ToString();
					registry.Flush();
				}
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (System.Security.SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}

		// Get SIP-Proxy
		public String SipProxy
		{
			get
			{
				if (sipProxy == null) 
				{
					sipProxy = crypter.Decrypt((String)registry.GetValue("sipProxy"));
				}
				if (sipProxy != null) 
				{
					return sipProxy;
				}
				return String.Empty;
			}
			set
			{
				try 
				{
					registry.SetValue("sipProxy", crypter.Encrypt(value));
					sipProxy = value;
					registry.Flush();
				}
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (System.Security.SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}

		// Enable/disable custom sip proxy
		public bool UseSipProxy
		{
			get
			{
				if (useSipProxy == null) 
				{
					useSipProxy = crypter.Decrypt((String)registry.GetValue("useSipProxy"));
				}
				// Check if useCustomSipProxy = true
				if ((useSipProxy == null) || (useSipProxy.Equals(Boolean.TrueString))) 
				{
					// Also defaults to true when nothing is stored.
					return true;
				}
				// if useCustomSipProxy = false
				return false;
			}
			set
			{
				try 
				{
					String truth;
					if (value) 
					{
						// if useCustomSipProxy = true
						truth = Boolean.TrueString;
					}
					else 
					{
						// if useCustomSipProxy = false
						truth = Boolean.FalseString;
					}
					registry.SetValue("useSipProxy", crypter.Encrypt(truth));
					useSipProxy = value.ToString();
					registry.Flush();
				}
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (System.Security.SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}

		// Get/Set disble SIP
		public bool DisableSIP
		{
			get
			{
				if (disableSIP == null) 
				{
					disableSIP = crypter.Decrypt((String)registry.GetValue("disableSIP"));
				}
				// Check if SIP is disabled
				if ((disableSIP != null) && (disableSIP.Equals(Boolean.TrueString))) 
				{
					// Defaults to false when nothing is stored, so SIP stays enabled unless True
					// was saved.
					return true;
				}
				// if SIP is enabled
				return false;
			}
			set
			{
				try 
				{
					String truth;
					if (value) 
					{
						// if SIP is disabled
						truth = Boolean.TrueString;
					}
					else 
					{
						// if SIP is enabled
						truth = Boolean.FalseString;
					}
					registry.SetValue("disableSIP", crypter.Encrypt(truth));
					disableSIP = value.ToString();
					registry.Flush();
				}
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (System.Security.SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}

		/// <summary>
		/// Get the codec jump list
		/// </summary>
		public String Codecs
		{
			get
			{
				if (codecs == null) 
				{
					codecs = crypter.Decrypt((String)registry.GetValue("c"));
				}
				if (codecs != null) 
				{
					return codecs;
				}
				// Unlike the other string properties, this one returns null rather than an empty
				// string when nothing is cached, so callers must check for null.
				return null;
			}
			set
			{
				try 
				{
					registry.SetValue("c", crypter.Encrypt(value));
					codecs = value;
					registry.Flush();
				}
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (System.Security.SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}

		/// <summary>
		/// Get/Set the licence expire date
		/// </summary>
		public String Expire
		{
			get
			{
				if (expire == null) 
				{
					// Stored under grk. A missing value returns an empty string without caching,
					// and only a value that is present is decrypted.
					string e = (String)registry.GetValue("grk");
					if (e == null) 
					{
						return String.Empty;
					}
					expire = crypter.Decrypt(e);
					// Licens expire date was catastrophically damaged => time is up!
					if (expire == null)
                    {
						// A stored value that decrypts to null gives null rather than an empty
						// string, so callers can tell a damaged entry from a missing one. Neither
						// case is cached.
						return null;
                    }
				}
				if (expire != null) 
				{
					return expire;
				}
				return String.Empty;
			}
			set
			{
				try 
				{
					registry.SetValue("grk", crypter.Encrypt(value));
					registry.Flush();
					expire = value;
				}
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (System.Security.SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}

		/// <summary>
		/// Pairs a display name with its RTP payload type and labels the entries in
		/// supportedCodecs.
		/// </summary>
		internal struct CodecType 
		{
			public string name;
			public RTP.AVP type;

			public CodecType(String name, RTP.AVP type) 
			{
				this.name = name;
				this.type = type;
			}
		}

		/// <summary>
		/// Filled once in the constructor. It is public and mutable, so a change made by any caller
		/// is seen by every user of the single instance.
		/// </summary>
		public ArrayList supportedCodecs; 
	}

}
