/*
 * Drives Form1 through App over the saved index file, refused pictures, the Pause button,
 * addresses queued by App.Pick from a local Server, and closing while disabled. Tests that start
 * App twice rely on its constructor resetting Form1's static state. They check the saved index
 * only after the window has closed, searching its bytes, decoded as UTF-8, for file names.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using DUIapp;
using Xunit;

public class IndexSaveCloseTests
{
	[Fact]
	public void SavedIndexIsReadBackWithoutFilesThatAreGone()
	{
		string pictures = App.FirstRun();
		App.Picture(Path.Combine(pictures, "red.png"), 300, 200, Color.Red, ImageFormat.Png);
		App.Picture(Path.Combine(pictures, "blue.png"), 300, 200, Color.Blue, ImageFormat.Png);
		using (App app = new App()) { app.Indexed(); }

		File.Delete(Path.Combine(pictures, "blue.png"));
		// Between the two starts blue.png goes and green.png comes, so the second run must drop
		// the stored entry for the missing file and add the new one.
		App.Picture(Path.Combine(pictures, "green.png"), 300, 200, Color.Green, ImageFormat.Png);
		using (App app = new App())
		{
			app.Indexed();
			Assert.Equal(new[] { "green.png", "red.png" }, Form1.sortedFiles.Keys);
			Assert.Equal("2 Indexed Files", app.Text("label7"));
		}
		string saved = Encoding.UTF8.GetString(File.ReadAllBytes(Path.Combine(pictures, "zjqxkImgIdx.bin")));
		Assert.Contains("green.png", saved);
		Assert.DoesNotContain("blue.png", saved);
	}

	[Fact]
	public void SmallAndDuplicatePicturesAreRefusedAndPauseHoldsARun()
	{
		string pictures = App.FirstRun();
		App.Picture(Path.Combine(pictures, "red.png"), 300, 200, Color.Red, ImageFormat.Png);
		// red.png and red.bmp hold the same pixels in two formats, tiny.png is below the default
		// minimum of 240 by 180, and broken.png cannot be decoded.
		App.Picture(Path.Combine(pictures, "red.bmp"), 300, 200, Color.Red, ImageFormat.Bmp);
		App.Picture(Path.Combine(pictures, "tiny.png"), 100, 100, Color.Blue, ImageFormat.Png);
		File.WriteAllText(Path.Combine(pictures, "broken.png"), "not a picture");
		using (App app = new App())
		{
			App.Answer("Duplicate image in file", DialogResult.Yes);
			app.WaitTitle("Too small: tiny.png");
			app.Indexed();
			string kept = Form1.sortedFiles.Keys.Single();
			// After Yes, only one red file is left, and it is the one indexed; which one depends
			// on the order the files are met, so the kept name is read from the index.
			Assert.Equal(new[] { kept }, new[] { "red.png", "red.bmp" }.Where(f => File.Exists(Path.Combine(pictures, f))));

			app.Press("buttonPause");
			app.Press("buttonRestart");
			// While paused, the restarted run stays at checking the folder and the button offers
			// to resume; pressing it again lets the run complete.
			Thread.Sleep(500);
			Assert.Equal("DUI: Checking folder", app.Ui(() => app.Form.Text));
			Assert.Equal("Resume Index Update", app.Text("buttonPause"));
			app.Press("buttonPause");
			app.Indexed();
		}
	}

	[Fact]
	public void PickedImageIsSavedAndIndexed()
	{
		string pictures = App.FirstRun();
		string served = App.NewFolder();
		App.Picture(Path.Combine(served, "red.png"), 300, 200, Color.Red, ImageFormat.Png);
		using (Server server = new Server(served))
		using (App app = new App())
		{
			app.Indexed();
			app.Download(server, "red.png");
			Assert.True(File.Exists(Path.Combine(pictures, "red.png")));
			Assert.Equal(new[] { "red.png" }, Form1.sortedFiles.Keys);
		}
	}

	[Fact]
	public void PickedDuplicatesClashesAndFailuresAreHandled()
	{
		string pictures = App.FirstRun();
		App.Picture(Path.Combine(pictures, "red.png"), 300, 200, Color.Red, ImageFormat.Png);
		App.Picture(Path.Combine(pictures, "blue.png"), 300, 200, Color.Blue, ImageFormat.Png);
		string served = App.NewFolder();
		App.Picture(Path.Combine(served, "copy.png"), 300, 200, Color.Red, ImageFormat.Png);
		App.Picture(Path.Combine(served, "blue.png"), 300, 200, Color.Green, ImageFormat.Png);
		File.WriteAllText(Path.Combine(served, "note.txt"), "not an image");
		using (Server server = new Server(served))
		using (App app = new App())
		{
			app.Indexed();
			// copy.png has red.png's pixels, and the served blue.png shares a kept file's name but
			// has other pixels. The test relies on copy.png being taken first, so its check is
			// done once the blue_ title shows.
			App.Pick(server.Address + "copy.png");
			App.Pick(server.Address + "blue.png");
			app.WaitTitle("DUI: blue_");
			Assert.False(File.Exists(Path.Combine(pictures, "copy.png")));
			// The clashing file is saved as blue_, then fourteen digits, then the extension.
			Assert.Single(Directory.GetFiles(pictures, "blue_*").Where(f => Regex.IsMatch(Path.GetFileName(f), @"^blue_\d{14}\.png$")));

			App.Pick(server.Address + "note.txt");
			// note.txt is served as text/plain and missing.png as a 404; each is reported in the
			// title with its exception type and address.
			app.WaitTitle("System.ArgumentException ERROR downloading " + server.Address + "note.txt");
			App.Pick(server.Address + "missing.png");
			app.WaitTitle("System.Net.WebException ERROR downloading " + server.Address + "missing.png");
		}
	}

	[Fact]
	public void CloseAsksWhileDisabledAndSavesTheChangedIndex()
	{
		string pictures = App.FirstRun();
		string chosen = App.NewFolder();
		string served = App.NewFolder();
		App.Picture(Path.Combine(served, "red.png"), 300, 200, Color.Red, ImageFormat.Png);
		App.Picture(Path.Combine(served, "blue.png"), 300, 200, Color.Blue, ImageFormat.Png);
		using (Server server = new Server(served))
		using (App app = new App())
		{
			app.Indexed();
			app.Download(server, "red.png");
			// Each folder's changed index is saved, the one left behind as well.
			app.Choose(chosen);
			app.Indexed();
			// The download goes to chosen only once the consumer has taken the new folder.
			App.WaitFor(() => !Form1.newImgFolder.Bool, "new folder taken");
			app.Download(server, "blue.png");
			app.Press("buttonDisable");
			App.WaitFor(() => !App.Enabled(), "key deleted");

			app.Form.BeginInvoke((Action)app.Form.Close);
			// Cancel on this message keeps the window open; Close(true) then answers OK.
			App.Answer("Extension Disabled", DialogResult.Cancel);
			Assert.True(app.Ui(() => app.Form.Visible));
			app.Close(true);
		}
		Assert.Contains("red.png", Encoding.UTF8.GetString(File.ReadAllBytes(Path.Combine(pictures, "zjqxkImgIdx.bin"))));
		Assert.Contains("blue.png", Encoding.UTF8.GetString(File.ReadAllBytes(Path.Combine(chosen, "zjqxkImgIdx.bin"))));
	}
}
