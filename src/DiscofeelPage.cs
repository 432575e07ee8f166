/*
 * Fetches a remote text page for the artist and album in an ID3-style name/value collection, and
 * exposes the first line of that page split on semicolons. The constructor does the whole fetch,
 * so the array is ready, or null, as soon as the object exists.
 */
#region Using Directives
using System;
using System.IO;
using System.Net;
using System.Collections.Specialized;
#endregion

namespace Plugin
{
	public class DiscofeelPage
	{
		#region Variables

		private string[] infos;
		private NameValueCollection ID3Collection;

		#endregion
		#region Accesseurs

		public string[] DiscofeelInfos
		{
			get
			{ 
				return infos; 
			}
		}
		
		#endregion

		#region Constructeur

		public DiscofeelPage(NameValueCollection ID3)
		{
			this.ID3Collection = ID3;
			// The result is fixed for the object's lifetime. Null means the page had no first line
			// or a web error occurred.
			this.infos = this.GetPageFromDiscofeel(this.ID3Collection);
		}

		#endregion
		#region Methodes

		private string[] GetPageFromDiscofeel(NameValueCollection ID3)
		{
			// A missing ARTIST or ALBUM key becomes an empty string before escaping, so the query
			// always carries both parameters; e.g. artist "AC/DC" is sent as AC%2FDC.
			Uri dFeelUrl = new Uri(String.Format("http://discofeel.com/hfr.php?artiste={0}&album={1}", Uri.EscapeDataString(ID3["ARTIST"] ?? String.Empty), Uri.EscapeDataString(ID3["ALBUM"] ?? String.Empty)));

            Stream webStream = null;
            StreamReader myStreamRead = null;
			WebClient myWC = new WebClient();

            try
            {
                webStream = myWC.OpenRead(dFeelUrl);
				myStreamRead = new StreamReader(webStream);
				// Only the first line is read; e.g. "a;b;c" gives three entries, and an empty
				// first line gives a one-element array holding an empty string.
				string pageString = myStreamRead.ReadLine();
                if (pageString != null)
                {
                    return pageString.Split(';');
                }

				return null;
			}
			catch (WebException webEx)
			{
				Utils.Log("Erreur web : " + webEx.Message);
                return null;
            }
			finally
            {
                // This cleanup runs on every path, including both early returns. Only WebException
                // is caught; any other exception propagates after disposal.
                if (webStream != null)
                {
                    webStream.Dispose();
                }
                if (myStreamRead != null)
                {
                    myStreamRead.Dispose();
                }
                myWC.Dispose();
            }
		}

		#endregion
	}
}
