/*
 * Keeps one copy of the application running by means of a loopback TCP socket on a fixed port. The
 * first copy starts a background listener. A later copy that finds another process with the same
 * name sends a wake-up message instead and reports that one is already running. Each message
 * received brings the first copy's window to the front on the UI dispatcher and is answered with a
 * short reply.
 */
using System;
using System.Net.Sockets;
using System.Windows;
using System.Text;

namespace BB2StatsGrabber
{
	using System.Diagnostics;

	public static class SingleInstance
	{
		private static int _port = 6667;
		private static Window _mainWindow;

		private static bool _exit = false;
		private static TcpListener _server;

		public static bool ActivateIfAlreadyRunning(Window window)
		{
			_mainWindow = window;
			Process currentProcess = Process.GetCurrentProcess();
			foreach (Process process in Process.GetProcessesByName(currentProcess.ProcessName))
			{
                // Any other process sharing this executable's name counts as the running copy.
                if (process.Id != currentProcess.Id)
				{
					WakeServer();
					return true;
				}
			}

			StartServer();
			return false;
		}

		/// <summary>
		/// Blocks until the listener answers, then returns its reply.
		/// </summary>
		private static string WakeServer()
		{
			TcpClient client = new TcpClient("127.0.0.1", _port);
			client.Client.Send(Encoding.UTF8.GetBytes("wakeup!"));
			Byte[] bytes = new Byte[10000];
			int bytesRec = client.Client.Receive(bytes);
			string data = Encoding.UTF8.GetString(bytes, 0, bytesRec);

			client.Close();

			return data;
		}

		/// <summary>
		/// Stopping the listener makes the blocked AcceptSocket throw, and the empty catch absorbs
		/// that to end the loop.
		/// </summary>
		public static void Free()
		{
			_exit = true;
			_server.Stop();
		}

		private static void StartServer()
		{
			System.Threading.Tasks.Task.Factory.StartNew(() =>
																		{
																			_server = new TcpListener(System.Net.IPAddress.Parse("127.0.0.1"), _port);
																			_server.Start();

																			try
																			{
																				while(!_exit)
																				{
																					Console.WriteLine("Waiting for client");
																					Socket InSocket = _server.AcceptSocket();
																					var Buffer = new Byte[4096];
																					InSocket.Receive(Buffer);

																					Console.WriteLine("Executing request");
																					if (_mainWindow != null)
																					{
																						System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => 
																							{
																								       _mainWindow.Show();
																									   // Restores a minimized window; setting Topmost and
																									   // clearing it again lifts the window above others
																									   // without keeping it pinned.
																									   if (_mainWindow.WindowState == WindowState.Minimized)
																									   {
																										   _mainWindow.WindowState = WindowState.Normal;
																									   }
																								       _mainWindow.Activate();
																								       _mainWindow.Topmost = true;
																								       _mainWindow.Topmost = false;
																								       _mainWindow.Focus();
																							}));
																					}

																					String resp = "awake!";
																					byte[] SendBuffer = Encoding.UTF8.GetBytes(resp);
																					InSocket.Send(SendBuffer);
																					InSocket.Close();

																				}
																			}
																			catch
																			{
																			}

																			_server.Stop();
																		});
		}
	}
}
