using System;
using System.Collections.Specialized;
using System.Windows.Forms;

namespace Plugin
{
	/// <summary>
	/// Handles HFR Updater's settings.
	/// </summary>
	/// <remarks>Preferences are loaded at startup.
	/// A Singleton.
	/// </remarks>
	public class PluginPrefs
	{
		/// <summary>
		/// Raised only at the end of SavePrefs, after every value has been written to the file, so
		/// handlers that re-read settings see the saved values.
		/// </summary>
		public event ConfigChangedEventHandler ConfigChanged;
		// Private fields
		private IniFile prefsFile;
		/// <summary>
		/// The flag and the instance are set without locking, so GetInstance assumes callers on a
		/// single thread (the Windows Forms UI thread).
		/// </summary>
		private static bool instanceExists = false;
		private static PluginPrefs prefs;
		private string pseudoLogin;
		private string passLogin;
		private string citation;
		private string signature;
		private string configMat;
		private string cookie;
		private bool useProxy;
		private string proxyPort;
		private string proxyURL;
		private string proxyLogin;
		private string proxyPassword;
		private string globalPattern;
		private string playingPattern;
		private string stopPattern;
		private bool pluginActive;
		private bool useDiscofeel;		

		// Public properties
		public string GenPseudo
		{
			get{return pseudoLogin;}
			set{pseudoLogin = value;}
		}

		public string GenPassword
		{
			get{return passLogin;}
			set{passLogin = value;}
		}

		public string GenCitation
		{
			get{return citation;}
			set{citation = value;}
		}

		public string GenSignature
		{
			get{return signature;}
			set{signature = value;}
		}

		public string ConfigMat
		{
			get{return configMat;}
			set{configMat = value;}
		}

		public bool UseProxy
		{
			get{return useProxy;}
			set{useProxy = value;}
		}

		public string ProxyPort
		{
			get{return proxyPort;}
			set{proxyPort = value;}
		}

		public string ProxyUrl
		{
			get{return proxyURL;}
			set{proxyURL = value;}
		}

		public string ProxyLogin
		{
			get{return proxyLogin;}
			set{proxyLogin = value;}
		}

		public string ProxyPassword
		{
			get{return proxyPassword;}
			set{proxyPassword = value;}
		}

		public string SigPattern
		{
			get{return globalPattern;}
			set{globalPattern = value;}
		}

		public string IdCookie
		{
			get{return cookie;}
			set{cookie = value;}
		}

		public string PatternLecture
		{
			get{return playingPattern;}
			set{playingPattern = value;}
		}

		public string PatternStop
		{
			get{return stopPattern;}
			set{stopPattern = value;}
		}

		public bool PluginActif
		{
			get{return pluginActive;}
			set{pluginActive = value;}
		}

		public bool UseDiscofeel
		{
			get{return useDiscofeel;}
			set{useDiscofeel = value;}
		}

		/// <summary>
		/// Private default constructor.
		/// </summary>
		/// <remarks>
		/// Sets prefsFile path, loads prefs from file, and the profile.
		/// </remarks>
		private PluginPrefs()
		{
			// The settings file lives under the roaming application data folder, one per Windows
			// user.
			string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			string prefsFilePath = appDataPath+"\\HFR Signature Update\\gen_hfr.ini";
			// Create a PluginPrefsFile Object with "gen_hfr.ini" file
			prefsFile = new IniFile(prefsFilePath);
			// Loads prefs from file
			LoadPrefs();
			// Load profile
			if (PasswordNotEmpty() || PseudoNotEmpty())
				LoadProfile();
		}

		/// <summary>
		/// Returns a Singleton instance.
		/// </summary>
		/// <returns>The instance of PluginPrefs.</returns>
		public static PluginPrefs GetInstance()
		{
			// The first call builds the instance, which reads the file and may block on the
			// profile download and show an error box.
			if (!instanceExists)
			{
				prefs = new PluginPrefs();
				instanceExists = true;
			}
			return prefs;
		}

		/// <summary>
		/// Gets signature values from an HFRProfile object, and update settings.
		/// </summary>
		private void LoadProfile()
		{
			// Gather all signature related values
			HFRProfile prof = new HFRProfile(new HFRCookie(passLogin,pseudoLogin));

			// Only network errors are caught here; anything else thrown while parsing the page
			// propagates out of the constructor and out of GetInstance.
			try
			{
				UpdateProfileVars(prof.GetProfileValues());
			}
			catch(System.Net.WebException e)
			{
				// On failure citation, signature and configMat stay null, and the instance is
				// still created.
				MessageBox.Show(e.Message,"Erreur",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Updates settings from a NameValueCollection object.
		/// </summary>
		/// <param name="values">The NameValueCollection object to use to update the values.</param>
		private void UpdateProfileVars(NameValueCollection values)
		{
			// A missing key in the collection yields null rather than throwing, so an unexpected
			// page leaves these fields null.
			citation = values["citation"];
			signature = values["signature"];
			configMat = values["configuration"];
		}

		/// <summary>
		/// Loads settings.
		/// </summary>
		private void LoadPrefs()
		{
			pseudoLogin = prefsFile.IniReadValue("general","pseudo");
			passLogin = prefsFile.IniReadValue("general","password");
			// Any value other than "0", including a missing key, turns the proxy on; the same rule
			// applies to pluginactif and discofeel below.
			if (prefsFile.IniReadValue("proxy","useproxy")=="0")
				useProxy = false;
			else
				useProxy = true;
			proxyURL = prefsFile.IniReadValue("proxy","url");
			proxyPort = prefsFile.IniReadValue("proxy","port");
			proxyLogin = prefsFile.IniReadValue("proxy","login");
			proxyPassword = prefsFile.IniReadValue("proxy","pass");
			globalPattern = prefsFile.IniReadValue("format","pattern");
			PatternLecture = prefsFile.IniReadValue("format","patternlecture");
			PatternStop = prefsFile.IniReadValue("format","patternstop");
			if (prefsFile.IniReadValue("divers","pluginactif")=="0")
				pluginActive = false;
			else
				pluginActive = true;
			if (prefsFile.IniReadValue("divers","discofeel")=="0")
				useDiscofeel = false;
			else
				useDiscofeel = true;
		}

		/// <summary>
		/// Saves settings to file.
		/// </summary>
		public void SavePrefs()
		{
			prefsFile.IniWriteValue("general","pseudo",pseudoLogin);
			prefsFile.IniWriteValue("general","password",passLogin);
			if (useProxy)
				prefsFile.IniWriteValue("proxy","useproxy","1");
			else
				prefsFile.IniWriteValue("proxy","useproxy","0");
			// Keys are written as "URL", "Port", "Login" and "Pass" but read back as "url",
			// "port", "login" and "pass"; this only round-trips if the ini lookup ignores case.
			prefsFile.IniWriteValue("proxy","URL",proxyURL);
			prefsFile.IniWriteValue("proxy","Port",proxyPort);
			prefsFile.IniWriteValue("proxy","Login",proxyLogin);
			prefsFile.IniWriteValue("proxy","Pass",proxyPassword);
			prefsFile.IniWriteValue("format","pattern",globalPattern);
			prefsFile.IniWriteValue("format","patternlecture",PatternLecture);
			prefsFile.IniWriteValue("format","patternstop",PatternStop);
			if (pluginActive)
				prefsFile.IniWriteValue("divers","pluginactif","1");
			else
				prefsFile.IniWriteValue("divers","pluginactif","0");
			if (useDiscofeel)
				prefsFile.IniWriteValue("divers","discofeel","1");
			else
				prefsFile.IniWriteValue("divers","discofeel","0");
			
			// Handlers run synchronously on the caller's thread after the file is written.
			if (ConfigChanged != null)
				ConfigChanged(this,EventArgs.Empty);
		}
		
		/// <summary>
		/// Tests whether user's pseudo has been saved.
		/// </summary>
		/// <returns>False if the pseudo has not been saved.</returns>
		private bool PseudoNotEmpty()
		{
			// Equivalent to string.IsNullOrEmpty; whitespace-only values count as set.
			if (pseudoLogin == null || pseudoLogin.Length == 0)
				return false;
			return true;
		}

		/// <summary>
		/// Tests whether user's password has been saved.
		/// </summary>
		/// <returns>False if the password has not been saved.</returns>
		private bool PasswordNotEmpty()
		{
			if (passLogin == null || passLogin.Length == 0)
				return false;
			return true;
		}
	}
}
