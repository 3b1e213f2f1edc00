/*
 * Tests of extraction driven through the form's own handlers, called by name. They check what the
 * encoders wrote with ffprobe, ffmpeg, oggdec, ogginfo and flac, and by parsing the APE files
 * directly. Drive L's disc is made once for the class. Each extraction writes to a folder of its
 * own under Harness.Work, so the files of one run are never taken for another's.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Main;
using RaptorAudio;
using RaptorAudio.ape;
using RaptorAudio.flac;
using RaptorAudio.Lame;
using RaptorAudio.OggVorbis;
using UI;
using Xunit;

/// <summary>
/// Extraction to each output type with its tags, the output path, cancel,
/// and the encoder settings of the Configure dialogs reaching the encoders.
/// </summary>
public class ExtractionTests
{
	static ExtractionTests()
	{
		// Drive L gets two tracks, of two and three seconds, and the duration and PCM checks below
		// rely on those lengths.
		Harness.MakeDisc('L', 2, 3);
	}

	/// <summary>
	/// Extracts the disc in drive L to the type into a folder of its own, after the action (which
	/// may configure the encoder), with the disc's artist and album set; gives the folder.
	/// </summary>
	private static string Extract(string fsType, string fsFolder, Action<RaptorForm> foBefore = null)
	{
		string lsFolder = Path.Combine(Harness.Work, fsFolder);
		RaptorForm loForm = Harness.Open('L');
		try
		{
			Harness.Get<OptionMap>(loForm, "moOptions")[MainOptionMap.OUTDIR] = lsFolder;
			Harness.Get<ComboBox>(loForm, "moOutputTypes").Text = fsType;
			Harness.Get<TextBox>(loForm, "moArtistName").Text = "The Artist";
			Harness.Get<TextBox>(loForm, "moAlbumName").Text = "The Album";
			if (foBefore != null)
				foBefore(loForm);
			Harness.Call(loForm, "ExtractFilesClick");
			Assert.Matches("^Audio extraction completed in [0-9]+ seconds$", Harness.Status(loForm));
		}
		finally { Harness.Close(loForm); }
		return lsFolder;
	}

	/// <summary>
	/// Opens the Configure dialog of the chosen type and answers it with the action, then OK.
	/// </summary>
	private static void Configure(RaptorForm foForm, Action<Form> foAction)
	{
		// The handler is registered before the click, so it is already in place when the dialog
		// opens.
		Harness.OnDialog(delegate(Form loDialog) { foAction(loDialog); Harness.Press(loDialog, "OK"); });
		Harness.Click(foForm, "SetEncoderConfig");
	}

	private static void SetBitrate(Form foDialog, int fiIndex, bool fboolConstant)
	{
		// The bitrate slider is the one whose maximum is 11, giving twelve positions from index 0.
		// The check box is the first one found, because the predicate accepts any.
		Harness.Find<TrackBar>(foDialog, t => t.Maximum == 11).Value = fiIndex;
		Harness.Find<CheckBox>(foDialog, c => true).Checked = fboolConstant;
	}

	/// <summary>
	/// What ffprobe says of a file's format, first stream and tags, as name=value.
	/// </summary>
	private static Dictionary<string, string> Probe(string fsFile)
	{
		Dictionary<string, string> loValues = new Dictionary<string, string>();
		// The default=nw=1 writer prints bare key=value lines with no section headers. Only the
		// first audio stream is read, so stream keys and format keys share one dictionary.
		string lsOutput = Harness.Run("ffprobe", "-v error -show_entries format=format_name,duration:format_tags:stream=codec_name,bit_rate:stream_tags -select_streams a:0 -of default=nw=1 \"" + fsFile + "\"");
		foreach (string lsLine in lsOutput.Split('\n'))
			if (lsLine.Contains("="))
				loValues[lsLine.Substring(0, lsLine.IndexOf('=')).ToLower()] = lsLine.Substring(lsLine.IndexOf('=') + 1).Trim();
		return loValues;
	}

	/// <summary>
	/// The file's audio decoded by ffmpeg (Vorbis by oggdec, as ffmpeg leaves out its last frames)
	/// to 16-bit stereo PCM.
	/// </summary>
	private static byte[] Decode(string fsFile)
	{
		string lsRaw = fsFile + ".raw";
		// oggdec -R writes headerless 16-bit little-endian PCM, the same layout as ffmpeg's s16le
		// at 2 channels and 44100 Hz, so both branches give bytes that can be compared.
		if (fsFile.EndsWith(".ogg"))
			Harness.Run("oggdec", "-Q -R -o \"" + lsRaw + "\" \"" + fsFile + "\"");
		else
			Harness.Run("ffmpeg", "-v error -i \"" + fsFile + "\" -f s16le -ac 2 -ar 44100 -y \"" + lsRaw + "\"");
		return File.ReadAllBytes(lsRaw);
	}

	private static void AssertLossy(string fsFile, string fsCodec, string fsFormat)
	{
		Dictionary<string, string> loProbe = Probe(fsFile);
		Assert.Equal(fsCodec, loProbe["codec_name"]);
		Assert.Equal(fsFormat, loProbe["format_name"]);
		// The invariant culture reads ffprobe's decimal point correctly, and the range around two
		// seconds lets lossy frames round the length.
		Assert.InRange(double.Parse(loProbe["duration"], System.Globalization.CultureInfo.InvariantCulture), 1.9, 2.2);
		Assert.Equal("Track1", loProbe["tag:title"]);
		Assert.Equal("The Artist", loProbe["tag:artist"]);
		Assert.Equal("The Album", loProbe["tag:album"]);
	}

	private static int Bitrate(string fsFile)
	{
		return int.Parse(Probe(fsFile)["bit_rate"]);
	}

	[Fact]
	public void WavFilesHoldTheTracksPcm()
	{
		string lsFolder = Extract("WAV", "wav");
		Assert.Equal(Harness.Pcm(2, 1), Harness.ReadPcm(Path.Combine(lsFolder, "Track1.wav")));
		Assert.Equal(Harness.Pcm(3, 2), Harness.ReadPcm(Path.Combine(lsFolder, "Track2.wav")));
	}

	[Fact]
	public void Mp3FilesAreTaggedAndFollowTheBitrate()
	{
		string lsFolder = Extract("MP3", "mp3");
		AssertLossy(Path.Combine(lsFolder, "Track1.mp3"), "mp3", "mp3");
		string lsHigh = Extract("MP3", "mp3-320", f => Configure(f, d => SetBitrate(d, 11, true)));
		// Integer division drops the remainder before comparing, so a measured 320417 becomes
		// 320000. Slider index 11 is expected to give 320 kbit/s, and index 2 to give 64.
		Assert.Equal(320000, Bitrate(Path.Combine(lsHigh, "Track2.mp3")) / 1000 * 1000);
		string lsLow = Extract("MP3", "mp3-64", f => Configure(f, d => SetBitrate(d, 2, true)));
		Assert.Equal(64000, Bitrate(Path.Combine(lsLow, "Track2.mp3")) / 1000 * 1000);
	}

	[Fact]
	public void OggFilesAreCleanTaggedAndFollowTheQuality()
	{
		string lsFolder = Extract("OGG", "ogg");
		string lsFile = Path.Combine(lsFolder, "Track1.ogg");
		string lsInfo = Harness.Run("ogginfo", "\"" + lsFile + "\"");
		Assert.DoesNotContain("WARNING", lsInfo);
		// ogginfo's report must hold no warnings and must give the length to the millisecond.
		Assert.Contains("0m:02.000s", lsInfo);
		AssertLossy(lsFile, "vorbis", "ogg");
		string lsHigh = Extract("OGG", "ogg-9", f => Configure(f, d => Harness.Find<TrackBar>(d, t => t.Maximum == 9).Value = 9));
		Assert.True(new FileInfo(Path.Combine(lsHigh, "Track2.ogg")).Length > new FileInfo(Path.Combine(lsFolder, "Track2.ogg")).Length * 2);
		string lsConstant = Extract("OGG", "ogg-cbr", f => Configure(f, delegate(Form d)
		{
			// The constant-bitrate radio button is found by its position, 20 pixels from the top
			// of its container. The bitrate slider at index 8 must then give exactly 192000.
			Harness.Find<RadioButton>(d, r => r.Location.Y == 20).Checked = true;
			SetBitrate(d, 8, true);
		}));
		Assert.Equal(192000, Bitrate(Path.Combine(lsConstant, "Track2.ogg")));
	}

	[Fact]
	public void FlacFilesAreLosslessTaggedAndFollowTheCompression()
	{
		string lsFolder = Extract("FLAC", "flac-0", f => Configure(f, d => Harness.Find<TrackBar>(d, t => t.Maximum == 8).Value = 0));
		string lsFile = Path.Combine(lsFolder, "Track2.flac");
		// flac -t decodes the whole file and checks it against its stored MD5, and on success its
		// report contains "ok".
		Assert.Contains("ok", Harness.Run("flac", "-t \"" + lsFile + "\""));
		Assert.Equal(Harness.Pcm(3, 2), Decode(lsFile));
		Dictionary<string, string> loProbe = Probe(lsFile);
		Assert.Equal("Track2", loProbe["tag:title"]);
		Assert.Equal("The Artist", loProbe["tag:artist"]);
		Assert.Equal("The Album", loProbe["tag:album"]);
		string lsBest = Extract("FLAC", "flac-8", f => Configure(f, d => Harness.Find<TrackBar>(d, t => t.Maximum == 8).Value = 8));
		// The first extraction used level 0, so level 8 must give a smaller file from the same
		// PCM.
		Assert.True(new FileInfo(Path.Combine(lsBest, "Track2.flac")).Length < new FileInfo(lsFile).Length);
	}

	[Fact]
	public void M4aFilesAreTaggedAacAndFollowTheBitrate()
	{
		string lsLow = Extract("M4A", "m4a-64", f => Configure(f, d => SetBitrate(d, 2, false)));
		AssertLossy(Path.Combine(lsLow, "Track1.m4a"), "aac", "mov,mp4,m4a,3gp,3g2,mj2");
		string lsHigh = Extract("M4A", "m4a-256", f => Configure(f, d => SetBitrate(d, 10, false)));
		// Only the ratio is checked, not the exact rates: index 10 must more than double index 2.
		Assert.True(Bitrate(Path.Combine(lsHigh, "Track2.m4a")) > 2 * Bitrate(Path.Combine(lsLow, "Track2.m4a")));
	}

	[Fact]
	public void WmaFilesAreTaggedWmav2AndFollowTheBitrate()
	{
		string lsLow = Extract("WMA", "wma-64", f => Configure(f, d => SetBitrate(d, 2, false)));
		AssertLossy(Path.Combine(lsLow, "Track1.wma"), "wmav2", "asf");
		string lsHigh = Extract("WMA", "wma-192", f => Configure(f, d => SetBitrate(d, 8, false)));
		Assert.True(Bitrate(Path.Combine(lsHigh, "Track2.wma")) > 2 * Bitrate(Path.Combine(lsLow, "Track2.wma")));
	}

	[Fact]
	public void ApeFilesHoldThePcmTheLevelAndAnApeTag()
	{
		string lsFolder = Extract("APE", "ape", f => Configure(f, d => Harness.Find<TrackBar>(d, t => t.Maximum == 4).Value = 4));
		byte[] lbyFile = File.ReadAllBytes(Path.Combine(lsFolder, "Track1.ape"));
		Assert.Equal("APESTUB1", Encoding.ASCII.GetString(lbyFile, 0, 8));
		// Slider position 4 is expected to appear as 5000 in the Int32 at byte 20 of the 24-byte
		// header. The PCM follows unchanged: 352800 bytes are two seconds of 44100 frames at 4
		// bytes each.
		Assert.Equal(5000, BitConverter.ToInt32(lbyFile, 20));
		Assert.Equal(Harness.Pcm(2, 1), lbyFile.Skip(24).Take(352800).ToArray());

		// The APEv2 footer ends the file and gives the size of the items and footer.
		Assert.Equal("APETAGEX", Encoding.ASCII.GetString(lbyFile, lbyFile.Length - 32, 8));
		// The 32-byte footer holds "APETAGEX", then the version, the tag size at footer offset 12
		// and the item count at offset 16. The size covers the items and the footer but no header,
		// so the items start at Length minus that size.
		int liSize = BitConverter.ToInt32(lbyFile, lbyFile.Length - 20);
		Assert.Equal(3, BitConverter.ToInt32(lbyFile, lbyFile.Length - 16));
		Dictionary<string, string> loItems = new Dictionary<string, string>();
		for (int liPos = lbyFile.Length - liSize; liPos < lbyFile.Length - 32; )
		{
			// Each item is a 4-byte value length, 4 bytes of flags, a zero-terminated key and then
			// the value. The loop stops where the footer begins.
			int liLength = BitConverter.ToInt32(lbyFile, liPos);
			int liKeyEnd = Array.IndexOf(lbyFile, (byte)0, liPos + 8);
			loItems[Encoding.ASCII.GetString(lbyFile, liPos + 8, liKeyEnd - liPos - 8)] = Encoding.UTF8.GetString(lbyFile, liKeyEnd + 1, liLength);
			liPos = liKeyEnd + 1 + liLength;
		}
		Assert.Equal("Track1", loItems["Title"]);
		Assert.Equal("The Artist", loItems["Artist"]);
		Assert.Equal("The Album", loItems["Album"]);
	}

	/// <summary>
	/// A writer handed a buffer with noise before index and after count encodes the count bytes
	/// from index alone (Vorbis within its loss).
	/// </summary>
	[Theory]
	[InlineData("ogg", 400)]
	[InlineData("flac", 0)]
	[InlineData("ape", 0)]
	public void WritersEncodeOnlyTheBytesFromIndexToCount(string fsType, int fiTolerance)
	{
		string lsFile = Path.Combine(Harness.Work, "part." + fsType);
		// The buffer is twice the PCM's length and is filled with noise from a fixed seed, so
		// every run sees the same bytes. The PCM placed at byte 44100 leaves noise on both sides
		// of it.
		byte[] lbyPcm = Harness.Pcm(1, 1), lbyBuffer = new byte[lbyPcm.Length * 2];
		new Random(1).NextBytes(lbyBuffer);
		Array.Copy(lbyPcm, 0, lbyBuffer, 44100, lbyPcm.Length);
		AudioWriter loWriter = fsType == "ogg" ? new VorbisWriter(File.Create(lsFile), new ID3v2(), new OGGOptionMap())
			: fsType == "flac" ? (AudioWriter)new flacWriter(File.Create(lsFile), new ID3v2(), new FLACOptionMap())
			: new apeWriter(lsFile, new ID3v2(), new APEOptionMap());
		loWriter.Write(lbyBuffer, 44100, lbyPcm.Length);
		loWriter.Close(false);
		byte[] lbyOut = fsType == "ape" ? File.ReadAllBytes(lsFile).Skip(24).Take(lbyPcm.Length).ToArray() : Decode(lsFile);
		Assert.Equal(lbyPcm.Length, lbyOut.Length);
		// The largest difference in any 16-bit sample must stay within the tolerance: 0 for the
		// lossless writers and 400 for Vorbis.
		Assert.InRange(Enumerable.Range(0, lbyOut.Length / 2).Max(i => Math.Abs(BitConverter.ToInt16(lbyOut, i * 2) - BitConverter.ToInt16(lbyPcm, i * 2))), 0, fiTolerance);
	}

	[Fact]
	public void ThePatternBuildsFoldersAndFileNamesLoseWhatAPathCannotHold()
	{
		string lsFolder = Extract("WAV", "pattern", delegate(RaptorForm f)
		{
			Harness.Get<OptionMap>(f, "moOptions")[MainOptionMap.OUTPUTFORMAT] = "%A\\%L/%Y %T";
			Harness.Get<TextBox>(f, "moArtistName").Text = "AC/DC";
			Harness.Get<TextBox>(f, "moAlbumYear").Text = "..";
			Harness.Tracks(f).Items[0].Text = "What? {\"Now\"}";
		});
		// Both separators in the pattern make folders, and each character a path cannot hold
		// becomes a space. "AC/DC" gives "AC DC", and the year ".." gives two spaces before the
		// pattern's own space. The "?" and each quote in the title also become spaces, so "What?
		// {\"Now\"}" gives "What  { Now }".
		Assert.True(File.Exists(Path.Combine(lsFolder, "AC DC/The Album/   What  { Now }.wav")));
	}

	[Fact]
	public void TheContextMenuExtractsOnlyTheSelectedTracks()
	{
		string lsFolder = Path.Combine(Harness.Work, "selected");
		RaptorForm loForm = Harness.Open('L');
		try
		{
			Harness.Get<OptionMap>(loForm, "moOptions")[MainOptionMap.OUTDIR] = lsFolder;
			Harness.Get<ComboBox>(loForm, "moOutputTypes").Text = "WAV";
			Harness.Tracks(loForm).Items[1].Selected = true;
			// The command works from the selected row, and the assertion after it shows that it
			// checks nothing.
			Harness.Click(loForm, "ExtractTrack");
			Assert.Equal(new[]{"Track2.wav"}, Directory.GetFiles(lsFolder).Select(Path.GetFileName).ToArray());
			Assert.Empty(Harness.Tracks(loForm).CheckedItems);
		}
		finally { Harness.Close(loForm); }
	}

	/// <summary>
	/// Cancel, by the button or by closing the window, answered Yes while a long track that the
	/// toolbar started is read: the toolbar lets the mouse go, and no file and no encoder are left.
	/// </summary>
	[Theory]
	[InlineData("CancelClicked", "FLAC")]
	[InlineData("Close", "M4A")]
	[InlineData("CancelClicked", "WMA")]
	public void CancelStopsTheExtractionAndLeavesNoFile(string fsHow, string fsType)
	{
		string lsFolder = Path.Combine(Harness.Work, "cancel-" + fsHow + fsType);
		RaptorForm loForm = Harness.Open('E');
		try
		{
			Harness.Get<OptionMap>(loForm, "moOptions")[MainOptionMap.OUTDIR] = lsFolder;
			Harness.Get<ComboBox>(loForm, "moOutputTypes").Text = fsType;
			// Item 2 of drive E is its 1:05 track, which is long enough for the cancel to arrive
			// while it is being read.
			Harness.Tracks(loForm).Items[2].Checked = true;
			ToolBar loToolBar = Harness.Get<ToolBar>(loForm, "moToolBar");
			bool lboolHeld = true;
			Timer loTimer = new Timer();
			loTimer.Interval = 100;
			// The timer can tick only if the extraction pumps messages while it reads. The tick
			// records whether the toolbar still holds the mouse and arms the answer Yes for the
			// confirmation. It then cancels, either by the button or by closing the window.
			loTimer.Tick += delegate
			{
				loTimer.Stop();
				lboolHeld = loToolBar.Capture;
				Harness.OnDialog(d => Harness.Press(d, "Yes"));
				if (fsHow == "Close")
					loForm.Close();
				else
					Harness.Click(loForm, fsHow);
			};
			loTimer.Start();
			// Capture is taken as during a mouse press on the toolbar, so the test can see whether
			// the extraction lets it go.
			loToolBar.Capture = true;
			Harness.Call(loForm, "ToolBarClicked", loToolBar, new ToolBarButtonClickEventArgs(loToolBar.Buttons[0]));
			Assert.False(lboolHeld);
			Assert.Equal("Audio extraction canceled", Harness.Status(loForm));
			Assert.Empty(Directory.GetFiles(lsFolder));
			Assert.Empty(System.Diagnostics.Process.GetProcessesByName("ffmpeg"));
			// Only the Close case may leave the form disposed or hidden.
			Assert.Equal(fsHow == "Close", loForm.IsDisposed || !loForm.Visible);
		}
		finally { Harness.Close(loForm); }
	}
}
