using System;
using System.Runtime.InteropServices;
using System.Collections.Specialized;

namespace Plugin
{
	/// <summary>
	/// Class handling Winamp (detection, interaction, events).
	/// </summary>
	/// <remarks>
	/// - Uses Subclassing (native window change / SetWindowLong() Windows' API Function via NativeWindow.AssignHandle() ) to detect the event.
	/// - Gets a "SongChanged" event when a new song is currently playing, and a "Stopped" event when playback is stopped.
	/// </remarks>
	public class WinampWatcher:IPlayerWatcher
	{
		#region Constantes
		/// <summary>
		/// Win32 message, sent to winamp's window.
		/// </summary>
		private const int WM_WA_IPC = 0x0400;
		/// <summary>
		/// Internal Winamp message.
		/// </summary>
		/// <remarks>IPC_GETWND_PE = 1</remarks>
		private const int IPC_GETWND_PE = 1;
		/// <summary>
		/// Internal Winamp message.
		/// </summary>
		/// <remarks>IPC_ISPLAYING = 104</remarks>
		private const int IPC_ISPLAYING = 104;
		/// <summary>
		/// Internal Winamp message.
		/// </summary>
		/// <remarks>IPC_GETLISTPOS = 125</remarks>
		private const int IPC_GETLISTPOS = 125;
		/// <summary>
		/// Internal Winamp message.
		/// </summary>
		/// <remarks>IPC_GETPLAYLISTFILE = 211</remarks>
		private const int IPC_GETPLAYLISTFILE = 211;
		/// <summary>
		/// Internal Winamp message.
		/// </summary>
		/// <remarks>IPC_GETPLAYLISTTITLE = 212</remarks>
		private const int IPC_GETPLAYLISTTITLE = 212;
		/// <summary>
		/// Internal Winamp message.
		/// </summary>
		/// <remarks>IPC_GETWND = 260</remarks>
		private const int IPC_GETWND = 260;
		/// <summary>
		/// Internal Winamp message.
		/// </summary>
		/// <remarks>IPC_GET_EXTENDED_FILE_INFO = 290</remarks>
		private const int IPC_GET_EXTENDED_FILE_INFO = 290;
		#endregion

		// Structure used to communicate with Winamp, series of read pointers.
		private struct extendedFileInfoStruct
		{
			/// <summary>
			/// Layout must match Winamp's native structure field for field, as the address is
			/// passed straight to Winamp.
			/// </summary>
			public unsafe sbyte *filename;
			public unsafe byte *metadata;
			public unsafe sbyte *ret;
			public int retlen;
		}
		// Fields
		/// <summary>
		/// Collection containing the attribues to request.
		/// </summary>
		private StringCollection attributes;
		/// <summary>
		/// Collection containing the attributes returned.
		/// </summary>
		private NameValueCollection atts;
		/// <summary>
		/// Winamp's window handle.
		/// </summary>
		private IntPtr winampHandle;
		/// <summary>
		/// PEWindow.
		/// </summary>
		private PEWindow PlayListWindow;
		/// <summary>
		/// WAWindow.
		/// </summary>
		private WAWindow WinampWindow;
		/// <summary>
		/// A boolean set to True by Start(), False by Stop().
		/// </summary>
		private bool WatcherStarted;
		/// <summary>
		/// The last song title reported, used to skip repeated notifications for the same song.
		/// </summary>
		private string PreviousTitle;

		// Events exposed
		/// <summary>
		/// SongChanged event.
		/// </summary>
		public event SongChangedEventHandler SongChanged;

		/// <summary>
		/// PlayerStopped event.
		/// </summary>
		public event PlayerStoppedEventHandler PlayerStopped;

		public bool Started
		{
			get{return this.WatcherStarted;}
			set{this.WatcherStarted = value;}
		}

		/// <summary>
		/// Constructor for Winamp.
		/// </summary>
		/// <param name="winampHWnd">Winamp's window handle.</param>
		public WinampWatcher(IntPtr winampHWnd)
		{
			// Get the playlist window's handle.
			IntPtr plWindow = (IntPtr)SendMessage(winampHWnd,WM_WA_IPC,IPC_GETWND_PE,IPC_GETWND);

			// No playlist window, get out.
			if (plWindow == IntPtr.Zero)
				return;

			// Store the handle.
			this.winampHandle = winampHWnd;
			
			// Creates the object for subclassing
			this.PlayListWindow = new PEWindow(plWindow);
			// Two windows are hooked: the playlist window reports song changes, the main window
			// reports Stop.
			WinampWindow = new WAWindow(winampHWnd);

			// Create a collection containing the attributes to ask for
			attributes = new StringCollection();
			// These keys are sent one by one to Winamp and also become the keys of the metadata
			// collection in the event.
			string[] attribs = {"TITLE","ARTIST","YEAR","TRACK","ALBUM"};
			attributes.AddRange(attribs);

			// Subscribing
			// PEWindow's Subclass listeners
			PlayListWindow.PEWindowSongChanged+=new PEWindowSongChangedEventHandler(PlayListWindow_PEWindowSongChanged);
			// WAWindow's Subclass listeners
			this.WinampWindow.WAWindowSongStopped += new WAWindowSongStoppedEventHandler(WinampWindow_WAWindowSongStopped);
		}

		/// <summary>
		/// Starts monitoring Winamp
		/// </summary>
		/// <remarks>Sets the Subclassed property to True on both watched windows.
		/// When Subclassed is True, the code execution in the Window Procedure is different and 
		/// can launch even handlers.
		/// </remarks>
		public void Start()
		{
			// Update Player status
			WatcherStarted = true;
			// Start listening to Winamp
			PlayListWindow.Subclassed = true;
			WinampWindow.Subclassed = true;
		}

		public void Stop()
		{
			// Clearing the last title makes the next song change fire even if the same track is
			// replayed.
			PreviousTitle = null;
			PlayListWindow.Subclassed = false;
			WinampWindow.Subclassed = false;
			WatcherStarted = false;
			if (PlayerStopped != null)
				PlayerStopped(this,EventArgs.Empty);
		}

		/// <summary>
		/// Get the song information from the player.
		/// </summary>
		/// <remarks>Filter some metadata, then bundle them in a SongChangedEventArgs as part of a NameValueCollection. Launch an event pass it the SongChangedEventArgs.</remarks>
		private unsafe void GetTitleTags()
		{
			// Create a (usually empty) structure for sending messages to Winamp.
			extendedFileInfoStruct efi = new extendedFileInfoStruct();

			// Request / Get the index of the song selected in EmbedWindow (playlist)
			int currentIndex = SendMessage(winampHandle,WM_WA_IPC,0,IPC_GETLISTPOS);

			// Request / Get the song title associated with this index
			sbyte* songTitlePtr = (sbyte*)SendMessage(winampHandle,WM_WA_IPC,currentIndex,IPC_GETPLAYLISTTITLE);

			// No song ? get out
			if (songTitlePtr == null)
				return;

			// Store the title as a .Net string
			string songTitle = new string(songTitlePtr);

			// Check wheter this SongTitle is the one we already have
			if (!songTitle.Equals(PreviousTitle))
			{
				// Set before the metadata request so a repeated notification for the same title
				// during the request is skipped.
				PreviousTitle = songTitle;

				// Request the filename, it comes in conjunction with all the other metadata (via ExtendedFileStruct)
				sbyte* fileNamePtr = (sbyte*)SendMessage(winampHandle,WM_WA_IPC,currentIndex,IPC_GETPLAYLISTFILE);
				// Copied into a managed string while the pointer, owned by Winamp, is still valid.
				string fileName = new string(fileNamePtr);
				// Initialize the struct with the fileName.
				efi.filename = fileNamePtr;
				// Small retlen is always sufficient
				efi.retlen = 255;

				// get the ID3 attributes defined in the strings array.
				atts = getID3Attributes(&efi);

				SongChangedEventArgs e = new SongChangedEventArgs(atts,songTitle,fileName);
				if (SongChanged != null)
					SongChanged(this,e);
			}
			
			// nullify the song title.
			songTitle = null;
		}

		/// <summary>
		/// Return wanted values for Winamp.
		/// </summary>
		/// <param name="efi">the "ExtendedFileInfoStruct" to pass to Winamp.</param>
		/// <returns>A NameValueCollection containing the attribues and value retrieved from the player.</returns>
		private unsafe NameValueCollection getID3Attributes(extendedFileInfoStruct* efi)
		{
			NameValueCollection atts = new NameValueCollection();
			StringEnumerator enumerator = attributes.GetEnumerator();
			sbyte* attr;
			byte[] barr;
			string stringvalue;

			// One 256-byte buffer is reused for every attribute; retlen 255 leaves room for the
			// terminating zero.
			IntPtr allocPtr = Marshal.AllocHGlobal(256);
			
			attr = (sbyte*)allocPtr.ToPointer();

			while (enumerator.MoveNext())
			{
				// Winamp expects a zero-terminated ANSI name, so "\0" is appended before encoding.
				barr = System.Text.Encoding.ASCII.GetBytes(enumerator.Current + "\0");
				efi->ret = attr;

				// The byte array is pinned only for the duration of the synchronous SendMessage,
				// which is all Winamp needs.
				fixed(byte* metad = &barr[0])
				{
					efi->metadata = metad;
					// The struct's address is truncated to an int, which holds only in a 32-bit
					// process.
					SendMessage(winampHandle, WM_WA_IPC, (new IntPtr(efi)).ToInt32(), IPC_GET_EXTENDED_FILE_INFO);
				}

				// Read before the next iteration overwrites the shared buffer.
				stringvalue = new string(attr);
				atts.Add(enumerator.Current, stringvalue);
			}

			Marshal.FreeHGlobal(allocPtr);
			return atts;
		}

		/// <summary>
		/// Handler called when the Stop button is pressed.
		/// </summary>
		/// <param name="source">The object which fired the event.</param>
		/// <param name="e">Event arguments.</param>
		private void WinampWindow_WAWindowSongStopped(object source, EventArgs e)
		{
			// Clearing the title lets the same song raise SongChanged again after a stop.
			PreviousTitle = null;
			if (PlayerStopped != null)
				PlayerStopped(this,EventArgs.Empty);
		}

		/// <summary>
		/// Handler for Winamp's SongChanged.
		/// </summary>
		/// <param name="source">The object which fired the event.</param>
		/// <param name="e">Event arguments.</param>
		private void PlayListWindow_PEWindowSongChanged(object source, EventArgs e)
		{
			GetTitleTags();
		}

		#region Dll imports
		/// <summary>
		/// The import is the wide variant, yet title and file pointers are read as 8-bit strings;
		/// this relies on Winamp answering these IPC requests with ANSI buffers.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "SendMessageW")]
		private static extern int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);
		#endregion
	}
}
