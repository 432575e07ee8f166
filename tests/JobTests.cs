/*
 * Drives the plugin end to end through PluginHost. Each test builds a host from an ini text
 * (PluginHost.Settings, sometimes edited with string Replace) and seeds the profile that the
 * network side returns. It then calls Start, plays playlist entries by index and reads back the
 * signatures posted. Start and Play return the message boxes they raised, so an empty result means
 * no error was shown. PluginPrefs is one shared instance read after Start, and Modals runs a host
 * action that opens a dialog, handing that dialog to a delegate. The last two tests drive
 * ParseHTML and Utils directly, with no host.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace Plugin.Tests
{
	/// <summary>
	/// One test for each thing the plugin does: the plugin started by its host, the forum stand-in as its network.
	/// </summary>
	public class JobTests
	{
		[Fact]
		public void StartLoadsTheProfileAndWatchesTheSongs()
		{
			using (PluginHost host = new PluginHost(PluginHost.Settings))
			{
				// The three seeded values are the profile's citation, signature and configuration,
				// in the order the assertion below reads them back from PluginPrefs.
				host.Seed("Salut à tous", "ancienne", "2");
				// An empty list means Start raised no message box.
				Assert.Empty(host.Start());
				PluginPrefs prefs = PluginPrefs.GetInstance();
				Assert.Equal(new[] {"Salut à tous", "ancienne", "2"}, new[] {prefs.GenCitation, prefs.GenSignature, prefs.ConfigMat});
				host.Play(0);
				// The post is the reading pattern "NP {NP}" with {NP} replaced by the default song
				// pattern filled from entry 0's tags.
				Assert.Equal(new[] {"NP Artist A - Café"}, host.Printed(1));
				// An empty signature is read as empty, not as the page's text after it.
				host.Seed("Salut à tous", "", "2");
				Assert.Equal("", host.Profile()["signature"]);
			}
		}

		[Fact]
		public void SongChangePostsThePatternFilledWithTheTags()
		{
			// Every placeholder is put in one pattern, split by |, so a single string shows each
			// substitution.
			using (PluginHost host = new PluginHost(PluginHost.Settings.Replace(
				"pattern={ARTIST} - {TITLE}", "pattern={TITLE}|{ARTIST}|{YEAR}|{TRACK}|{ALBUM}|{IDALBUM}|{PRIX}")))
			{
				// The citation holds & and + so the check below shows they come back unchanged
				// after the post.
				host.Seed("Rock & Roll + café", "", "2");
				host.Start();
				host.Play(0);
				// IDALBUM and PRIX come out empty because the default settings have discofeel=0.
				Assert.Equal(new[] {"NP Café|Artist A|2001|7|Album X||"}, host.Printed(1));
				// The citation and the configuration went back with it.
				NameValueCollection profile = host.Profile();
				Assert.Equal(new[] {"Rock & Roll + café", "NP Café|Artist A|2001|7|Album X||", "2"},
					new[] {profile["citation"], profile["signature"], profile["configuration"]});
			}
		}

		[Fact]
		public void SongWithoutTagsPostsItsPlaylistTitle()
		{
			// The second argument is the album catalogue, empty here, and the third replaces the
			// playlist with lines of file|title|artist|year|track|album.
			using (PluginHost host = new PluginHost(PluginHost.Settings, "", "notags.mp3|||||\nyear.mp3|||1999||\n"))
			{
				host.Start();
				host.Play(0);
				// One tag is enough for the tags to stand for the song.
				host.Play(1);
				// The first entry has no tags, so its file name is posted. The second has only a
				// year, so the pattern is filled with an empty artist and title, giving "NP  - ".
				Assert.Equal(new[] {"NP notags.mp3", "NP  - "}, host.Printed(2));
			}
		}

		[Fact]
		public void SameSongReportedAgainIsNotPostedTwice()
		{
			using (PluginHost host = new PluginHost(PluginHost.Settings))
			{
				host.Start();
				host.Play(0);
				// Entry 0 is reported twice in a row, and Printed(1) holding one post shows the
				// repeat was skipped.
				host.Play(0);
				Assert.Equal(new[] {"NP Artist A - Café"}, host.Printed(1));
			}
		}

		[Fact]
		public void StopButtonPostsTheStopSignature()
		{
			using (PluginHost host = new PluginHost(PluginHost.Settings))
			{
				host.Start();
				host.Play(0);
				// Stopping posts the stop signature, "En pause" in these settings, after the song.
				host.Stop();
				Assert.Equal(new[] {"NP Artist A - Café", "En pause"}, host.Printed(2));
			}
		}

		[Fact]
		public void DiscofeelFillsTheAlbumAndLinksToIt()
		{
			// With discofeel=1 the artist and album are looked up in the catalogue
			// (artist;album;id;price). The id 1234 and price 12.99 fill IDALBUM and PRIX, and the
			// whole post is wrapped in a url tag built from the id.
			using (PluginHost host = new PluginHost(PluginHost.Settings.Replace("discofeel=0", "discofeel=1")
				.Replace("{TITLE}", "{TITLE} {IDALBUM} {PRIX}"), "Artist A;Album X;1234;12.99\n"))
			{
				host.Start();
				host.Play(0);
				Assert.Equal(new[] {"[url=http://www.discofeel.com/album-1234.html]NP Artist A - Café 1234 12.99[/url]"},
					host.Printed(1));
			}
		}

		[Fact]
		public void SettingsDialogSavesAndStartsThePlugin()
		{
			// The plugin starts switched off and with a wrong password, so any later post must
			// come from the values saved in the dialog.
			using (PluginHost host = new PluginHost(PluginHost.Settings.Replace("pluginactif=1", "pluginactif=0")
				.Replace("password=secret", "password=faux")))
			{
				host.Start();
				List<string> seen = new List<string>();
				PluginHost.Modals(host.Winamp.Configure, delegate(FrmProfile dialog)
				{
					seen.Add(PluginHost.Control<Label>(dialog, "lblPseudo").Text);
					// Choosing English relabels the dialog at once, so lblPseudo goes from "Pseudo
					// :" to "Pseudo:".
					PluginHost.Control<RadioButton>(dialog, "radioEnglish").Checked = true;
					seen.Add(PluginHost.Control<Label>(dialog, "lblPseudo").Text);
					seen.Add(PluginHost.Control<TextBox>(dialog, "txtPattSigReading").Text);
					PluginHost.Control<TextBox>(dialog, "txtPassword").Text = "secret";
					// An empty pattern box makes the save store the default pattern, which is
					// checked in the ini below.
					PluginHost.Control<TextBox>(dialog, "txtNPPattern").Text = "";
					PluginHost.Control<CheckBox>(dialog, "chkPluginOn").Checked = true;
					PluginHost.Control<Button>(dialog, "cmdValider").PerformClick();
				});
				Assert.Equal(new[] {"Pseudo :", "Pseudo:", "NP {NP}"}, seen);
				Assert.Contains("password=secret", host.Ini);
				Assert.Contains("pattern=[b]NP: {ARTIST} - {TITLE}[/b]", host.Ini);
				Assert.Contains("pluginactif=1", host.Ini);
				// Started, with the new password in its cookie.
				Assert.Empty(host.Play(0));
				// The saved default pattern is filled with entry 0's tags.
				Assert.Equal(new[] {"NP [b]NP: Artist A - Café[/b]"}, host.Printed(1));
			}
		}

		[Fact]
		public void ProxySettingCarriesThePosts()
		{
			// Only PORT in the settings leads to the forum server, so the post below can reach it
			// only through the plugin's own proxy setting.
			using (PluginHost host = new PluginHost(PluginHost.Settings.Replace("useproxy=0",
				"useproxy=1\nurl=127.0.0.1\nport=PORT\nlogin=lui\npass=mdp")))
			{
				// No way to the forum but the plugin's own setting.
				WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", PluginHost.FreePort());
				host.Start();
				host.Play(0);
				Assert.Equal(new[] {"NP Artist A - Café"}, host.Printed(1));
				// The login and pass from the settings end up as the credentials of the default
				// proxy the plugin set.
				NetworkCredential login = WebRequest.DefaultWebProxy.Credentials.GetCredential(
					new System.Uri("http://forum.hardware.fr/"), "Basic");
				Assert.Equal(new[] {"lui", "mdp"}, new[] {login.UserName, login.Password});
			}
			// A port that is no number leaves the proxy out, and the plugin starts.
			using (PluginHost host = new PluginHost(PluginHost.Settings.Replace("useproxy=0",
				"useproxy=1\nurl=127.0.0.1\nport=PORTa")))
			{
				Assert.Empty(host.Start());
				host.Play(0);
				Assert.Equal(new[] {"NP Artist A - Café"}, host.Printed(1));
			}
		}

		[Fact]
		public void QuitStopsThePlugin()
		{
			using (PluginHost host = new PluginHost(PluginHost.Settings))
			{
				host.Start();
				host.Play(0);
				// Closing goes through Modals as well, and stopping on quit posts the stop
				// signature after the song.
				PluginHost.Modals(host.Winamp.Close);
				Assert.Equal(new[] {"NP Artist A - Café", "En pause"}, host.Printed(2));
			}
		}

		[Fact]
		public void UnreachableForumShowsTheErrorsAndThePluginStarts()
		{
			using (PluginHost host = new PluginHost(PluginHost.Settings))
			{
				// The default proxy points at a free port with nothing listening, so every request
				// fails.
				WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", PluginHost.FreePort());
				// Start shows its failure as one "Erreur" box but still starts: the next Play
				// tries to post and shows the plugin's own box.
				Assert.Equal(new[] {"Erreur"}, host.Start());
				Assert.Equal(new[] {"Forum Signature Update Plugin"}, host.Play(0));
			}
		}

		[Fact]
		public void ParseHtmlReadsTagsAndText()
		{
			ParseHTML parser = new ParseHTML();
			// The source mixes plain text, a comment, a bare < and a tag whose attributes are
			// double-quoted, single-quoted, unquoted and valueless.
			parser.Source = "a<!-- x -->< b<P id=\"1\" class='c' size=3 checked>t</p>";
			StringBuilder text = new StringBuilder();
			List<string> tags = new List<string>();
			AttributeList p = null;
			while (!parser.Eof())
			{
				// Parse returns each text character, or 0 when it has just read a tag, which
				// BuildTag and GetTag then describe.
				char ch = parser.Parse();
				if (ch != 0)
					text.Append(ch);
				else
				{
					tags.Add(parser.BuildTag());
					if (parser.GetTag().Name == "P")
						p = parser.GetTag();
				}
			}
			// The comment and the tags leave the text, while the < followed by a space stays in
			// it.
			Assert.Equal("a< bt", text.ToString());
			Assert.Equal(new[] {"<!-- x -->", "<P id=\"1\" class='c' size=3 checked>", "</p>"}, tags);
			// The copy keeps its attributes once the parser has moved on.
			Assert.Equal(4, p.List.Count);
			// Delim holds the quote around a value, or '\0' when the value is unquoted; an
			// attribute with no value has a null Value.
			Assert.Equal(new object[] {"c", '\'', '\0', null}, new object[] {p["class"].Value, p["class"].Delim, p["size"].Delim, p["checked"].Value});
			Assert.Null(p["none"]);
			// A tag cut short by the end of the text ends there.
			ParseHTML cut = new ParseHTML();
			cut.Source = "<a href=x";
			// Parse runs on a background thread so a hang fails the five-second Join instead of
			// stopping the whole run.
			System.Threading.Thread reader = new System.Threading.Thread(() => cut.Parse());
			reader.IsBackground = true;
			reader.Start();
			Assert.True(reader.Join(5000), "the parser hangs");
			// The cut tag is closed with > when rebuilt.
			Assert.Equal("<a href=x>", cut.BuildTag());
		}

		[Fact]
		public void UtilsAppendTheirLines()
		{
			Directory.CreateDirectory("c:");
			// Both logs start empty so the line counts below cover only this test's writes.
			File.Delete("c:/pluginlog.log");
			File.Delete("c:/pluginmsglog.log");
			Utils.Log("un");
			Utils.Log("deux");
			// LogMessages writes each of the four numbers as eight hex digits, so 666 shows as
			// 0000029a.
			Utils.LogMessages(1, 0x400, 666, 0x40000000);
			string[] log = File.ReadAllLines("c:/pluginlog.log");
			Assert.Equal(2, log.Length);
			// Each Log line ends with " ***** " and the message, after a prefix this test does not
			// check.
			Assert.EndsWith(" ***** deux", log[1]);
			Assert.Equal(new[] {"HWND : 00000001 --- Msg : 00000400 --- WParam : 0000029a --- LParam : 40000000"},
				File.ReadAllLines("c:/pluginmsglog.log"));
		}
	}
}
