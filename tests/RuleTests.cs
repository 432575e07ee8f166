/*
 * Checks the plugin's edge cases with the same PluginHost. These cover album look-ups that find no
 * id or cannot be reached, a forum that refuses the post, settings changed while running, and the
 * dialog's checks on what it saves. The rest check how PluginPrefs reads switches, IniFile's case
 * rules and the cookie HFRCookie builds. DiscofeelUnreachable is set as WebRequest.DefaultWebProxy
 * to cut off only the look-up requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Xunit;

namespace Plugin.Tests
{
	/// <summary>
	/// The rules, branches and error paths that the plugin's work rests on.
	/// </summary>
	public class RuleTests
	{
		/// <summary>
		/// Sends Discofeel's look-ups to a closed port, and the rest to the forum stand-in.
		/// </summary>
		private class DiscofeelUnreachable : IWebProxy
		{
			private readonly Uri forum;
			/// <summary>
			/// A free port with nothing listening, so look-up requests sent there fail.
			/// </summary>
			private readonly Uri closed = new Uri("http://127.0.0.1:" + PluginHost.FreePort() + "/");

			public DiscofeelUnreachable(int port)
			{
				forum = new Uri("http://127.0.0.1:" + port + "/");
			}

			public ICredentials Credentials { get; set; }

			public Uri GetProxy(Uri destination)
			{
				// Requests to the host discofeel.com go to the closed port, and all others go to
				// the forum server.
				return destination.Host == "discofeel.com" ? closed : forum;
			}

			public bool IsBypassed(Uri host)
			{
				// Nothing is bypassed, so every request goes through GetProxy.
				return false;
			}
		}

		[Fact]
		public void DiscofeelWithoutAnAlbumIdBlanksItAndAddsNoLink()
		{
			// In the catalogue Artist A has id 0 and Artist B an empty id; Artist C is absent and
			// is played only after look-ups are cut off.
			using (PluginHost host = new PluginHost(PluginHost.Settings.Replace("discofeel=0", "discofeel=1")
				.Replace("{ARTIST} - {TITLE}", "{TITLE}{IDALBUM}{PRIX}"), "Artist A;Album X;0;5\nArtist B;Album Y;;9\n",
				"a.mp3|T1|Artist A|||Album X\nb.mp3|T2|Artist B|||Album Y\nc.mp3|T3|Artist C|||Album Z\n"))
			{
				host.Start();
				host.Play(0);
				host.Play(1);
				// The log is cleared so the web error found below comes from the third song's
				// look-up.
				File.Delete("c:/pluginlog.log");
				WebRequest.DefaultWebProxy = new DiscofeelUnreachable(host.Port);
				host.Play(2);
				// None of the three gets an id, so IDALBUM and PRIX stay empty and no url tag
				// wraps the post.
				Assert.Equal(new[] {"NP T1", "NP T2", "NP T3"}, host.Printed(3));
				Assert.Contains(" ***** Erreur web : ", File.ReadAllText("c:/pluginlog.log"));
			}
		}

		[Fact]
		public void ForumRefusingThePostShowsTheError()
		{
			using (PluginHost host = new PluginHost(PluginHost.Settings.Replace("password=secret", "password=faux")))
			{
				// A wrong password still starts with no box, but the post is refused: Play shows
				// the plugin's box and nothing is printed.
				Assert.Empty(host.Start());
				Assert.Equal(new[] {"Forum Signature Update Plugin"}, host.Play(0));
				Assert.Empty(host.Printed(0));
			}
			// With no login kept, the post goes without a cookie and is refused the same way.
			using (PluginHost host = new PluginHost(PluginHost.Settings.Replace("pseudo=moi", "pseudo=")
				.Replace("password=secret", "password=")))
			{
				Assert.Empty(host.Start());
				Assert.Equal(new[] {"Forum Signature Update Plugin"}, host.Play(0));
			}
		}

		[Fact]
		public void SettingsChangeRepostsTheSongAndTurningOffPostsTheStop()
		{
			using (PluginHost host = new PluginHost(PluginHost.Settings))
			{
				host.Start();
				host.Play(0);
				// Saving a new reading pattern reposts the current song with it at once.
				PluginHost.Modals(host.Winamp.Configure, delegate(FrmProfile dialog)
				{
					PluginHost.Control<TextBox>(dialog, "txtPattSigReading").Text = "Lecture {NP}";
					PluginHost.Control<Button>(dialog, "cmdValider").PerformClick();
				});
				PluginHost.Modals(host.Winamp.Configure, delegate(FrmProfile dialog)
				{
					// Turning the switch off and saving posts the stop signature.
					PluginHost.Control<CheckBox>(dialog, "chkPluginOn").Checked = false;
					PluginHost.Control<Button>(dialog, "cmdValider").PerformClick();
				});
				// Off: the next song is not posted.
				host.Play(1);
				Assert.Equal(new[] {"NP Artist A - Café", "Lecture Artist A - Café", "En pause"}, host.Printed(3));
			}
		}

		[Fact]
		public void SettingsDialogRefusesAMissingLoginOrProxy()
		{
			using (PluginHost host = new PluginHost(PluginHost.Settings))
			{
				host.Start();
				string before = host.Ini;
				List<object> seen = new List<object>();
				// Modals returns the captions of the message boxes raised while the dialog was
				// open.
				List<string> boxes = PluginHost.Modals(host.Winamp.Configure, delegate(FrmProfile dialog)
				{
					TextBox url = PluginHost.Control<TextBox>(dialog, "txtProxyURL");
					CheckBox proxy = PluginHost.Control<CheckBox>(dialog, "chkProxy");
					// The proxy URL box is enabled only while chkProxy is checked.
					seen.Add(url.Enabled);
					proxy.Checked = true;
					seen.Add(url.Enabled);
					PluginHost.Control<TextBox>(dialog, "txtProxyPort").Text = "3128";
					PluginHost.Control<TextBox>(dialog, "txtPassword").Text = "";
					// The first save, with an empty password, is refused with a box.
					PluginHost.Control<Button>(dialog, "cmdValider").PerformClick();
					PluginHost.Control<TextBox>(dialog, "txtPassword").Text = "secret";
					// With the password back, the proxy fields are still refused, so the dialog
					// stays visible.
					PluginHost.Control<Button>(dialog, "cmdValider").PerformClick();
					seen.Add(dialog.Visible);
					dialog.Close();
				});
				Assert.Equal(new object[] {false, true, true}, seen);
				Assert.Equal(new[] {"Mise à jour de la signature HFR", "Mise à jour de la signature HFR"}, boxes);
				// Neither refused save wrote to the ini.
				Assert.Equal(before, host.Ini);
			}
		}

		[Fact]
		public void PrefsSwitchesAreOffOnlyOnZero()
		{
			// pluginactif=oui is not 0, so it counts as on. A missing discofeel key is on too, and
			// a missing stop pattern reads as empty.
			using (new PluginHost("[proxy]\nuseproxy=0\n[divers]\npluginactif=oui\n"))
			{
				PluginPrefs prefs = PluginPrefs.GetInstance();
				Assert.Equal(new[] {false, true, true}, new[] {prefs.UseProxy, prefs.PluginActif, prefs.UseDiscofeel});
				Assert.Equal("", prefs.PatternStop);
			}
		}

		[Fact]
		public void IniFileMatchesNamesWhateverTheirCase()
		{
			string path = Path.GetTempFileName();
			File.Delete(path);
			// The file is deleted first, so reading from a missing file returns an empty string.
			IniFile ini = new IniFile(path);
			Assert.Equal("", ini.IniReadValue("proxy", "url"));
			ini.IniWriteValue("proxy", "URL", "a");
			// A null value is written as an empty one.
			ini.IniWriteValue("format", "pattern", null);
			ini.IniWriteValue("Proxy", "Port", "80");
			// Names match whatever their case: this overwrites URL in place under the first
			// spelling of the section, while the key takes the new spelling.
			ini.IniWriteValue("PROXY", "url", "b");
			Assert.Equal(new[] {"[proxy]", "url=b", "Port=80", "[format]", "pattern="}, File.ReadAllLines(path));
			Assert.Equal("b", ini.IniReadValue("proxy", "url"));
			Assert.Equal("", ini.IniReadValue("proxy", "login"));
			// A key that exists only in another section reads as empty.
			Assert.Equal("", ini.IniReadValue("general", "port"));
		}

		[Fact]
		public void CookieCarriesTheLowerCaseMd5OfThePassword()
		{
			// The cookie joins sign, passs and user in that order, with passs in lowercase hex.
			Assert.Equal("sign=1; passs=5ebe2294ecd0e0f08eab7690d2a6ee69; user=moi", new HFRCookie("secret", "moi").Cookie);
		}
	}
}
