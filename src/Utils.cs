/*
 * Static helpers that append one line per call to fixed log files. Each call opens and closes its
 * file, so no handle is held between calls.
 */
#region Using Directives
using System;
using System.IO;
using System.Text;
#endregion

namespace Plugin
{
	public class Utils
	{
		public static void Log(string message)
		{
			StreamWriter sw = new StreamWriter("c:\\pluginlog.log", true);
			StringBuilder SB = new StringBuilder();

			SB.Append(DateTime.Now.ToString());
			SB.Append(" ***** ");
			SB.Append(message);

			sw.WriteLine(SB.ToString());
			sw.Close();
			sw.Dispose();
		}

		public static void LogMessages(int hwnd, int msg, int wparam, int lparam)
		{
			string line;
			StreamWriter sw = new StreamWriter("c:\\pluginmsglog.log", true);
			// Each value is padded to eight hex digits; e.g. 1024 prints as 00000400.
			line = String.Format("HWND : {0:x8} --- Msg : {1:x8} --- WParam : {2:x8} --- LParam : {3:x8}", hwnd, msg, wparam, lparam);
			sw.WriteLine(line);
			sw.Close();
			sw.Dispose();
		}
	}
}
