using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Main;
using UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives RaptorForm as a person would, on a virtual drive folder of the test's own: E holds three
/// audio tracks (3, 5 and 65 seconds) and a data file, F is empty, G holds a data file only.
/// </summary>
public static class Harness
{
	public static readonly string Repo, Work, Cdrom;

	static Harness()
	{
		Repo = AppDomain.CurrentDomain.BaseDirectory;
		while (!File.Exists(Path.Combine(Repo, "Raptor.csproj")))
			Repo = Path.GetDirectoryName(Repo);
		Work = Path.Combine(Path.GetTempPath(), "raptor-tests-" + Process.GetCurrentProcess().Id);
		Cdrom = Path.Combine(Work, "cdrom");
		Environment.SetEnvironmentVariable("RAPTOR_CDROM", Cdrom);
		Environment.SetEnvironmentVariable("RAPTOR_XDG_LOG", Path.Combine(Work, "xdg-open.log"));
		Environment.SetEnvironmentVariable("PATH", Path.Combine(Path.Combine(Repo, "stubs"), "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
		MakeDisc('E', 3, 5, 65, "data");
		MakeDisc('F');
		MakeDisc('G', "data");
	}

	/// <summary>
	/// Fills a drive's folder: a number is an audio track of that many seconds, a string a data file.
	/// </summary>
	public static void MakeDisc(char fcDrive, params object[] foTracks)
	{
		string lsFolder = Path.Combine(Cdrom, fcDrive.ToString());
		Directory.CreateDirectory(lsFolder);
		for (int i = 0; i < foTracks.Length; i++)
		{
			string lsName = Path.Combine(lsFolder, (i + 1).ToString("00"));
			if (foTracks[i] is int)
				WriteWav(lsName + ".wav", Pcm((int)foTracks[i], i + 1));
			else
				File.WriteAllText(lsName + ".dat", (string)foTracks[i]);
		}
	}

	public static string Track(char fcDrive, int fiTrack)
	{
		return Path.Combine(Path.Combine(Cdrom, fcDrive.ToString()), fiTrack.ToString("00") + ".wav");
	}

	/// <summary>
	/// CD audio that sounds: two sine tones, different for each seed.
	/// </summary>
	public static byte[] Pcm(int fiSeconds, int fiSeed)
	{
		byte[] lbyPcm = new byte[fiSeconds * 176400];
		for (int i = 0; i < lbyPcm.Length / 4; i++)
		{
			short liLeft = (short)(8000 * Math.Sin(i * fiSeed * 0.031)), liRight = (short)(6000 * Math.Sin(i * fiSeed * 0.017));
			BitConverter.GetBytes(liLeft).CopyTo(lbyPcm, i * 4);
			BitConverter.GetBytes(liRight).CopyTo(lbyPcm, i * 4 + 2);
		}
		return lbyPcm;
	}

	public static void WriteWav(string fsFile, byte[] fbyPcm)
	{
		using (BinaryWriter loWriter = new BinaryWriter(File.Create(fsFile)))
		{
			loWriter.Write(new char[]{'R','I','F','F'});
			loWriter.Write(fbyPcm.Length + 36);
			loWriter.Write(new char[]{'W','A','V','E','f','m','t',' '});
			loWriter.Write(16);
			loWriter.Write((short)1);
			loWriter.Write((short)2);
			loWriter.Write(44100);
			loWriter.Write(176400);
			loWriter.Write((short)4);
			loWriter.Write((short)16);
			loWriter.Write(new char[]{'d','a','t','a'});
			loWriter.Write(fbyPcm.Length);
			loWriter.Write(fbyPcm);
		}
	}

	/// <summary>
	/// The PCM of a WAV file's data chunk.
	/// </summary>
	public static byte[] ReadPcm(string fsFile)
	{
		byte[] lbyFile = File.ReadAllBytes(fsFile);
		byte[] lbyPcm = new byte[BitConverter.ToInt32(lbyFile, 40)];
		Array.Copy(lbyFile, 44, lbyPcm, 0, lbyPcm.Length);
		return lbyPcm;
	}

	/// <summary>
	/// Starts the program's window on a drive, with the settings of a first start (no config.xml),
	/// its CDDB server at fsServer (a closed port on this machine unless given) and AutoQuery as asked.
	/// </summary>
	public static RaptorForm Open(char fcDrive, string fsServer = null, bool fboolAutoQuery = false)
	{
		File.Delete(Path.Combine(Path.GetDirectoryName(typeof(RaptorForm).Assembly.Location), "config.xml"));
		RaptorForm loForm = new RaptorForm();
		OptionMap loOptions = Get<OptionMap>(loForm, "moOptions");
		loOptions[MainOptionMap.WEBADDR] = fsServer == null ? "localhost:" + FreePort() : fsServer;
		loOptions[MainOptionMap.QUERYCDDB] = fboolAutoQuery.ToString();
		loForm.Show();
		Pump(100);
		ComboBox loDrives = Get<ComboBox>(loForm, "moCBDrives");
		for (int i = 0; i < loDrives.Items.Count; i++)
			if (((string)loDrives.Items[i]).EndsWith("(" + fcDrive + ":)") && loDrives.SelectedIndex != i)
				loDrives.SelectedIndex = i;
		Pump(50);
		return loForm;
	}

	public static void Close(RaptorForm foForm)
	{
		Get<System.Windows.Forms.Timer>(Get<object>(foForm, "moDrive"), "moTimer").Stop();
		foForm.Dispose();
		Pump(50);
	}

	public static int FreePort()
	{
		TcpListener loListener = new TcpListener(IPAddress.Loopback, 0);
		loListener.Start();
		int liPort = ((IPEndPoint)loListener.LocalEndpoint).Port;
		loListener.Stop();
		return liPort;
	}

	public static void Pump(int fiMilliseconds)
	{
		DateTime loEnd = DateTime.Now.AddMilliseconds(fiMilliseconds);
		do
		{
			Application.DoEvents();
			Thread.Sleep(10);
		} while (DateTime.Now < loEnd);
	}

	/// <summary>
	/// Pumps until the condition holds, at most the given time.
	/// </summary>
	public static bool PumpUntil(Func<bool> foCondition, int fiMilliseconds)
	{
		DateTime loEnd = DateTime.Now.AddMilliseconds(fiMilliseconds);
		while (!foCondition() && DateTime.Now < loEnd)
			Pump(20);
		return foCondition();
	}

	public static T Get<T>(object foObject, string fsField)
	{
		return (T)foObject.GetType().GetField(fsField, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(foObject);
	}

	public static void Set(object foObject, string fsField, object foValue)
	{
		foObject.GetType().GetField(fsField, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(foObject, foValue);
	}

	/// <summary>
	/// Calls a handler of the form by name, with a sender and empty event arguments where it takes them.
	/// </summary>
	public static object Call(object foObject, string fsMethod, params object[] foArgs)
	{
		foreach (MethodInfo loMethod in foObject.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
			if (loMethod.Name == fsMethod && loMethod.GetParameters().Length == foArgs.Length)
			{
				try
				{
					return loMethod.Invoke(foObject, foArgs);
				}
				catch (TargetInvocationException e)
				{
					throw e.InnerException;
				}
			}
		throw new MissingMethodException(fsMethod);
	}

	public static void Click(object foForm, string fsHandler)
	{
		Call(foForm, fsHandler, foForm, EventArgs.Empty);
	}

	public static string Status(RaptorForm foForm)
	{
		return Get<StatusBar>(foForm, "moStatus").Text;
	}

	public static ListView Tracks(RaptorForm foForm)
	{
		return Get<ListView>(foForm, "moTracks");
	}

	/// <summary>
	/// Once a dialog other than the main window is open, hands it to the action (which answers
	/// it), while the caller's modal call runs.
	/// </summary>
	public static void OnDialog(Action<Form> foAction)
	{
		System.Windows.Forms.Timer loTimer = new System.Windows.Forms.Timer();
		loTimer.Interval = 50;
		loTimer.Tick += delegate
		{
			foreach (Form loForm in Application.OpenForms)
				if (!(loForm is RaptorForm) && loForm.Visible)
				{
					loTimer.Stop();
					foAction(loForm);
					return;
				}
		};
		loTimer.Start();
	}

	/// <summary>
	/// The first control under the parent of that type that passes the test.
	/// </summary>
	public static T Find<T>(Control foParent, Func<T, bool> foTest) where T : Control
	{
		foreach (Control loControl in foParent.Controls)
		{
			if (loControl is T && foTest((T)loControl))
				return (T)loControl;
			T loFound = Find(loControl, foTest);
			if (loFound != null)
				return loFound;
		}
		return null;
	}

	/// <summary>
	/// Presses the dialog's button whose text is given.
	/// </summary>
	public static void Press(Control foParent, string fsText)
	{
		foreach (Control loControl in foParent.Controls)
		{
			if (loControl is Button && loControl.Text.Replace("&", "") == fsText)
			{
				((Button)loControl).PerformClick();
				return;
			}
			Press(loControl, fsText);
		}
	}

	/// <summary>
	/// Runs a program and gives what it printed.
	/// </summary>
	public static string Run(string fsProgram, string fsArguments)
	{
		ProcessStartInfo loInfo = new ProcessStartInfo(fsProgram, fsArguments);
		loInfo.UseShellExecute = false;
		loInfo.RedirectStandardOutput = true;
		loInfo.RedirectStandardError = true;
		using (Process loProcess = Process.Start(loInfo))
		{
			System.Threading.Tasks.Task<string> loError = loProcess.StandardError.ReadToEndAsync();
			string lsOutput = loProcess.StandardOutput.ReadToEnd();
			loProcess.WaitForExit();
			return lsOutput + loError.Result;
		}
	}
}
