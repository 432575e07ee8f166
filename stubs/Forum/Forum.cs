// Stand-in for forum.hardware.fr's profile pages and for discofeel.com's album look-up: an HTTP
// proxy for those two hosts, so the plugin keeps its own URLs and reaches it through http_proxy or
// its proxy setting.   mono Forum.exe PORT PSEUDO PASSWORD [CATALOGUE]
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace Forum
{
	public static class Program
	{
		private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");
		private static string citation = "";
		private static string signature = "";
		private static string configuration = "";

		public static void Main(string[] args)
		{
			string cookie = "user=" + args[1] + ";passs=" + Md5Hex(args[2]);
			string[] catalogue = args.Length > 3 ? File.ReadAllLines(args[3]) : new string[0];
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://*:" + args[0] + "/");
			listener.Start();
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				HttpListenerRequest request = context.Request;
				string target = request.Url.Host + request.Url.AbsolutePath;
				int status = 200;
				string answer = "";

				if (target == "forum.hardware.fr/user/editprofil.php")
					answer = ProfilePage(CookieOf(request) == cookie);
				else if (target == "forum.hardware.fr/user/editprofil_validation.php" && request.HttpMethod == "POST")
				{
					status = 403;
					if (CookieOf(request) == cookie)
					{
						status = 200;
						StoreProfile(new StreamReader(request.InputStream, Latin1).ReadToEnd());
					}
				}
				else if (target == "discofeel.com/hfr.php")
					answer = LookUp(catalogue, request.QueryString["artiste"], request.QueryString["album"]);
				else
					status = 404;

				byte[] body = Latin1.GetBytes(answer);
				context.Response.StatusCode = status;
				context.Response.ContentType = "text/html; charset=iso-8859-1";
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}

		private static string Md5Hex(string password)
		{
			byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(password));
			return BitConverter.ToString(hash).Replace("-", "").ToLower();
		}

		/// <summary>
		/// The user and passs values of the Cookie header, as "user=...;passs=...".
		/// </summary>
		private static string CookieOf(HttpListenerRequest request)
		{
			NameValueCollection values = new NameValueCollection();
			foreach (string pair in (request.Headers["Cookie"] ?? "").Split(';'))
			{
				string[] parts = pair.Trim().Split(new char[] {'='}, 2);
				if (parts.Length == 2)
					values[parts[0]] = parts[1];
			}
			return "user=" + values["user"] + ";passs=" + values["passs"];
		}

		/// <summary>
		/// The profile form with the stored values, or a page without it for a stranger.
		/// </summary>
		private static string ProfilePage(bool loggedIn)
		{
			if (!loggedIn)
				return "<html><body><p>Vous devez être identifié.</p></body></html>";
			return "<html><body><form method=\"post\" action=\"editprofil_validation.php?config=hardwarefr.inc\">\n" +
				"<input type=\"hidden\" name=\"page\" value=\"2\" />\n" +
				"<input type=\"text\" name=\"citation\" value=\"" + citation + "\" />\n" +
				"<select name=\"configuration\">" + Options() + "</select>\n" +
				"<textarea name=\"signature\" rows=\"4\">" + signature + "</textarea>\n" +
				"<input type=\"submit\" name=\"submit\" value=\"Valider les modifications\" />\n" +
				"</form></body></html>";
		}

		/// <summary>
		/// The configurations 0, 1 and 2, and the stored one, which is the selected option.
		/// </summary>
		private static string Options()
		{
			string options = "";
			foreach (string value in new string[] {"0", "1", "2", configuration})
			{
				if (value != configuration)
					options += "<option value=\"" + value + "\">" + value + "</option>";
			}
			return options + "<option value=\"" + configuration + "\" selected=\"selected\">" + configuration + "</option>";
		}

		private static void StoreProfile(string body)
		{
			NameValueCollection form = HttpUtility.ParseQueryString(body, Latin1);
			citation = form["citation"] ?? "";
			signature = form["signature"] ?? "";
			configuration = form["configuration"] ?? "";
			Console.WriteLine(signature);
		}

		/// <summary>
		/// "1;id;price" from the catalogue's "artist;album;id;price" lines, or "0;0;0".
		/// </summary>
		private static string LookUp(string[] catalogue, string artist, string album)
		{
			foreach (string line in catalogue)
			{
				string[] fields = line.Split(';');
				if (fields.Length == 4 && String.Compare(fields[0], artist, true) == 0
					&& String.Compare(fields[1], album, true) == 0)
					return "1;" + fields[2] + ";" + fields[3];
			}
			return "0;0;0";
		}
	}
}
