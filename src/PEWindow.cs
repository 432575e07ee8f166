#region Using Directives
using System;
using System.Windows.Forms;
#endregion

namespace Plugin
{
	public class PEWindow
		: NativeWindow, IDisposable
	{
		#region Win32 Constants

		private const int WM_WA_IPC = 0x0400;
		private const int SONGCHANGED = 666;

		#endregion

		private bool disposed = false;
		private bool subclassed = false;

		/// <summary>
		/// Event handler prototype for Song Changed event.
		/// </summary>
		public event PEWindowSongChangedEventHandler PEWindowSongChanged;

		/// <summary>
		/// Gets or sets a value determining whether this
		/// window is subclassing Winamps window.
		/// </summary>
		public bool Subclassed
		{
			get
			{
				return subclassed;
			}
			set
			{
				subclassed = value;
			}
		}

		/// <summary>
		/// Constructor which assigns the 
		/// handle of Winamp's main window.
		/// </summary>
        public PEWindow(IntPtr hwnd)
            : base()
		{
			this.AssignHandle(hwnd);
		}

        /// <summary>
        /// Only WM_USER messages with wParam 666 and bit 0x40000000 set in lParam raise the
        /// song-change event, and only while Subclassed is true; every message still goes on to the
        /// base handler.
        /// </summary>
        protected override void WndProc(ref Message m)
		{
			if(subclassed)
			{
			if(	m.Msg == WM_WA_IPC &&
				(int)m.WParam == SONGCHANGED &&
				((((int)m.LParam) & 0x40000000) == 0x40000000)
				)
			{
				if(PEWindowSongChanged != null)
					PEWindowSongChanged(this, EventArgs.Empty);
			}
			}
			
			base.WndProc (ref m);
		}
		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool aDisposing)
		{
			// The disposed flag makes repeated calls, including from the finalizer, release the
			// handle at most once.
			if(!this.disposed)
			{
				if(this.Handle != IntPtr.Zero)
				{
					this.ReleaseHandle();
				}
			}
			this.disposed = true;
		}

		~PEWindow()
		{
			Dispose(true);
		}
		#endregion
	}
}
