using System;
using System.Collections;

namespace Plugin
{
	/// <summary>
	/// A tag: its Name is the tag's name, its list the tag's attributes.
	/// </summary>
	public class AttributeList : Attribute
	{
		#region Variables

		private ArrayList list = new ArrayList();

		#endregion
		#region Accesseurs

		public ArrayList List
		{
			get{return list;}
		}

		/// <summary>
		/// Null past the last attribute.
		/// </summary>
		public Attribute this[int index]
		{
			get
			{
				if (index < list.Count)
					return (Attribute)list[index];
				return null;
			}
		}

		/// <summary>
		/// The attribute of that name, whatever its case, or null when the tag has none.
		/// </summary>
		public Attribute this[string name]
		{
			get
			{
				foreach (Attribute a in list)
				{
					if (String.Compare(a.Name, name, true) == 0)
						return a;
				}
				return null;
			}
		}

		#endregion
		#region Methodes

		public void Add(Attribute a)
		{
			list.Add(a);
		}

		public void Clear()
		{
			list.Clear();
		}

		#endregion
	}
}
