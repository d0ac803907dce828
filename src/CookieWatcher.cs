/*
 * Watches the user's cookies folder on a dedicated STA thread for newly created .txt files. A file
 * whose text begins with Form1.imageCookieName, a newline and "http" has that URL line pushed onto
 * quri, and qHandle is signalled. ImgQConsumer waits on a qHandle and dequeues from a quri,
 * reached through Form1.watcher. Start must run before files are seen, and EndWatcher releases the
 * thread, which then disposes the watcher.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Text;
using ImageWebClientNamespace;

namespace DUIapp
{
	public class CookieWatcher
	{
		/// <summary>
		/// Auto-reset, so each Set wakes one waiter; it is set after every enqueue and by
		/// EndWatcher.
		/// </summary>
		public EventWaitHandle qHandle = new AutoResetEvent(false);
		/// <summary>
		/// Filled from FileSystemWatcher callback threads and drained by another thread.
		/// </summary>
		public ConcurrentQueue<string> quri = new ConcurrentQueue<string>();
		private Thread myThread;
		private ManualResetEventSlim endWatcher = new ManualResetEventSlim();

		/// <summary>
		/// Re-evaluated on each access, so a missing folder shows a message box every time it is
		/// read.
		/// </summary>
		private string cookiesDir
		{
			get
			{
				string cd = Environment.GetFolderPath(Environment.SpecialFolder.Cookies);
				if (!Directory.Exists(cd))
				{
					System.Windows.Forms.MessageBox.Show("Expected directory doesn't exist:  " + cd + "\nNo images can be downloaded", 
						"DUIapp");
					return null;
				}
				return cd;
			}
		} /* cookiesDir */

		public void Start()
		{
			myThread = new Thread(MyThreadWork);
			myThread.SetApartmentState(ApartmentState.STA);
			myThread.Start();
		} /* Start */

		public void EndWatcher()
		{
			// Wakes any thread blocked on qHandle before releasing MyThreadWork's wait.
			qHandle.Set ();
			Thread.Yield ();
			endWatcher.Set();
		}

		[PermissionSetAttribute(System.Security.Permissions.SecurityAction.Demand, Name="FullTrust")]
		private void MyThreadWork()
		{
			if (cookiesDir == null)
			{
				// No Browser, we're out of business
				return;
			}
			FileSystemWatcher watcher = new FileSystemWatcher(cookiesDir);
			watcher.InternalBufferSize = 32 * 1024;
			watcher.IncludeSubdirectories = true;
			watcher.NotifyFilter = NotifyFilters.FileName;
			watcher.Filter = "*.txt";
			watcher.Created += new FileSystemEventHandler(OnChanged);
			watcher.EnableRaisingEvents = true;

			// Events run on thread-pool threads; this thread only keeps the watcher alive until
			// EndWatcher.
			endWatcher.Wait();
			watcher.Dispose();

		} /* MyThreadWork */

		private void OnChanged(object source, FileSystemEventArgs e)
		{
			Thread.Sleep(100);
			// e.Name is relative to the watched folder, so files in subfolders keep their subpath.
			string fqfn = cookiesDir + Path.DirectorySeparatorChar + e.Name;
			try
			{
				byte[] mytxt = File.ReadAllBytes(fqfn);
				string txt = Encoding.ASCII.GetString(mytxt, 0, mytxt.Length);
				if (txt.StartsWith(Form1.imageCookieName + "\nhttp"))
				{
					int start = Form1.imageCookieName.Length + 1;
					int len = txt.Substring(start).IndexOf("\n");
					quri.Enqueue(txt.Substring(start, len));
					qHandle.Set();
				}
			}
			catch (FileNotFoundException)
			{
				// Ignore, not all cookies are ours
			}
			catch (Exception)
			{
			}
		} /* OnChanged */
	} // class
} // namespace
