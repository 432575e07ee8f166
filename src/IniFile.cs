using System;
using System.Collections;
using System.IO;

namespace Plugin
{
	/// <summary>
	/// A settings file of [sections] and key=value lines; section and key names match whatever their case.
	/// </summary>
	public class IniFile
	{
		private string path;

		public IniFile(string INIPath)
		{
			path = INIPath;
		}

		/// <summary>
		/// Sets the key in its section, adding either when missing and keeping every other line.
		/// </summary>
		public void IniWriteValue(string Section, string Key, string Value)
		{
			ArrayList lines = new ArrayList(ReadLines());
			string line = Key + "=" + Value;
			int sectionEnd = -1;
			bool inSection = false;

			for (int i = 0; i < lines.Count; i++)
			{
				string text = ((string)lines[i]).Trim();
				if (text.StartsWith("["))
				{
					inSection = IsSection(text, Section);
				}
				else if (inSection && IsKey(text, Key))
				{
					lines[i] = line;
					Write(lines);
					return;
				}
				if (inSection && text.Length != 0)
					sectionEnd = i;
			}

			if (sectionEnd == -1)
			{
				lines.Add("[" + Section + "]");
				lines.Add(line);
			}
			else
				lines.Insert(sectionEnd + 1, line);
			Write(lines);
		}

		/// <summary>
		/// The key's value, or an empty string when the file, the section or the key is missing.
		/// </summary>
		public string IniReadValue(string Section, string Key)
		{
			bool inSection = false;

			foreach (string line in ReadLines())
			{
				string text = line.Trim();
				if (text.StartsWith("["))
					inSection = IsSection(text, Section);
				else if (inSection && IsKey(text, Key))
					return text.Substring(text.IndexOf('=') + 1).Trim();
			}
			return String.Empty;
		}

		private string[] ReadLines()
		{
			if (!File.Exists(path))
				return new string[0];
			return File.ReadAllLines(path);
		}

		private void Write(ArrayList lines)
		{
			File.WriteAllLines(path, (string[])lines.ToArray(typeof(string)));
		}

		private static bool IsSection(string text, string Section)
		{
			return String.Compare(text.Trim('[', ']').Trim(), Section, true) == 0;
		}

		/// <summary>
		/// True for a key=value line of that key.
		/// </summary>
		private static bool IsKey(string text, string Key)
		{
			int equal = text.IndexOf('=');
			return equal > 0 && String.Compare(text.Substring(0, equal).Trim(), Key, true) == 0;
		}
	}
}
