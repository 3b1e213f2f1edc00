// Stand-in for Win32Process.SingleProgramInstance, whose named mutex Mono does not share between
// processes: the first instance holds a listening socket on this machine's loopback address, on a
// port taken from the program's name, and a later instance that finds the port taken asks it, over
// that socket, to bring its window forward (Form.Activate, the plainest raise X offers here).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace Win32Process
{
	public class SingleProgramInstance : IDisposable
	{
		private TcpListener moListener;
		private int miPort;

		public SingleProgramInstance(string fsName)
		{
			miPort = 20000;
			foreach (char lcChar in fsName)
				miPort = 20000 + (miPort * 31 + lcChar) % 20000;
			try
			{
				moListener = new TcpListener(IPAddress.Loopback, miPort);
				moListener.Start();
				Thread loThread = new Thread(Listen);
				loThread.IsBackground = true;
				loThread.Start();
			}
			catch (SocketException)
			{
				moListener = null;
			}
		}

		public bool IsSingleInstance
		{
			get { return moListener != null; }
		}

		public void RaiseOtherProcess()
		{
			using (TcpClient loClient = new TcpClient())
			{
				loClient.Connect(IPAddress.Loopback, miPort);
				loClient.GetStream().WriteByte(1);
			}
		}

		private void Listen()
		{
			try
			{
				while (true)
				{
					using (TcpClient loClient = moListener.AcceptTcpClient())
						loClient.GetStream().ReadByte();
					if (Application.OpenForms.Count > 0)
					{
						Form loForm = Application.OpenForms[0];
						loForm.BeginInvoke(new MethodInvoker(delegate
						{
							if (loForm.WindowState == FormWindowState.Minimized)
								loForm.WindowState = FormWindowState.Normal;
							loForm.Activate();
						}));
					}
				}
			}
			catch (Exception)
			{
				// The listener was stopped.
			}
		}

		public void Dispose()
		{
			if (moListener != null)
				moListener.Stop();
			moListener = null;
		}
	}
}
