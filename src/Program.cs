/*
 * Starts the application but lets only one instance run, using a named mutex. The first instance
 * runs Form1 and logs any exception escaping the message loop to the Windows Application event
 * log, while later instances show a message and exit.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace DUIapp
{
	internal static class Program
	{
		static Mutex singleInstanceMutex;
		static bool isFirstInstance;

		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			// isFirstInstance is true only when this call created the mutex; the static field
			// keeps it referenced for the process lifetime.
			singleInstanceMutex = new Mutex (true, "zjqxkDUIapp", out isFirstInstance);
			if (isFirstInstance)
			{
				try
				{
					Form1 form = new Form1();
					Application.Run(form);
				}
				catch (Exception ex)
				{
					string eventSourceName = "WindowsService.ExceptionLog";
					// The source is registered under the Application log on first use, then the
					// message and stack trace are written as an Error entry.
					if (!EventLog.SourceExists(eventSourceName))
					{
						EventLog.CreateEventSource(eventSourceName, "Application");
					}
					EventLog eventLog = new EventLog();
					eventLog.Source = eventSourceName;
					string message = string.Format("Exception: {0} \n\nStack: {1}", ex.Message, ex.StackTrace);
					eventLog.WriteEntry(message, EventLogEntryType.Error);
				}
			}
			else
			{
				MessageBox.Show("Multiple DUIapp applications have download folder conflicts.\nPlease use running instance",
					"Single DUIapp instance already running");
			}
		}
	}
}
