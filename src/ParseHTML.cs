using System;

namespace Plugin
{
	public class ParseHTML : Parse
	{
		#region Public Methods
		public AttributeList GetTag()
		{
			// Return  a copy
			AttributeList TmpList = new AttributeList();
			TmpList.Name = m_tag;
			foreach (Attribute a in List)
				TmpList.Add((Attribute)a.Clone());
			return TmpList;
		}

		public string BuildTag()
		{
			string tmp = "<";

			tmp += m_tag;
			// Walks the attributes until the indexer returns null, which marks the end of the
			// list.
			for(int i = 0; this[i] != null; i++)
			{
				tmp = tmp + " ";
				// An attribute without a value is written as its name alone, wrapped in its
				// delimiter if one was read.
				if(this[i].Value == null)
				{
					if(this[i].Delim != 0)
						tmp = tmp + this[i].Delim;
					tmp += this[i].Name;
					if(this[i].Delim != 0)
						tmp = tmp + this[i].Delim;
				}
				else
				{
					tmp += this[i].Name;
					if(this[i].Value != null)
					{
						tmp += "=";
						if(this[i].Delim != 0)
							tmp = tmp + this[i].Delim;
						tmp += this[i].Value;
						if(this[i].Delim != 0)
							tmp = tmp + this[i].Delim;
					}
				}
			}
			tmp += ">";

			return tmp;
		}
		#endregion Public Methods

		#region Private Methods
		protected void ParseTag()
		{

			// Read tag name
			// This is a comment bypass code
			m_tag = "";
			// The tag name and attribute list are reset so one parse never carries over attributes
			// from the previous tag.
			Clear();

			// Is this a start of a comment?
			if (GetCurrentChar() == '!' &&
				GetCurrentChar(1) == '-' && GetCurrentChar(2) == '-')
			{
				// Read characters until end '-->'
				while(!Eof())
				{
					if (GetCurrentChar() == '-' &&
						GetCurrentChar(1) == '-' && GetCurrentChar(2) == '>')
					{
						break;
					}
					if(GetCurrentChar() != '\r') m_tag += GetCurrentChar();
						Advance();
				}
				// Add to tag
				m_tag += "--";
				Advance();
				Advance();
				Advance();

				ParseDelim = (char)0;
				return;
			}

			while(!Eof() &&
				Plugin.Parse.IsWhiteSpace(GetCurrentChar()) == false && 
				GetCurrentChar() != '>')
			{
				m_tag += GetCurrentChar();
				Advance();
			}

			// Parse attribute list
			EatWhiteSpace();
			// Attributes are read until '>' or the end of the text; the check after the name handles
			// attributes that have no value.
			while(!Eof() && GetCurrentChar() != '>')
			{
				ParseName  = "";
				ParseValue = "";
				ParseDelim = (char)0;
				ParseAttributeName();
				// We check for a end '/>' or for just '>'
				if(GetCurrentChar() == '>')
				{
					AddAttribute();
					break;
				}
				ParseAttributeValue();
				AddAttribute();
			}
			// Steps past the closing '>' so the next Parse call starts on the text after the tag.
			Advance();
		} 
		#endregion Private Methods

		#region Public Methods .

		public char Parse()
		{
			if(GetCurrentChar() == '<')
			{
				Advance();
				char tchar = Char.ToUpper(GetCurrentChar());
				// Only a letter, '!' or '/' after '<' opens a tag; any other '<' is returned as
				// plain text.
				if((tchar >= 'A' && tchar <= 'Z' ) ||
					tchar == '!' ||
					tchar == '/' )
				{
					ParseTag();
					// '\0' tells the caller a tag was parsed and can be read with GetTag; any
					// other character is text.
					return '\0';	// Tag
				}
				else return '<';
			}
			else
				return AdvanceCurrentChar(); // Text
		} 
		#endregion Public Methods
	}
}
