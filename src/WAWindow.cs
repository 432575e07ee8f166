using System;
using System.Windows.Forms;

namespace Plugin
{
	/// <summary>
	/// Wrapper class for Winamp's class window.
	/// </summary>
	/// <remarks>
	/// Provides the same kind of Window Subclassing feature for Winamp's window 
	/// as PEWindow does, but for the Stop button.
	/// </remarks>
	public class WAWindow:NativeWindow,IDisposable
	{
		#region Constants
		/// <summary>
		/// Winamp's Stop button message constant.
		/// </summary>
		private const int STOP_MSG  = 0x0402; 

		/// <summary>
		/// Windows message constant.
		/// </summary>
		private const int WM_COMMAND  = 0x0111;

		/// <summary>
		/// Winamp's Stop button command constant.
		/// </summary>
		private const int WINAMP_BUTTON4 = 40047;
		#endregion

		// Event fired when the Stop button is clicked.
		public event WAWindowSongStoppedEventHandler WAWindowSongStopped;
		// Fields
		/// <summary>
		/// True if the object has been disposed, false otherwise.
		/// </summary>
		private bool disposed = false; 
		/// <summary>
		/// True is the WAWindow object has been subclassed, false otherwise.
		/// </summary>
		private bool subclassed = false;
		public bool Subclassed
		{
			get{return this.subclassed;}
			set{this.subclassed = value;}
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <remarks>Assign Winamp's window handle.</remarks>
		/// <param name="hwnd">Winamp's window handle.</param>
		public WAWindow(IntPtr hwnd)
		{
			this.AssignHandle(hwnd);
		}

		/// <summary>
		/// Gets Window messages and checks if a Stop button message has been sent.
		/// </summary>
		/// <param name="m">Windows Messages</param>
		protected override void WndProc(ref Message m)
		{
			// While not subclassed, messages pass straight through to Winamp's own procedure.
			if (this.subclassed)
			{
				switch (m.Msg)
				{
					// Stop button command has been sent
					case WM_COMMAND:
						// The low 16 bits of WParam hold the command id; for example 0x00019C6F
						// masks to 0x9C6F, which is 40047, the Stop button.
						if ((((int)m.WParam)&0xffff) == WINAMP_BUTTON4)
						{
							if (WAWindowSongStopped != null)
								WAWindowSongStopped(this,EventArgs.Empty);
						}
						break;

						// Stop button has been clicked
					case STOP_MSG:
						if(WAWindowSongStopped != null)
							WAWindowSongStopped(this,EventArgs.Empty);
						break;
				}
			}

			// The base call always runs so Winamp still handles every message, including Stop,
			// after the event fires.
			base.WndProc(ref m);
		}

		/// <summary>
		/// Disposes the object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Gets rid of managed and native resources.
		/// </summary>
		protected virtual void Dispose(bool aDisposing)
		{
			if (!disposed)
			{
				// Restores Winamp's original window procedure; leaving it assigned would route
				// messages to a collected object.
				if (Handle != IntPtr.Zero)
					ReleaseHandle();
			}
			disposed = true;
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~WAWindow()
		{
			// Runs on the finalizer thread, where releasing a window handle is called with
			// aDisposing true as well.
			Dispose(true);
		}
	}
}
