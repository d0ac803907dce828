/*
 * Checks a first start with no registry key. TwineBakery.html is written in the personal folder
 * with a script that sets the zjqxkImageUri cookie, and the key's default value points to it.
 * Contexts 2, minimums 240 and 180 and My Pictures are stored, and a PNG and a JPEG are both
 * indexed.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using DUIapp;
using Microsoft.Win32;
using Xunit;

public class StartTest
{
	[Fact]
	public void FirstStartWritesTheExtensionAndIndexesMyPictures()
	{
		string pictures = App.FirstRun();
		App.Picture(Path.Combine(pictures, "red.png"), 300, 200, Color.Red, ImageFormat.Png);
		App.Picture(Path.Combine(pictures, "blue.jpg"), 300, 200, Color.Blue, ImageFormat.Jpeg);
		using (App app = new App())
		{
			Assert.Equal(pictures, app.Text("textBox1"));
			app.Indexed();
			Assert.Equal("2 Indexed Files", app.Text("label7"));
			string js = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "TwineBakery.html");
			Assert.Contains("document.cookie=\"zjqxkImageUri=", Encoding.Unicode.GetString(File.ReadAllBytes(js)));
			using (RegistryKey key = App.OpenKey())
			{
				Assert.Equal("file:///" + js, key.GetValue(null));
				Assert.Equal(2, key.GetValue("Contexts"));
				Assert.Equal("240", key.GetValue("Min Width"));
				Assert.Equal("180", key.GetValue("Min Height"));
				Assert.Equal(pictures, key.GetValue("Download Folder"));
			}
		}
	}
}
