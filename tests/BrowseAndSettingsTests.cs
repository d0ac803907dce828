/*
 * Drives Form1 through App to check index navigation, minimum sizes, the extension switch and
 * folder choice. Each test begins with App.FirstRun, so there is no registry key and My Pictures
 * is a new folder. Any pictures are drawn before the window opens. Each test waits for App.Indexed
 * before acting and reads the index from the static Form1.sortedFiles.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DUIapp;
using Microsoft.Win32;
using Xunit;

public class BrowseAndSettingsTests
{
	[Fact]
	public void ButtonsAndTrackBarStepThroughTheIndex()
	{
		string pictures = App.FirstRun();
		foreach (Color color in new[] { Color.Red, Color.Green, Color.Blue })
		{
			App.Picture(Path.Combine(pictures, color.Name.ToLower() + ".png"), 300, 200, color, ImageFormat.Png);
		}
		using (App app = new App())
		{
			app.Indexed();
			// The expected order is sortedFiles ranked by Item1 of each value, which the buttons
			// must follow; with three pictures, names[2] is the last.
			string[] names = Form1.sortedFiles.OrderBy(f => f.Value.Item1).Select(f => f.Key).ToArray();
			app.Press("buttonLast");
			app.Shows(names[2]);
			app.Press("buttonPrev");
			app.Shows(names[1]);
			app.Press("buttonFirst");
			app.Shows(names[0]);
			app.Press("buttonNext");
			app.Shows(names[1]);
			TrackBar trackBar = app.Control<TrackBar>("trackBar1");
			// Setting Value does not raise Scroll in Windows Forms, so OnScroll is called by
			// reflection, as a drag of the thumb would call it.
			app.Ui(() => trackBar.Value = 2);
			app.Ui(() => typeof(TrackBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(trackBar, new object[] { EventArgs.Empty }));
			app.Shows(names[2]);

			// At either end the arrow leaves the name as it is.
			app.Press("buttonNext");
			// The pause lets any wrong move from the click reach the lower box; without it, Shows
			// would pass at once on the name already shown.
			Thread.Sleep(300);
			app.Shows(names[2]);
			app.Press("buttonFirst");
			app.Shows(names[0]);
			app.Press("buttonPrev");
			Thread.Sleep(300);
			app.Shows(names[0]);
		}
	}

	[Fact]
	public void MinimumSizesAreStoredAndMeasureNewPictures()
	{
		string pictures = App.FirstRun();
		App.Picture(Path.Combine(pictures, "known.png"), 300, 200, Color.Red, ImageFormat.Png);
		// These pictures are drawn now, before the window opens, and are moved into My Pictures
		// only after the minimums are set.
		string later = App.NewFolder();
		App.Picture(Path.Combine(later, "narrow.png"), 350, 300, Color.Green, ImageFormat.Png);
		App.Picture(Path.Combine(later, "low.png"), 500, 200, Color.Blue, ImageFormat.Png);
		using (App app = new App())
		{
			app.Indexed();
			app.SetText("numericTextBox1", "400");
			app.SetText("numericTextBox2", "250");
			// SetText returns once the UI thread has changed the box, so the key already holds the
			// new minimums.
			using (RegistryKey key = App.OpenKey())
			{
				Assert.Equal("400", key.GetValue("Min Width"));
				Assert.Equal("250", key.GetValue("Min Height"));
			}
			File.Move(Path.Combine(later, "narrow.png"), Path.Combine(pictures, "narrow.png"));
			File.Move(Path.Combine(later, "low.png"), Path.Combine(pictures, "low.png"));
			app.Press("buttonRestart");
			// With 400 by 250, narrow.png fails on width (350 < 400) and low.png on height (200 <
			// 250), while known.png, indexed before the change, stays.
			app.WaitTitle("Too small: narrow.png");
			app.WaitTitle("Too small: low.png");
			app.Indexed();
			Assert.Equal(new[] { "known.png" }, Form1.sortedFiles.Keys);

			// At 300 by 200 both new pictures pass, low.png with a height of exactly 200, so a
			// size equal to the minimum is enough.
			app.SetText("numericTextBox1", "300");
			app.SetText("numericTextBox2", "200");
			app.Press("buttonRestart");
			app.Indexed();
			Assert.Equal(new[] { "known.png", "low.png", "narrow.png" }, Form1.sortedFiles.Keys);
		}
	}

	[Fact]
	public void DisableAndEnableRemoveAndRewriteTheExtension()
	{
		string pictures = App.FirstRun();
		string js = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "TwineBakery.html");
		using (App app = new App())
		{
			app.Indexed();
			app.Press("buttonDisable");
			App.WaitFor(() => app.Text("label2") == "Extension Disabled", "Extension Disabled");
			Assert.False(App.Enabled());
			Assert.False(File.Exists(js));
			// Minimums changed while disabled are not written to the key, but they are kept and
			// stored when the extension is enabled again.
			app.SetText("numericTextBox1", "111");
			app.SetText("numericTextBox2", "122");
			Assert.False(App.Enabled());

			app.Press("buttonEnable");
			App.WaitFor(() => app.Text("label2") == "Extension Enabled", "Extension Enabled");
			Assert.True(File.Exists(js));
			using (RegistryKey key = App.OpenKey())
			{
				Assert.Equal("111", key.GetValue("Min Width"));
				Assert.Equal("122", key.GetValue("Min Height"));
				Assert.Equal(pictures, key.GetValue("Download Folder"));
			}
		}

		// A later start reads the folder and minimums back from the key.
		App.NewPictures();
		// My Pictures moves first, so a textBox1 that shows the old folder can only have come from
		// the key.
		using (App app = new App())
		{
			Assert.Equal(pictures, app.Text("textBox1"));
			Assert.Equal("111", app.Text("numericTextBox1"));
			Assert.Equal("122", app.Text("numericTextBox2"));
			app.Indexed();
		}

		// A stored folder that no longer exists falls back to My Pictures.
		Directory.Delete(pictures, true);
		string fallback = App.NewPictures();
		using (App app = new App())
		{
			Assert.Equal(fallback, app.Text("textBox1"));
			using (RegistryKey key = App.OpenKey()) { Assert.Equal(fallback, key.GetValue("Download Folder")); }
			app.Indexed();
		}
	}

	[Fact]
	public void ChosenFolderIsStoredIndexedAndReceivesDownloads()
	{
		App.FirstRun();
		string chosen = App.NewFolder();
		App.Picture(Path.Combine(chosen, "green.png"), 300, 200, Color.Green, ImageFormat.Png);
		string served = App.NewFolder();
		App.Picture(Path.Combine(served, "blue.png"), 300, 200, Color.Blue, ImageFormat.Png);
		using (Server server = new Server(served))
		using (App app = new App())
		{
			app.Indexed();
			app.Choose(chosen);
			// Indexed cleared the titles, so this second call waits for the chosen folder's own
			// run to complete.
			app.Indexed();
			Assert.Equal(chosen, app.Text("textBox1"));
			using (RegistryKey key = App.OpenKey()) { Assert.Equal(chosen, key.GetValue("Download Folder")); }
			Assert.Equal(new[] { "green.png" }, Form1.sortedFiles.Keys);

			// The consumer looks for a new folder at least every quarter of a second.
			Thread.Sleep(300);
			app.Download(server, "blue.png");
			Assert.True(File.Exists(Path.Combine(chosen, "blue.png")));

			// With the extension disabled, choosing a folder creates the key again.
			string other = App.NewFolder();
			app.Press("buttonDisable");
			// Press only queues the click, so the test waits for the key to go before choosing.
			App.WaitFor(() => !App.Enabled(), "key deleted");
			app.Choose(other);
			app.Indexed();
			using (RegistryKey key = App.OpenKey()) { Assert.Equal(other, key.GetValue("Download Folder")); }
		}
	}
}
