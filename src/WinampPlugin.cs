using System;

namespace Plugin
{
	/// <summary>
	/// The plugin's entry: what Winamp calls on a general purpose plugin (init, config, quit).
	/// </summary>
	public class WinampPlugin
	{
		private MainApp app;

		/// <summary>
		/// Called once Winamp has set the handle of its main window.
		/// </summary>
		public void Init(IntPtr hwndParent)
		{
			app = new MainApp(hwndParent);
		}

		/// <summary>
		/// The user pressed "Configure" on the plugin.
		/// </summary>
		public void Config()
		{
			using (FrmProfile frm = new FrmProfile(app.Watcher))
			{
				frm.ShowDialog();
			}
		}

		/// <summary>
		/// Winamp is closing.
		/// </summary>
		public void Quit()
		{
			if (app.Started)
				app.StopPlugin();
			app.Dispose();
		}
	}
}
