using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace RaptorFreeDB
{
	/// <summary>
	/// Speaks the CDDB protocol over HTTP to a site's cddb.cgi.
	/// </summary>
	public class FreedbHelper
	{
		public string UserName;
		public string Hostname;
		public string ClientName;
		public string Version;
		private string msSite;

		/// <summary>
		/// The site as host or host:port, or a whole address of its cddb.cgi.
		/// </summary>
		public void SetDefaultSiteAddress(string fsAddress)
		{
			msSite = fsAddress.IndexOf("://") < 0 ? "http://" + fsAddress + "/~cddb/cddb.cgi" : fsAddress;
		}

		/// <summary>
		/// Asks the site for the disc; gives its response code: "200" with the one exact match in
		/// foResult, "210" or "211" with the matches in foResults, anything else when none was found.
		/// </summary>
		public string Query(string fsQuery, ref QueryResult foResult, ref QueryResultCollection foResults)
		{
			string[] lsLines = Call("cddb query " + fsQuery);
			string lsCode = lsLines[0].Substring(0, 3);
			if (lsCode == "200")
				foResult = new QueryResult(lsLines[0].Substring(4));
			else if (lsCode == "210" || lsCode == "211")
			{
				foResults = new QueryResultCollection();
				for (int i = 1; i < lsLines.Length && lsLines[i] != "."; i++)
					foResults.Add(new QueryResult(lsLines[i]));
			}
			return lsCode;
		}

		/// <summary>
		/// Reads the entry of one match.
		/// </summary>
		public string Read(QueryResult foResult, ref CDEntry foEntry)
		{
			string[] lsLines = Call("cddb read " + foResult.Category + " " + foResult.Discid);
			string lsCode = lsLines[0].Substring(0, 3);
			if (lsCode == "210")
				foEntry = new CDEntry(lsLines);
			return lsCode;
		}

		private string[] Call(string fsCommand)
		{
			string lsHello = UserName + " " + Hostname + " " + ClientName + " " + Version;
			string lsUrl = msSite + "?cmd=" + Uri.EscapeDataString(fsCommand).Replace("%20", "+")
				+ "&hello=" + Uri.EscapeDataString(lsHello).Replace("%20", "+") + "&proto=6";
			WebClient loClient = new WebClient();
			loClient.Encoding = Encoding.UTF8;
			string lsResponse = loClient.DownloadString(lsUrl);
			return lsResponse.Replace("\r", "").Split('\n');
		}
	}

	/// <summary>
	/// One match of a query: "category discid artist / title".
	/// </summary>
	public class QueryResult
	{
		public string Category;
		public string Discid;
		public string Artist = "";
		public string Title = "";

		public QueryResult(string fsLine)
		{
			string[] lsParts = fsLine.Trim().Split(new char[]{' '}, 3);
			Category = lsParts[0];
			Discid = lsParts[1];
			if (lsParts.Length > 2)
			{
				string[] lsTitle = CDEntry.SplitTitle(lsParts[2]);
				Artist = lsTitle[0];
				Title = lsTitle[1];
			}
		}
	}

	public class QueryResultCollection : List<QueryResult>
	{}

	public class Track
	{
		public string Title;

		public Track(string fsTitle)
		{
			Title = fsTitle;
		}
	}

	/// <summary>
	/// A disc's xmcd entry: DTITLE "Artist / Album", DGENRE, DYEAR and TTITLEn.
	/// </summary>
	public class CDEntry
	{
		private Hashtable moFields = new Hashtable();
		public List<Track> Tracks = new List<Track>();

		public CDEntry(string[] fsLines)
		{
			foreach (string lsLine in fsLines)
			{
				int liEquals = lsLine.IndexOf('=');
				if (lsLine.StartsWith("#") || liEquals < 0)
					continue;
				string lsKey = lsLine.Substring(0, liEquals);
				moFields[lsKey] = (string)moFields[lsKey] + lsLine.Substring(liEquals + 1);
			}
			for (int i = 0; moFields.ContainsKey("TTITLE" + i); i++)
				Tracks.Add(new Track((string)moFields["TTITLE" + i]));
		}

		private string GetField(string fsKey)
		{
			return moFields.ContainsKey(fsKey) ? (string)moFields[fsKey] : "";
		}

		/// <summary>
		/// "Artist / Title" as the artist and the title; without the slash, both are the whole.
		/// </summary>
		internal static string[] SplitTitle(string fsTitle)
		{
			int liSlash = fsTitle.IndexOf(" / ");
			if (liSlash < 0)
				return new string[]{fsTitle, fsTitle};
			return new string[]{fsTitle.Substring(0, liSlash), fsTitle.Substring(liSlash + 3)};
		}

		public string GetArtist()
		{
			return SplitTitle(GetField("DTITLE"))[0];
		}

		public string GetAlbumTitle()
		{
			return SplitTitle(GetField("DTITLE"))[1];
		}

		public string GetGenre()
		{
			return GetField("DGENRE");
		}

		public string GetYear()
		{
			return GetField("DYEAR");
		}
	}
}
