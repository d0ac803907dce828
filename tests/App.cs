using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DUIapp;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs Form1 as Program.Main does, on a thread of its own, and drives it as a person would.
/// HOME is a temporary folder (README's test command); My Pictures is set by NewPictures.
/// </summary>
class App : IDisposable
{
	internal const string Key = @"Software\Microsoft\Internet Explorer\MenuExt\Download Unique Image";
	internal Form1 Form;
	readonly Thread ui;
	readonly List<string> titles = new List<string>();

	internal static string NewFolder()
	{
		string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Directory.CreateDirectory(folder);
		return folder;
	}

	/// <summary>A first run: no registry key, and My Pictures in a new folder.</summary>
	internal static string FirstRun()
	{
		Registry.CurrentUser.DeleteSubKeyTree(Key, false);
		return NewPictures();
	}

	internal static string NewPictures()
	{
		string folder = NewFolder();
		Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", folder);
		return folder;
	}

	internal static void Picture(string path, int width, int height, Color color, ImageFormat format)
	{
		using (Bitmap image = new Bitmap(width, height))
		{
			using (Graphics g = Graphics.FromImage(image)) { g.Clear(color); }
			image.Save(path, format);
		}
	}

	internal static RegistryKey OpenKey() { return Registry.CurrentUser.OpenSubKey(Key); }

	internal static bool Enabled() { using (RegistryKey key = OpenKey()) { return key != null; } }

	internal App()
	{
		// Form1's state is static: a start after an earlier close in this process begins afresh.
		Form1.shutdown.Bool = false;
		Form1.newImgFolder.Bool = true;
		Form1.dirtyFlag.Clear();
		typeof(Form1).GetField("numbersToReg", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		ManualResetEvent made = new ManualResetEvent(false), answered = new ManualResetEvent(false),
			shown = new ManualResetEvent(false);
		ui = new Thread(() =>
		{
			Form = new Form1();
			Form.TextChanged += (s, e) => { lock (titles) { titles.Add(Form.Text); } };
			Form.Shown += (s, e) => shown.Set();
			made.Set();
			// Mono's text drawing is not safe on two threads at once, so the window is shown
			// after the watcher's message about the missing Cookies folder has been answered.
			answered.WaitOne();
			Application.Run(Form);
		});
		ui.SetApartmentState(ApartmentState.STA);
		ui.Start();
		made.WaitOne();
		Answer("DUIapp", DialogResult.OK);
		answered.Set();
		shown.WaitOne();
	}

	internal T Ui<T>(Func<T> read) { return (T)Form.Invoke(read); }

	internal T Control<T>(string name)
	{
		return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
	}

	internal string Text(string name) { return Ui(() => Control<Control>(name).Text); }

	internal void SetText(string name, string text) { Ui(() => Control<Control>(name).Text = text); }

	internal void Shows(string name) { WaitFor(() => Text("textBox2") == name, "lower box " + name); }

	internal void Choose(string folder)
	{
		Ui(() => Control<FolderBrowserDialog>("folderBrowserDialog1").SelectedPath = folder);
		Press("buttonChoose");
		Answer("Browse For Folder", DialogResult.OK);
	}

	internal void Press(string button) { Form.BeginInvoke((Action)(() => Control<Button>(button).PerformClick())); }

	internal static void WaitFor(Func<bool> done, string what)
	{
		for (int i = 0; i < 1000 && !done(); i++) { Thread.Sleep(20); }
		Assert.True(done(), "timed out waiting for " + what);
	}

	internal void WaitTitle(string part)
	{
		WaitFor(() => { lock (titles) { return titles.Any(t => t.Contains(part)); } }, "title " + part);
	}

	internal void Indexed()
	{
		WaitTitle("update index completed");
		lock (titles) { titles.Clear(); }
	}

	/// <summary>Answers the dialog that has this caption, once it is open, as its button would.</summary>
	internal static void Answer(string caption, DialogResult answer)
	{
		Form dialog = null;
		WaitFor(() => (dialog = OpenForms().FirstOrDefault(f => f.Text == caption && f.Visible)) != null, caption);
		dialog.Invoke((Action)(() => dialog.DialogResult = answer));
		WaitFor(() => !OpenForms().Contains(dialog), caption + " closing");
		// Gives the dialog's modal loop time to return, so that a later call is not nested in it.
		Thread.Sleep(200);
	}

	static Form[] OpenForms()
	{
		while (true)
		{
			try { return Application.OpenForms.Cast<Form>().ToArray(); }
			catch (InvalidOperationException) { }
		}
	}

	/// <summary>Queues an address as CookieWatcher.OnChanged does.</summary>
	internal static void Pick(string uri)
	{
		Form1.watcher.quri.Enqueue(uri);
		Form1.watcher.qHandle.Set();
	}

	/// <summary>Has a served picture picked, then waits for its name in the title.</summary>
	internal void Download(Server server, string name)
	{
		Pick(server.Address + name);
		WaitTitle("DUI: " + name);
	}

	internal void Close(bool disabled = false)
	{
		Form.BeginInvoke((Action)Form.Close);
		if (disabled) { Answer("Extension Disabled", DialogResult.OK); }
		Assert.True(ui.Join(20000), "window did not close");
	}

	public void Dispose()
	{
		if (ui.IsAlive && Form.IsHandleCreated) { Close(!Enabled()); }
	}
}

/// <summary>
/// Serves the files of a folder on 127.0.0.1, typed by their extension. Pictures are made before
/// the window opens: Mono's drawing is not safe on two threads at once.
/// </summary>
class Server : IDisposable
{
	internal readonly string Folder;
	internal readonly string Address;
	readonly HttpListener listener = new HttpListener();

	internal Server(string folder)
	{
		Folder = folder;
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		Address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
		probe.Stop();
		listener.Prefixes.Add(Address);
		listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	void Serve()
	{
		try
		{
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				string path = Path.Combine(Folder, context.Request.Url.AbsolutePath.TrimStart('/'));
				if (File.Exists(path))
				{
					string ext = Path.GetExtension(path);
					context.Response.ContentType = ext == ".png" || ext == ".bmp" ? "image/" + ext.Substring(1) : "text/plain";
					byte[] body = File.ReadAllBytes(path);
					context.Response.OutputStream.Write(body, 0, body.Length);
				}
				else { context.Response.StatusCode = 404; }
				context.Response.Close();
			}
		}
		catch (Exception) { }
	}

	public void Dispose() { listener.Close(); }
}
