// Stand-in for the Winamp player, the host that loads the plugin: a main window with the playlist,
// Play, Stop and Configure, a second window for the playlist editor, and the answers to the
// WM_WA_IPC messages that the plugin sends through SendMessageW (stubs/user32).
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Plugin;

namespace Winamp
{
	public class WinampForm : Form
	{
		private const int WM_WA_IPC = 0x0400;
		private const int WM_COMMAND = 0x0111;
		private const int WINAMP_BUTTON4 = 40047;
		private const int IPC_GETWND_PE = 1;
		private const int IPC_GETLISTPOS = 125;
		private const int IPC_GETPLAYLISTFILE = 211;
		private const int IPC_GETPLAYLISTTITLE = 212;
		private const int IPC_GETWND = 260;
		private const int IPC_GET_EXTENDED_FILE_INFO = 290;
		private static readonly string[] Tags = {"TITLE", "ARTIST", "YEAR", "TRACK", "ALBUM"};

		private delegate int SendMessageHandler(IntPtr hwnd, int msg, int wParam, int lParam);

		[DllImport("user32.dll")]
		private static extern void SetSendMessageHandler(SendMessageHandler handler);

		[DllImport("libc")]
		private static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

		/// <summary>
		/// Kept here while the native library holds it.
		/// </summary>
		private static SendMessageHandler handler;

		/// <summary>
		/// One song a line: the file name, then its tags in the order of Tags.
		/// </summary>
		private readonly string[][] songs;
		private readonly ListBox playlist = new ListBox();
		private readonly Form playlistEditor = new Form();
		private readonly WinampPlugin plugin = new WinampPlugin();
		/// <summary>
		/// Memory below 2 GB for the strings whose address is returned: the plugin reads it from an int.
		/// </summary>
		private static readonly IntPtr strings = mmap(new IntPtr(0x10000000), new UIntPtr(8192), 3, 0x22, -1, IntPtr.Zero);
		private int current;

		public WinampForm(string playlistFile)
		{
			string[] lines = File.ReadAllLines(playlistFile);
			songs = new string[lines.Length][];
			for (int i = 0; i < lines.Length; i++)
			{
				songs[i] = (lines[i] + "|||||").Split('|');
				playlist.Items.Add(Title(i));
			}

			Text = "Winamp";
			playlist.Dock = DockStyle.Fill;
			FlowLayoutPanel buttons = new FlowLayoutPanel();
			buttons.Dock = DockStyle.Bottom;
			buttons.Controls.Add(NewButton("Play", delegate { Play(Math.Max(playlist.SelectedIndex, 0)); }));
			buttons.Controls.Add(NewButton("Stop", delegate { StopPlayback(); }));
			buttons.Controls.Add(NewButton("Configure", delegate { Configure(); }));
			Controls.Add(playlist);
			Controls.Add(buttons);

			playlistEditor.Text = "Playlist Editor";
			playlistEditor.CreateControl();
			CreateControl();
		}

		[STAThread]
		public static void Main(string[] args)
		{
			Application.Run(new WinampForm(args[0]));
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			playlistEditor.Show();
			handler = OnSendMessage;
			SetSendMessageHandler(handler);
			plugin.Init(Handle);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			plugin.Quit();
			base.OnFormClosed(e);
		}

		/// <summary>
		/// Plays the song: the playlist window gets the song-change notice.
		/// </summary>
		public void Play(int index)
		{
			current = index;
			Dispatch(playlistEditor.Handle, WM_WA_IPC, 666, 0x40000000);
		}

		/// <summary>
		/// Winamp's Stop button: WM_COMMAND to the main window.
		/// </summary>
		public void StopPlayback()
		{
			Dispatch(Handle, WM_COMMAND, WINAMP_BUTTON4, 0);
		}

		public void Configure()
		{
			plugin.Config();
		}

		private static Button NewButton(string text, EventHandler click)
		{
			Button button = new Button();
			button.Text = text;
			button.Click += click;
			return button;
		}

		/// <summary>
		/// "ARTIST - TITLE", or the file name when both are empty.
		/// </summary>
		private string Title(int index)
		{
			string[] song = songs[index];
			if (song[1].Length == 0 && song[2].Length == 0)
				return song[0];
			return song[2] + " - " + song[1];
		}

		/// <summary>
		/// Sends the message through Mono's own dispatch, which reaches every NativeWindow on the handle.
		/// </summary>
		private static void Dispatch(IntPtr hwnd, int msg, int wParam, int lParam)
		{
			Assembly forms = typeof(Form).Assembly;
			Type msgType = forms.GetType("System.Windows.Forms.Msg");
			MethodInfo send = forms.GetType("System.Windows.Forms.XplatUI").GetMethod("SendMessage",
				BindingFlags.Static | BindingFlags.NonPublic, null,
				new Type[] {typeof(IntPtr), msgType, typeof(IntPtr), typeof(IntPtr)}, null);
			send.Invoke(null, new object[] {hwnd, Enum.ToObject(msgType, msg), new IntPtr(wParam), new IntPtr(lParam)});
		}

		/// <summary>
		/// Writes the zero-terminated string at that offset of the low memory and returns its address.
		/// </summary>
		private int Store(int offset, string text)
		{
			byte[] bytes = Encoding.Default.GetBytes(text + "\0");
			Marshal.Copy(bytes, 0, strings + offset, Math.Min(bytes.Length, 4096));
			return (strings + offset).ToInt32();
		}

		private unsafe int OnSendMessage(IntPtr hwnd, int msg, int wParam, int lParam)
		{
			if (msg != WM_WA_IPC)
				return 0;
			switch (lParam)
			{
				case IPC_GETWND:
					return wParam == IPC_GETWND_PE ? playlistEditor.Handle.ToInt32() : 0;
				case IPC_GETLISTPOS:
					return current;
				case IPC_GETPLAYLISTTITLE:
					return Store(0, Title(wParam));
				case IPC_GETPLAYLISTFILE:
					return Store(4096, songs[wParam][0]);
				case IPC_GET_EXTENDED_FILE_INFO:
					// wParam: the low 32 bits of the address of the plugin's structure, on this thread's
					// stack: a local's high bits complete it.
					int local = 0;
					long* efi = (long*)(((long)&local & ~0xFFFFFFFFL) | (uint)wParam);
					string file = new string((sbyte*)efi[0]);
					string tag = new string((sbyte*)efi[1]);
					sbyte* ret = (sbyte*)efi[2];
					int retlen = *(int*)(efi + 3);
					string value = "";
					foreach (string[] song in songs)
					{
						if (song[0] == file)
							value = song[Array.IndexOf(Tags, tag) + 1];
					}
					byte[] bytes = Encoding.Default.GetBytes(value);
					int length = Math.Min(bytes.Length, retlen - 1);
					Marshal.Copy(bytes, 0, (IntPtr)ret, length);
					ret[length] = 0;
					return 1;
			}
			return 0;
		}
	}
}
