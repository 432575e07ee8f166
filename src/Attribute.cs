using System;

namespace Plugin
{
	/// <summary>
	/// One attribute of an HTML tag, as the parser read it.
	/// </summary>
	public class Attribute : ICloneable
	{
		#region Variables

		private string name;
		private string value;
		private char delim;

		#endregion
		#region Accesseurs

		public string Name
		{
			get{return name;}
			set{name = value;}
		}

		/// <summary>
		/// Null when the attribute was written without '='.
		/// </summary>
		public string Value
		{
			get{return this.value;}
			set{this.value = value;}
		}

		/// <summary>
		/// The quote that surrounded the value, or 0 when there was none.
		/// </summary>
		public char Delim
		{
			get{return delim;}
			set{delim = value;}
		}

		#endregion
		#region Methodes

		public object Clone()
		{
			return MemberwiseClone();
		}

		#endregion
	}
}
