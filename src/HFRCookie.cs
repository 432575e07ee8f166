/*
 * Builds a cookie header string from a user name and password at construction. The password is
 * hashed with MD5 over its UTF-8 bytes and written as lowercase hex, then joined with fixed fields
 * and the user name. The string is fixed once built.
 */
#region Usings Directives
using System;
using System.Security.Cryptography;
using System.Text;
#endregion

namespace Plugin
{
	public class HFRCookie
	{
		#region Variables

		private string password;
		private string pseudo;
		private string cookie;

		#endregion

		#region Accesseurs

		public string Cookie
		{
			get 
			{
				return this.cookie;
			}
		}

		#endregion

		#region Constructeurs

		public HFRCookie(string Password, string Pseudo)
		{
			this.password = Password;
			this.pseudo = Pseudo;
			this.cookie = this.GetCookie();
		}

		#endregion
		
		#region Methodes

		private static string GetMD5Pass(string password)
		{
			UTF8Encoding UTF8 = new UTF8Encoding();
			MD5 md5 = new MD5CryptoServiceProvider();
			byte[] encodedPass = UTF8.GetBytes(password);
			// BitConverter gives uppercase byte pairs joined by dashes; removing the dashes and
			// lowering the case yields 32 hex characters.
			return BitConverter.ToString(md5.ComputeHash(encodedPass)).Replace("-", "").ToLower();
		}

		private string GetCookie()
		{
			StringBuilder Cookie = new StringBuilder();
			string PasswordMD5 = GetMD5Pass(this.password);

			Cookie.Append("sign=1; ");
			Cookie.Append("passs=");
			Cookie.Append(PasswordMD5);
			Cookie.Append("; user=");
			// The pseudo is appended as given, without escaping.
			Cookie.Append(this.pseudo);

			return Cookie.ToString();
		}

		#endregion
	}
}
