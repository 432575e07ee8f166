using System;

namespace Plugin
{
	/// <summary>
	/// Reads a text char by char, and the name and value of a tag's attributes; ParseHTML drives it.
	/// </summary>
	public class Parse : AttributeList
	{
		#region Variables

		public string ParseName;
		public string ParseValue;
		public char ParseDelim;
		/// <summary>
		/// The name of the tag being read.
		/// </summary>
		protected string m_tag;

		private string source;
		private int idx;

		#endregion
		#region Accesseurs

		/// <summary>
		/// The text to read; setting it starts the reading over.
		/// </summary>
		public string Source
		{
			get{return source;}
			set
			{
				source = value;
				idx = 0;
			}
		}

		#endregion
		#region Methodes

		public static bool IsWhiteSpace(char ch)
		{
			return ch == ' ' || ch == '\t' || ch == '\r' || ch == '\n';
		}

		public bool Eof()
		{
			return idx >= source.Length;
		}

		public char GetCurrentChar()
		{
			return GetCurrentChar(0);
		}

		/// <summary>
		/// The char that many places ahead, or 0 past the end.
		/// </summary>
		public char GetCurrentChar(int ahead)
		{
			if (idx + ahead < source.Length)
				return source[idx + ahead];
			return (char)0;
		}

		public void Advance()
		{
			idx++;
		}

		/// <summary>
		/// Returns the current char and moves on.
		/// </summary>
		public char AdvanceCurrentChar()
		{
			char ch = GetCurrentChar();
			Advance();
			return ch;
		}

		public void EatWhiteSpace()
		{
			while (!Eof() && IsWhiteSpace(GetCurrentChar()))
				Advance();
		}

		/// <summary>
		/// Reads a name up to a blank, '=' or '>'; the value stays null until ParseAttributeValue reads an '='.
		/// </summary>
		public void ParseAttributeName()
		{
			EatWhiteSpace();
			while (!Eof() && !IsWhiteSpace(GetCurrentChar()) &&
				GetCurrentChar() != '=' && GetCurrentChar() != '>')
			{
				ParseName += AdvanceCurrentChar();
			}
			ParseValue = null;
			EatWhiteSpace();
		}

		/// <summary>
		/// Reads an optional '=' then a value in "", in '' or bare; the quote goes to ParseDelim.
		/// </summary>
		public void ParseAttributeValue()
		{
			if (GetCurrentChar() == '=')
			{
				Advance();
				EatWhiteSpace();
				ParseValue = "";
				if (GetCurrentChar() == '"' || GetCurrentChar() == '\'')
				{
					ParseDelim = AdvanceCurrentChar();
					while (!Eof() && GetCurrentChar() != ParseDelim)
						ParseValue += AdvanceCurrentChar();
					Advance();
				}
				else
				{
					while (!Eof() && !IsWhiteSpace(GetCurrentChar()) && GetCurrentChar() != '>')
						ParseValue += AdvanceCurrentChar();
				}
			}
			EatWhiteSpace();
		}

		/// <summary>
		/// Adds the attribute just read to the tag's list.
		/// </summary>
		public void AddAttribute()
		{
			Attribute a = new Attribute();
			a.Name = ParseName;
			a.Value = ParseValue;
			a.Delim = ParseDelim;
			Add(a);
		}

		#endregion
	}
}
