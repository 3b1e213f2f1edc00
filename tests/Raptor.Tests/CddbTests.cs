/*
 * Tests the form's CDDB lookup against a Python stub server on a loopback port. The constructor
 * builds disc M with tracks of 2 and 3 seconds, reads its disc id, and starts the server over a
 * per-instance entries folder. Each test writes xmcd entries there before opening the form.
 * Dispose stops the server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;
using Main;
using RaptorAudio.CDDA;
using UI;
using Xunit;

/// <summary>
/// The disc information from a CDDB server, the stand-in run on a loopback port of this
/// machine with entries the test writes for the disc in drive M.
/// </summary>
public class CddbTests : IDisposable
{
	/// <summary>
	/// The Guid keeps each test instance's entries folder apart, so entries from one test never
	/// answer another's query.
	/// </summary>
	private string msEntries = Path.Combine(Harness.Work, "cddb-" + Guid.NewGuid().ToString("N"));
	private Process moServer;
	private string msServer;
	private string msDiscId;

	public CddbTests()
	{
		Harness.MakeDisc('M', 2, 3);
		CDDrive loDrive = new CDDrive();
		loDrive.Open('M');
		loDrive.Refresh();
		// The first space-separated word of the drive's query string is the disc id; Entry uses it
		// as the file name the server looks up.
		msDiscId = loDrive.GetCDDBQuery().Split(' ')[0];
		moServer = Serve("stubs/cddb_server.py", out msServer);
	}

	/// <summary>
	/// Starts the python program with the port and the entries' folder; gives the server's address.
	/// </summary>
	private Process Serve(string fsProgram, out string fsServer)
	{
		int liPort = Harness.FreePort();
		fsServer = "localhost:" + liPort;
		// Starting with "python3 <program>" lets AFailedQuerySaysSoAndListsTheTracks pass "-c
		// <script>" as the program and still get the same trailing --port and --dir arguments.
		ProcessStartInfo loInfo = new ProcessStartInfo("python3", fsProgram + " --port " + liPort + " --dir \"" + msEntries + "\"");
		loInfo.UseShellExecute = false;
		loInfo.WorkingDirectory = Harness.Repo;
		Process loServer = Process.Start(loInfo);
		// Waits up to 10 seconds, pumping events, until a TCP connect to the port succeeds, so no
		// query runs before the server listens.
		Assert.True(Harness.PumpUntil(delegate
		{
			try { new TcpClient("localhost", liPort).Close(); return true; }
			catch (SocketException) { return false; }
		}, 10000));
		return loServer;
	}

	public void Dispose()
	{
		moServer.Kill();
		// Waiting for exit frees the port and process before the next test starts its own server.
		moServer.WaitForExit();
	}

	private void Entry(string fsCategory, string fsDiscId, string fsTitle, params string[] fsTracks)
	{
		Directory.CreateDirectory(Path.Combine(msEntries, fsCategory));
		// DTITLE holds "artist / album"; the tests expect the form to split it at " / ", e.g. "The
		// Band" and "The Record".
		string lsText = "# xmcd\n#\n# Disc length: 7 seconds\n#\nDISCID=" + fsDiscId + "\nDTITLE=" + fsTitle + "\nDYEAR=1999\nDGENRE=Rock\n";
		for (int i = 0; i < fsTracks.Length; i++)
			lsText += "TTITLE" + i + "=" + fsTracks[i] + "\n";
		// Entries live at <dir>/<category>/<disc id>, so two categories can hold the same id.
		File.WriteAllText(Path.Combine(Path.Combine(msEntries, fsCategory), fsDiscId), lsText + "EXTD=\nPLAYORDER=\n");
	}

	[Fact]
	public void TheQueryFillsTheDiscInformationAndNamesTheExtractedTracks()
	{
		Entry("rock", msDiscId, "The Band / The Record", "Opening", "Closing");
		RaptorForm loForm = Harness.Open('M', msServer);
		try
		{
			Harness.Call(loForm, "queryCDDBClick");
			Assert.Equal("Query Successful", Harness.Status(loForm));
			Assert.Equal("The Band", Harness.Get<TextBox>(loForm, "moArtistName").Text);
			Assert.Equal("The Record", Harness.Get<TextBox>(loForm, "moAlbumName").Text);
			Assert.Equal("Rock", Harness.Get<TextBox>(loForm, "moGenreName").Text);
			Assert.Equal("1999", Harness.Get<TextBox>(loForm, "moAlbumYear").Text);
			Assert.Equal("Opening", Harness.Tracks(loForm).Items[0].Text);
			// The second track of disc M is 3 seconds long, so its length column reads "0:03".
			Assert.Equal("0:03", Harness.Tracks(loForm).Items[1].SubItems[1].Text);

			string lsFolder = Path.Combine(msEntries, "out");
			Harness.Get<OptionMap>(loForm, "moOptions")[MainOptionMap.OUTDIR] = lsFolder;
			Harness.Get<ComboBox>(loForm, "moOutputTypes").Text = "WAV";
			Harness.Call(loForm, "ExtractFilesClick");
			// The WAV is expected to be named after the CDDB title of track 2, not the default
			// track name.
			Assert.True(File.Exists(Path.Combine(lsFolder, "Closing.wav")));
		}
		finally { Harness.Close(loForm); }
	}

	[Fact]
	public void AutoQueryFillsTheInformationWhenTheDiscOpens()
	{
		Entry("rock", msDiscId, "The Band / The Record", "Opening", "Closing");
		RaptorForm loForm = Harness.Open('M', msServer, true);
		try
		{
			Assert.Equal("The Band", Harness.Get<TextBox>(loForm, "moArtistName").Text);
			Assert.Equal("Closing", Harness.Tracks(loForm).Items[1].Text);
		}
		finally { Harness.Close(loForm); }
	}

	/// <summary>
	/// Several matches of the disc id, or an inexact match of its track count and length: the
	/// first listed is taken.
	/// </summary>
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void TheFirstOfSeveralOrInexactMatchesIsTaken(bool fboolExact)
	{
		// When inexact, the entries carry an id other than the disc's own.
		string lsId = fboolExact ? msDiscId : "0a0b0c02";
		Entry("blues", lsId, "First / Match", "One", "Two");
		Entry("rock", lsId, "Second / Match", "Uno", "Dos");
		RaptorForm loForm = Harness.Open('M', msServer);
		try
		{
			Harness.Call(loForm, "queryCDDBClick");
			Assert.Equal("Query Successful", Harness.Status(loForm));
			Assert.Equal("First", Harness.Get<TextBox>(loForm, "moArtistName").Text);
			Assert.Equal("Two", Harness.Tracks(loForm).Items[1].Text);
		}
		finally { Harness.Close(loForm); }
	}

	/// <summary>
	/// No entry for the disc, no server listening, or a server that finds the entry but answers
	/// its read with an error: the tracks keep their own names.
	/// </summary>
	[Theory]
	[InlineData("no entry")]
	[InlineData("no server")]
	[InlineData("read error")]
	public void AFailedQuerySaysSoAndListsTheTracks(string fsCase)
	{
		// A null server makes Harness.Open pick a free port with nothing listening.
		string lsServer = fsCase == "no server" ? null : msServer;
		if (fsCase == "read error")
		{
			Entry("rock", msDiscId, "The Band / The Record", "Opening", "Closing");
			moServer.Kill();
			// Under "-c", sys.argv is ["-c", "--port", port, "--dir", folder], so argv[2] is the
			// port and argv[4] the entries folder; the script replaces read so it answers with a
			// 403 line.
			moServer = Serve("-c \"import runpy,sys;m=runpy.run_path('stubs/cddb_server.py');m['Handler'].do_GET.__globals__['read']=lambda *a:'403 Database entry is corrupt\\r\\n';s=m['HTTPServer'](('127.0.0.1',int(sys.argv[2])),m['Handler']);s.folder=sys.argv[4];s.serve_forever()\"", out lsServer);
		}
		RaptorForm loForm = Harness.Open('M', lsServer);
		try
		{
			Harness.Call(loForm, "queryCDDBClick");
			Assert.Equal("Unable to query CDDB", Harness.Status(loForm));
			// With no CDDB data, the first track keeps its default name "Track1".
			Assert.Equal("Track1", Harness.Tracks(loForm).Items[0].Text);
			Assert.Equal(2, Harness.Tracks(loForm).Items.Count);
		}
		finally { Harness.Close(loForm); }
	}
}
