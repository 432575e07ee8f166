using System;
using System.Windows.Forms;
using System.Net;
using System.Text;
using System.Collections.Specialized;
using System.Web;
using System.Globalization;

namespace Plugin
{
	public delegate void ConfigChangedEventHandler(
		object source, 
		EventArgs e);

	public class MainApp : IDisposable
	{
		/// <summary>
		/// Target of every signature post; the query string selects the forum's profile-edit
		/// configuration handled by PostToForum.
		/// </summary>
		const string HfrUri = "http://forum.hardware.fr/user/editprofil_validation.php?config=hardwarefr.inc";

		#region private members

		private PluginPrefs Prefs;
		private WebClient ClientWeb; 
		private WebProxy Proxy;
		private NetworkCredential Credentials;

		private IPlayerWatcher watcher;

		private HFRCookie IdCookie;
		
		private Uri UriForum;

		/// <summary>
		/// Last tag set received from the watcher; null means no song is known, which
		/// prefs_ConfigChanged uses to skip reposting.
		/// </summary>
		private NameValueCollection CurrentID3Atts;

		private bool PluginStarted;
		private bool UseProxyAuthentication;

		private bool disposed = false;

		#endregion
		#region Properties

		public IPlayerWatcher Watcher
		{
			get
			{
				return watcher;
			}
		}

		public bool Started
		{
			get 
			{
				return PluginStarted;
			}
			set 
			{
				PluginStarted = value;
			}
		}
		#endregion
		#region Constructor

		public MainApp(IntPtr winampHwnd)
		{
			UriForum = new Uri(HfrUri);
			
			Prefs = PluginPrefs.GetInstance();
			Proxy = null;
			Credentials = null;

			// The plugin needs to have this cookie to post on the HFR
			// forum <http://forum.hardware.fr>, it needs an ID and 
			// a password. It create it with the Prefs head informations
			if (PseudoAndPassExist())
			{
				IdCookie  = new HFRCookie(
					Prefs.GenPassword,
					Prefs.GenPseudo);
			}
			// instanciate the webclient
			ClientWeb = new WebClient();

			// Choosing the player to hook up
			// now winamp
			watcher = new WinampWatcher (winampHwnd);

			// adding the events handlers
			watcher.SongChanged += 
				new SongChangedEventHandler(
				watcher_SongChanged);

			// Both handlers are attached before StartPlugin runs below, so the first song reported
			// after start is never missed.
			watcher.PlayerStopped += 
				new PlayerStoppedEventHandler(
				watcher_PlayerStopped);

			// this event is set in the prefs window
			Prefs.ConfigChanged +=
				new ConfigChangedEventHandler(prefs_ConfigChanged);

			// Runs before StartPlugin so WebRequest.DefaultWebProxy is already set when the first
			// post is made.
			InitProxy();

			// the user choosed to start the plugin last time
			if (Prefs.PluginActif)
				StartPlugin();		
		}

		#endregion
		#region Methods

		public void StartPlugin()
		{
			PluginStarted = true;
			watcher.Start();
		}
		public void StopPlugin()
		{
			watcher.Stop();
			PluginStarted = false;
		}

		// The genuine HFR Genertor Adm uploaded this code, but the presence
		// of WinAmp do not allow this code to work. When I run this genertor, the one
		// from the forum, an exception is thrown, System.Net.WebException. The error messagre
		// is The underlying connection was closed: The server committed a protocool violation.
		// This error is caused by an &x13, present in the multipart boundary, when running Winamp.
		// I do not get this error when Winamp is not running.
		// My app do not upload the HFR generator, that's the reason for doing this way, i.e.
		// using my own code to upload to the the config page of the forum with the headers and content	
		private void PostToForum(string signature)
		{
			try
			{
				ClientWeb.UploadData(
					UriForum, 
					"POST", 
					InitRequestHeaders(signature));
			}
			catch(WebException e)
			{
				MessageBox.Show(
					e.Message,
					"Forum Signature Update Plugin", 
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Despite the name, this returns the request body and only sets headers as a side effect.
		/// IdCookie is assigned only when PseudoAndPassExist returns true; without it the post goes
		/// with no Cookie header, and the forum's refusal is shown by PostToForum.
		/// </summary>
		private Byte[] InitRequestHeaders(string signature)
		{
			// the formatted url encoded content, must be in iso-8859-1
			Byte[] content = Encoding.GetEncoding("iso-8859-1").GetBytes(GetParams(signature));

			// clearing all headers added from the previous call of this method
			ClientWeb.Headers.Clear();
			if (IdCookie != null)
				ClientWeb.Headers.Add("Cookie", IdCookie.Cookie);

			ClientWeb.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
			return content;
		}	

		/// <summary>
		/// The proxy becomes the process-wide default rather than being set on ClientWeb alone.
		/// Credentials are attached only when a login or a password was entered.
		/// </summary>
		private void InitProxy()
		{
			if (CheckForProxy())
			{
				if (UseProxyAuthentication)
				{
					if (Proxy != null)
					{
						Credentials = new NetworkCredential(
							Prefs.ProxyLogin, 
							Prefs.ProxyPassword);
						Proxy.Credentials = Credentials;
					}
				}
				if (Proxy != null)
				{
					WebRequest.DefaultWebProxy = Proxy;
				}
			}
		}
		
		/// <summary>
		/// Builds Proxy as a side effect and returns true only when both a host and a port are set;
		/// a non-numeric port such as "80a" counts as no port.
		/// </summary>
		private bool CheckForProxy()
		{
			bool checkProxy = false;
			int port;

			if (Prefs.UseProxy)
			{
				if (ProxyUrlNotEmpty() && ProxyPortNotEmpty() &&
					Int32.TryParse(Prefs.ProxyPort, NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
				{
						// Port is parsed with the invariant culture, so "8080" gives 8080 whatever
						// the user's locale.
						Proxy = new WebProxy(
							Prefs.ProxyUrl, 
							port);

						if (ProxyLoginNotEmpty() || ProxyPassNotEmpty())
						{
							 UseProxyAuthentication = true;
						}
						// UseProxyAuthentication is only ever set to true here and never reset.
						checkProxy = true;
				}
			}
			return checkProxy;
		}

		/// <summary>
		/// The signature comes URL-encoded by the callers; the citation and configuration values
		/// are encoded here, in the same iso-8859-1.
		/// </summary>
		private string GetParams(string signature)
		{
			return 
				String.Format(
				"citation={0}&signature={1}&configuration={2}&page=2&submit=Valider+les+modifications",
				HttpUtility.UrlEncode(Prefs.GenCitation, Encoding.GetEncoding("iso-8859-1")),
				signature,
				HttpUtility.UrlEncode(Prefs.ConfigMat, Encoding.GetEncoding("iso-8859-1")));
		}

		// returns the formatted signature to post to the forum,
		// according to the patterns in the Preferences
		private string GetNowPlaying(
			String			pattern, 
			NameValueCollection atts,
			string[]		infos)
		{
			string nowPlaying = String.Empty;

			nowPlaying = pattern.Replace("{TITLE}", atts["TITLE"]);
			nowPlaying = nowPlaying.Replace("{ARTIST}", atts["ARTIST"]);
			nowPlaying = nowPlaying.Replace("{YEAR}", atts["YEAR"]);
			nowPlaying = nowPlaying.Replace(
				"{TRACK}", 
				atts["TRACK"]);

			nowPlaying = nowPlaying.Replace("{ALBUM}", atts["ALBUM"]);

			// infos[1] is the album id and infos[2] the price; both placeholders are blanked when
			// no catalogue data is available, so the raw tokens never reach the forum.
			if (infos != null)
			{
				nowPlaying = nowPlaying.Replace(
					"{IDALBUM}", 
					infos[1]);

				nowPlaying = nowPlaying.Replace(
					"{PRIX}", 
					infos[2]);

			}
			else
			{
				nowPlaying = nowPlaying.Replace(
					"{IDALBUM}", 
					String.Empty);

				nowPlaying = nowPlaying.Replace(
					"{PRIX}", 
					String.Empty);
			}
			return nowPlaying;
		}
		
		// returns the formatted signature to post to the forum
		// {NP} from the signature pattern is replaced by the 
		// modified NowPlaying (modified by the Discofeel search
		// if the preference is set to true)
		private string CreateSignature(
			String pattern, 
			NameValueCollection ID3)
		{
			string nowPlaying = null;
			string output;
			String[] discofeelInfos = null; 

			// With null tags, for example on stop, nowPlaying stays null and Replace then removes
			// {NP} from the pattern.
			if (ID3 != null)
			{
				if (Prefs.UseDiscofeel)
				{
					// instanciate the discofeel page 
					DiscofeelPage album = new DiscofeelPage(ID3);
					discofeelInfos = album.DiscofeelInfos;
					// The test is against infos[1], so a catalogue id of "0" or an empty id counts
					// as no match.
					if (discofeelInfos != null && InfosDiscofeelAreHere(discofeelInfos))
					{
						nowPlaying = GetNowPlaying(
								Prefs.SigPattern, 
								ID3,
								discofeelInfos);
					}
					else
					{
						nowPlaying = GetNowPlaying(
							Prefs.SigPattern, 
							ID3,
							null);
					}
				}
				else
				{
					nowPlaying = GetNowPlaying(
						Prefs.SigPattern, 
						ID3,
						null);
				}
			}

			if (NPIsInSignature())
			{
				output = pattern.Replace(
					"{NP}", 
					nowPlaying);
			}
			else
			{
				output = pattern;
			}

			// Add a link to Discofeel
			if (Prefs.UseDiscofeel)
			{
				if (InfosDiscofeelAreHere(discofeelInfos))
				{
					string urlDiscofeel = String.Format(
						"http://www.discofeel.com/album-{0}.html",
						discofeelInfos[1]);

					output = String.Format(
						"[url={0}]{1}[/url]",
						urlDiscofeel,
						output);
				}
			}

			// Encoding must happen after the link wrap, and with the same iso-8859-1 encoding used
			// for the body bytes, or accented characters are garbled.
			output = HttpUtility.UrlEncode(output, Encoding.GetEncoding("iso-8859-1"));

			return output;
		}

		// returns the formatted signature to post to the forum
		// {NP} from the signature pattern is replaced by the
		// condensed NowPlayng (not string.Empty is no ID3 are found in the file
		// must not be a null reference, but an empty string)
		private string CreateSignature(
			String pattern, 
			String Song)
		{
			// Used when tags are empty; Song must be a string, even an empty one, because Replace
			// with a null value removes the placeholder.
			if (NPIsInSignature())
			{
				return HttpUtility.UrlEncode(
					pattern.Replace(
					"{NP}", 
					Song),
					Encoding.GetEncoding("iso-8859-1"));
			}
			else
			{
				return HttpUtility.UrlEncode(pattern, Encoding.GetEncoding("iso-8859-1"));
			}
		}
		#endregion
		#region eventHandlers
		#region Watcher events

		private void watcher_SongChanged(object sender, SongChangedEventArgs e)
		{
			// storing the ID3 attributes
			CurrentID3Atts = e.ID3Attributes;

			// Checked on every song so that unticking the option stops posting even while the
			// watcher keeps running.
			if (Prefs.PluginActif)
			{
				// Falls back to the player's title text when every tag is empty.
				if (AttributesAreHere(CurrentID3Atts))
				{
					PostToForum(
						CreateSignature(
						Prefs.PatternLecture,
						CurrentID3Atts));
				}
				else
				{
					PostToForum(
						CreateSignature(
						Prefs.PatternLecture,
						e.SongTitle));
				}
			}
		}

		private void watcher_PlayerStopped(object sender, EventArgs e)
		{
			CurrentID3Atts = null;
			// Posts regardless of PluginActif, and CurrentID3Atts is cleared first so a later
			// apply does not repost the old song.
			PostToForum(CreateSignature(Prefs.PatternStop, CurrentID3Atts));
		}
		#endregion
		#region Prefs events

		private void prefs_ConfigChanged(object sender, EventArgs e)
		{
			if (PseudoAndPassExist())
			{
				// The cookie is rebuilt on every apply so that changed login details take effect
				// on the next post.
				IdCookie  = null;
				IdCookie  = new HFRCookie(
					Prefs.GenPassword,
					Prefs.GenPseudo);
			}
			
			// the user click the apply button, and the plugin was not actif,
			// but he puts it in an action state
			// we are going to update the signature on the forum
			// and start the watcher
			if (Prefs.PluginActif)
			{
				if(!PluginStarted)
				{
					StartPlugin();
				}
				// if there is no previous song, do nothing
				if ( CurrentID3Atts != null )
				{
					PostToForum(
						CreateSignature(
						Prefs.PatternLecture, 
						CurrentID3Atts));
				} 
			}
			else // the user unchecks the actif checkbox
				PostToForum(
					CreateSignature(Prefs.PatternStop, 
					(NameValueCollection)null));
		}
		#endregion
		#endregion
		#region Utility methods

		private bool PseudoAndPassExist()
		{
			// Only the password is null-checked and only the pseudo is empty-checked; an empty
			// password still builds a cookie.
			return Prefs.GenPassword != null && Prefs.GenPseudo != String.Empty; 
		}
		private bool ProxyUrlNotEmpty()
		{
			return Prefs.ProxyUrl != null && Prefs.ProxyUrl.Length != 0;
		}
		
		private bool ProxyPortNotEmpty()
		{
			return Prefs.ProxyPort != null && Prefs.ProxyPort.Length != 0;
		}
		private bool ProxyLoginNotEmpty()
		{
			return Prefs.ProxyLogin != null && Prefs.ProxyLogin.Length != 0;
		}
		private bool ProxyPassNotEmpty()
		{
			return Prefs.ProxyPassword != null && Prefs.ProxyPassword.Length != 0;
		}
		private bool NPIsInSignature()
		{
			// True if either pattern holds {NP}; the result is the same whichever pattern is being
			// filled.
			return (Prefs.PatternStop.IndexOf("{NP}") != -1 || Prefs.PatternLecture.IndexOf("{NP}") != -1);
		}
		private bool InfosDiscofeelAreHere(string[] infos)
		{
			// Expects at least two elements; infos[1] holds the album id.
			return (infos != null && infos[1] != String.Empty && infos[1] != "0");
		}
		private bool AttributesAreHere(NameValueCollection ID3)
		{
			// A missing key returns null, which is not equal to string.Empty, so absent tags count
			// as present.
			return  ID3["ARTIST"]  != string.Empty
			     || ID3["TITLE"]   != string.Empty
				 || ID3["ALBUM"]   != string.Empty
				 || ID3["YEAR"]	   != string.Empty
				 || ID3["TRACK"]   != string.Empty;
		}

		#endregion
		#region IDisposable

		// Implement IDisposable. 
		// Do not make this method virtual. 
		// A derived class should not be able to override this method. 
		public void Dispose() 
		{
			Dispose(true);

			// Take yourself off the Finalization queue 
			// to prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this); 
		}
		

		// Dispose(bool disposing) executes in two distinct scenarios. 
		// If disposing equals true, the method has been called directly 
		// or indirectly by a user's code. Managed and unmanaged resources 
		// can be disposed. 
		// If disposing equals false, the method has been called by the 
		// runtime from inside the finalizer and you should not reference 
		// other objects. Only unmanaged resources can be disposed. 
		protected virtual void Dispose(bool disposing) 
		{
			// Check to see if Dispose has already been called. 
			if( !this.disposed ) 
			{
				// Prefs, and the watcher, may outlive the plugin: the handlers are taken off so a
				// later apply or song reaches nothing disposed.
				if (disposing)
				{
					Prefs.ConfigChanged -= new ConfigChangedEventHandler(prefs_ConfigChanged);
					watcher.SongChanged -= new SongChangedEventHandler(watcher_SongChanged);
					watcher.PlayerStopped -= new PlayerStoppedEventHandler(watcher_PlayerStopped);
				}
				// the WebClient Dispose method don't need to check the 
				// disposing argument, it doesn't finalize. 
				ClientWeb.Dispose();
			} 
			// Note disposing has been done. 
			disposed = true; 
		}
		#endregion
	}
}
