using System;
using System.Collections.Specialized;

namespace Plugin
{
	/// <summary>
	/// EventArgs class used for issuing SongChanged events.
	/// </summary>
	public class SongChangedEventArgs:EventArgs
	{
		/// <summary>
		/// A NameValueCollection containing the metadata for the song.
		/// </summary>
		private NameValueCollection attrs;
		/// <summary>
		/// A string containing the song title, as displayed in the Playlist.
		/// </summary>
		private string title;
		/// <summary>
		/// A string containing the path to the file.
		/// </summary>
		private string filename;

		/// <summary>
		/// Default constructor for SongChangedEventArgs.
		/// </summary>
		/// <param name="attributes">A NameValueCollection object.</param>
		/// <param name="songTitle">The song title.</param>
		/// <param name="fileName">A string containing the path to the song.</param>
		public SongChangedEventArgs(NameValueCollection attributes,string songTitle,string fileName)
		{
			// The collection is stored by reference, not copied; handlers all see the same
			// instance.
			this.attrs = attributes;
			this.title = songTitle;
			this.filename = fileName;
		}

		/// <summary>
		/// An object containing the metadata for the song.
		/// </summary>
		public NameValueCollection ID3Attributes
		{
			get{return attrs;}
		}

		/// <summary>
		/// A string containing the song title, as displayed in the Playlist.
		/// </summary>
		public string SongTitle
		{
			get{return title;}
		}

		/// <summary>
		/// A string containing the path to the file.
		/// </summary>
		public string FileName
		{
			get{return filename;}
		}
	}
}
