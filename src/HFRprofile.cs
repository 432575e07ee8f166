using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.IO;

namespace Plugin
{
	/// <summary>
	/// Provides functions to modify user's HFR Profile.
	/// </summary>
	public class HFRProfile
	{
		// Private fields
		private HFRCookie idCookie;

		/// <summary>
		/// Default constructor, initialize required field.
		/// </summary>
		/// <param name="Cookie">An object containing the Cookie ID used to communicate with the HFR server.</param>
		public HFRProfile(HFRCookie Cookie)
		{
			idCookie = Cookie;
		}

		/// <summary>
		/// Retrieves signature related values from user's HFR profile.
		/// </summary>
		/// <returns>A NameValueCollection object containing the HFR citation, signature, ID, and config material(config mat).</returns>
		public NameValueCollection GetProfileValues()
		{
			WebClient getClient = new WebClient();
			getClient.Headers.Clear();
			// The cookie header is what authenticates the request; without it the profile page
			// would not carry the user's values.
			getClient.Headers.Add("Cookie",idCookie.Cookie);
			Stream getStream = null;
			StreamReader reader = null;
			string sourceCode;
			try
			{
				// Fetch "Page 2" of the profile editor (n°ID, citation, signature)
				getStream = getClient.OpenRead("http://forum.hardware.fr/user/editprofil.php?page=2");
				// The page is decoded as ISO-8859-1, so accented characters in the quote and
				// signature come out correctly only if the server sends that charset.
				reader = new StreamReader(getStream,System.Text.Encoding.GetEncoding("iso-8859-1"));
				sourceCode = reader.ReadToEnd();
				reader.Close();
				getStream.Close();
				getClient.Dispose();
			}
			catch
			{
				// Streams are closed before rethrowing so a failed request does not leak the
				// connection; the bare throw keeps the original stack trace for the caller.
				if (reader != null)
					reader.Close();
				if (getStream != null)
					getStream.Close();
				getClient.Dispose();
				throw;
			}
			ParseHTML parser = new ParseHTML();
			parser.Source = sourceCode;
			return ParseProfile(parser);
		}

		/// <summary>
		/// Gets signature related values from an HTML source code.
		/// </summary>
		/// <param name="parser">The ParseHTML object containing the source code.</param>
		/// <returns>A NameValueCollection containing values from a parsed source code.</returns>
		private static NameValueCollection ParseProfile(ParseHTML parser)
		{
			NameValueCollection data = new NameValueCollection();
	
			while (!parser.Eof())
			{
				// Parse returns 0 when a tag has just been read, and any other value is one
				// character of text.
				char ch = parser.Parse();

				if (ch == 0)
				{
					AttributeList tag = parser.GetTag();

					if((tag.Name == "input") && (tag["name"] != null))
					{
						// Only the citation input is kept; other inputs on the page are ignored.
						if (tag["name"].Value == "citation" && tag["value"] != null)
							data.Add(tag["name"].Value, tag["value"].Value);
					}
					else if (tag.Name == "select")
					{
						string name = tag["name"].Value;
						string tagName = null;
						bool found = false;
					
						// Reads tags until an option carrying a "selected" attribute is reached;
						// if none is selected this stops at the select's end, or the page's.
						while (!parser.Eof() && tagName != "/select" && ((tagName != "option") || (found == false)))
						{
							ch = parser.Parse();

							if (ch == 0)
							{
								tag = parser.GetTag();
								tagName = tag.Name;
								if (tag["selected"] != null)
									found = true;
							}
						}

						// tag now holds the selected option, so its value is stored under the
						// select's name.
						if (found)
							data.Add(name, tag["value"].Value);
					}
					else if (tag.Name == "textarea")
					{
						StringBuilder value = new StringBuilder();
					
						// step past the tag, to the value's first char or to the closing tag
						ch = parser.Parse();

						// get the whole value of the field
						for ( ; ch != 0; ch = parser.Parse())
							value.Append(ch);
					
						// Text is collected until the next tag, so the textarea's closing tag ends
						// the value.
						data.Add(tag["name"].Value, value.ToString());
					}

				}
			}

			return data;
		}
}
}
