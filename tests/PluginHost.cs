// What the tests give the plugin to run in: a settings folder of the test's own (XDG_CONFIG_HOME),
// the forum stand-in on a free loopback port, reached as http_proxy would be, and the Winamp stand-in
// as the plugin's host.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Winamp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests
{
	public sealed class PluginHost : IDisposable
	{
		public const string Settings = "[general]\npseudo=moi\npassword=secret\n[proxy]\nuseproxy=0\n" +
			"[format]\npattern={ARTIST} - {TITLE}\npatternlecture=NP {NP}\npatternstop=En pause\n" +
			"[divers]\npluginactif=1\ndiscofeel=0\n";
		public static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

		/// <summary>
		/// The plugin's folder under ApplicationData.
		/// </summary>
		public readonly string Folder;
		public readonly int Port = FreePort();
		public WinampForm Winamp;
		private readonly string playlist;
		private readonly Process forum;
		private readonly List<string> printed = new List<string>();

		public PluginHost(string settings, string catalogue = "", string songs = "song1.mp3|Café|Artist A|2001|7|Album X\nnotags.mp3|||||\n")
		{
			string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
			Folder = Path.Combine(root, "HFR Signature Update");
			Directory.CreateDirectory(Path.Combine(Folder, "langages"));
			string here = AppDomain.CurrentDomain.BaseDirectory;
			foreach (string file in Directory.GetFiles(Path.Combine(here, "langages")))
				File.Copy(file, Path.Combine(Folder, "langages", Path.GetFileName(file)));
			File.WriteAllText(Path.Combine(Folder, "gen_hfr.ini"), settings.Replace("PORT", Port.ToString()));
			File.WriteAllText(Path.Combine(root, "catalogue"), catalogue);
			playlist = Path.Combine(root, "playlist");
			File.WriteAllText(playlist, songs);
			Directory.CreateDirectory("c:");
			// The next PluginPrefs.GetInstance reads this test's settings.
			typeof(PluginPrefs).GetField("instanceExists", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);

			ProcessStartInfo start = new ProcessStartInfo("mono",
				"\"" + Path.Combine(here, "Forum.exe") + "\" " + Port + " moi secret \"" + Path.Combine(root, "catalogue") + "\"");
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.StandardOutputEncoding = Encoding.UTF8;
			forum = Process.Start(start);
			forum.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e)
			{
				if (e.Data != null)
					lock (printed) printed.Add(e.Data);
			};
			forum.BeginOutputReadLine();
			for (int i = 0; !Listening(Port); i++)
			{
				Assert.True(i < 100, "the forum stand-in did not start");
				Thread.Sleep(100);
			}
			WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Port);
		}

		/// <summary>
		/// Winamp starts, and the plugin with it; returns the captions of the message boxes shown.
		/// </summary>
		public List<string> Start()
		{
			Winamp = new WinampForm(playlist);
			return Modals(Winamp.Show);
		}

		/// <summary>
		/// Plays the song in Winamp; returns the captions of the message boxes shown.
		/// </summary>
		public List<string> Play(int index)
		{
			return Modals(() => Winamp.Play(index));
		}

		public List<string> Stop()
		{
			return Modals(Winamp.StopPlayback);
		}

		public string Ini
		{
			get { return File.ReadAllText(Path.Combine(Folder, "gen_hfr.ini")); }
		}

		/// <summary>
		/// The signatures the forum printed, once there are that many, with any that came meanwhile.
		/// </summary>
		public string[] Printed(int count)
		{
			for (int i = 0; i < 50 && Count() < count; i++)
				Thread.Sleep(100);
			Thread.Sleep(200);
			lock (printed) return printed.ToArray();
		}

		private int Count()
		{
			lock (printed) return printed.Count;
		}

		/// <summary>
		/// Sets the profile that the forum keeps, as the user would on its page.
		/// </summary>
		public void Seed(string citation, string signature, string configuration)
		{
			using (WebClient client = new WebClient())
			{
				client.Headers.Add("Cookie", new HFRCookie("secret", "moi").Cookie);
				client.UploadData("http://forum.hardware.fr/user/editprofil_validation.php?config=hardwarefr.inc",
					Latin1.GetBytes("citation=" + HttpUtility.UrlEncode(citation, Latin1) + "&signature=" +
					HttpUtility.UrlEncode(signature, Latin1) + "&configuration=" + configuration));
			}
			Printed(1);
			lock (printed) printed.Clear();
		}

		/// <summary>
		/// The profile that the forum keeps, read as the plugin reads it.
		/// </summary>
		public NameValueCollection Profile()
		{
			return new HFRProfile(new HFRCookie("secret", "moi")).GetProfileValues();
		}

		/// <summary>
		/// Runs act while one timer hands the settings dialog, once, to dialog and another closes
		/// every message box, even one that dialog opens; returns the message boxes' captions.
		/// </summary>
		public static List<string> Modals(Action act, Action<FrmProfile> dialog = null)
		{
			List<string> captions = new List<string>();
			using (System.Windows.Forms.Timer boxes = new System.Windows.Forms.Timer())
			using (System.Windows.Forms.Timer dialogs = new System.Windows.Forms.Timer())
			{
				boxes.Interval = dialogs.Interval = 100;
				boxes.Tick += delegate
				{
					foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
					{
						if (form.GetType().Name == "MessageBoxForm" && form.Visible)
						{
							captions.Add(form.Text);
							form.Close();
						}
					}
				};
				dialogs.Tick += delegate
				{
					FrmProfile form = Application.OpenForms.OfType<FrmProfile>().FirstOrDefault();
					if (form != null && dialog != null)
					{
						dialogs.Stop();
						dialog(form);
					}
				};
				boxes.Start();
				dialogs.Start();
				act();
			}
			return captions;
		}

		public static T Control<T>(Form form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		private static bool Listening(int port)
		{
			try
			{
				new TcpClient("127.0.0.1", port).Close();
				return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}

		public void Dispose()
		{
			if (Winamp != null && !Winamp.IsDisposed)
				Modals(Winamp.Close);
			forum.Kill();
		}
	}
}
