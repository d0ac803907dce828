/*
 * Runs a polling loop on its own STA thread that takes URLs from the cookie watcher's queue and
 * downloads each one. For each, it decodes the first frame and hashes its pixels, then saves the
 * file into the current download folder unless Form1.digestFiles already holds that hash. State is
 * shared with Form1 through static fields guarded by locks on Form1.shutdown and
 * Form1.newImgFolder, and UI work goes through Form1.Disp.Invoke. On shutdown it waits briefly for
 * Form1.initIdx to drain, saves each folder index flagged dirty, then asks the form to close.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Collections.Concurrent;
using System.Windows.Threading;
using System.Security.Cryptography;
using ImageWebClientNamespace;

namespace DUIapp
{
	public class ImgQConsumer
	{
		static Form1 uiForm;
		static string imgFolder;
		static MD5 md5Hasher = MD5.Create();
		static char[] specials = new char[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };
		internal Thread myThread;

		byte[] PixelDataDigest(BitmapFrame bf)
		{
			// Rounds bits per row up to whole bytes: width 10 at 24 bpp gives (240+7)/8 = 30 bytes
			// per row.
			int stride = (bf.PixelWidth * bf.Format.BitsPerPixel + 7) / 8;
			byte[] buf = new byte[stride * bf.PixelHeight];
			bf.CopyPixels(buf, stride, 0);
			// The hash covers decoded pixels only, so files with identical pixels but different
			// encodings or metadata match.
			return md5Hasher.ComputeHash(buf);
		}

		// All 9
		private static string TrimSpecials(string s)
		{
			int at = s.LastIndexOfAny(ImgQConsumer.specials);
			string fn = "";
			if (at > -1)
			{
				fn = s.Substring(at + 1);
			}
			if (fn.Length < 1 || fn.Length == s.Length)
			{
				throw new ArgumentException();
			}
			return fn;
		}

		/// <summary>
		/// Content type is tested before the extension, in the order JPEG, PNG, GIF, BMP, TIFF, and
		/// the matching extension is appended when missing: type "image/png" with name "pic" gives
		/// "pic.png". No match returns a null decoder with an empty name.
		/// </summary>
		private BitmapDecoder AdjustContentType(string uri, string ct, MemoryStream ms, out string modUri)
		{
			BitmapDecoder d = null;
			modUri = TrimSpecials(uri);
			if (ct.StartsWith("image/jpeg") || modUri.ToLower().EndsWith(".jpg") || modUri.ToLower().EndsWith(".jpeg"))
			{
				d = new JpegBitmapDecoder(ms, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
				if (!modUri.ToLower().EndsWith(".jpg") && !modUri.ToLower().EndsWith(".jpeg"))
				{
					modUri = modUri + ".jpg";
				}
			}
			else if (ct.StartsWith("image/png") || modUri.ToLower().EndsWith(".png"))
			{
				d = new PngBitmapDecoder(ms, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
				if (!modUri.ToLower().EndsWith(".png"))
				{
					modUri = modUri + ".png";
				}
			}
			else if (ct.StartsWith("image/gif") || modUri.ToLower().EndsWith(".gif"))
			{
				d = new GifBitmapDecoder(ms, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
				if (!modUri.ToLower().EndsWith(".gif"))
				{
					modUri = modUri + ".gif";
				}
			}
			else if (ct.StartsWith("image/bmp") || modUri.ToLower().EndsWith(".bmp"))
			{
				d = new BmpBitmapDecoder(ms, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
				if (!modUri.ToLower().EndsWith(".bmp"))
				{
					modUri = modUri + ".bmp";
				}
			}
			else if (ct.StartsWith("image/tif") || modUri.ToLower().EndsWith(".tif") || modUri.ToLower().EndsWith(".tiff"))
			{
				d = new TiffBitmapDecoder(ms, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
				if (!modUri.ToLower().EndsWith(".tif") && !modUri.ToLower().EndsWith(".tiff"))
				{
					modUri = modUri + ".tif";
				}
			}
			else
			{
				modUri = "";
			}
			return d;
		}

		static private string AppendNow()
		{
			DateTime now = DateTime.Now;
			// Gives an underscore followed by 14 digits: a four-digit year, then two digits each
			// for month, day, hour, minute and second, in local time.
			return '_' + now.Year.ToString("D4") + now.Month.ToString("D2") + now.Day.ToString("D2")
				+ now.Hour.ToString("D2") + now.Minute.ToString("D2") + now.Second.ToString("D2");
		}

		bool WriteNewImageToDisk(MemoryStream ms, string fn)
		{
			// Rewinds first because decoding may have moved the stream position.
			ms.Seek(0, SeekOrigin.Begin);
			byte[] img = new byte[ms.Length];
			ms.Read(img, 0, img.Length);
			if (!Directory.Exists (imgFolder))
			{
				Form1.Disp.Invoke(new Form1.ReTitleDelegate(uiForm.ReTitle), "No Folder! Lost: " + fn);
				return false;
			}
			else
			{
				string path = Path.Combine (imgFolder, fn);
				using (FileStream fs = File.Create(path))
				{
					fs.Write(img, 0, img.Length);
				}
				return true;
			}
		}

		private void MyThreadWork ()
		{
			while (true)
			{
				lock(Form1.shutdown)
				{
					if (Form1.shutdown.Bool)
					{
						break;
					}
					lock(Form1.newImgFolder)
					{
						if (Form1.newImgFolder.Bool)
						{
							// The folder is fetched on the UI thread.
							imgFolder = (string)Form1.Disp.Invoke(new Form1.GetDLFolderDelegate(uiForm.GetDLFolder));
							Form1.newImgFolder.Bool = false;
						}
					}
				}
				// Times out after 250 ms, so shutdown and folder changes are still polled when no
				// URL arrives.
				Form1.watcher.qHandle.WaitOne(250);
				string uri;
				if (Form1.watcher.quri.TryDequeue(out uri))
				{
					try
					{
						using (ImageWebClient wc = new ImageWebClient())
						{
							string ct = null;
							using (MemoryStream ms = wc.GetWebResponseMemoryStream(uri, ref ct))
							{
								string modUri;
								BitmapDecoder d = AdjustContentType(uri, ct, ms, out modUri);
								if (modUri.Length == 0)
								{
									// Unsupported types go to the catch, which reports the URL in
									// the title.
									throw new ArgumentException();
								}
								BitmapFrame bf = d.Frames[0];
								byte[] pdDigest = PixelDataDigest(bf);
								string ext = Path.GetExtension(modUri);

								// Rechecked after the download; break leaves the loop, and the
								// using blocks dispose the stream and client.
								lock(Form1.shutdown)
								{
									if (Form1.shutdown.Bool)
									{
										break;
									}
									if (!Form1.digestFiles.ContainsKey(pdDigest))
									{
										// Only a name clash with different pixels lands here:
										// "a.png" becomes "a_" plus the timestamp digits plus
										// ".png".
										if (File.Exists(Path.Combine(imgFolder, modUri)))
										{
											modUri = Path.GetFileNameWithoutExtension(modUri);
											modUri = modUri + AppendNow() + ext;
										}
	
										if (WriteNewImageToDisk(ms, modUri))
										{
											Form1.Disp.Invoke(new Form1.AddFileDelegate(uiForm.AddFile),
												imgFolder, modUri, pdDigest, bf.PixelWidth, bf.PixelHeight);
											Form1.Disp.Invoke(new Form1.ReTitleDelegate(uiForm.ReTitle), modUri);
										}
									}
								}
							}
						}
						// Skips the trailing check; the next pass starts with its own shutdown
						// test.
						continue;
					} /* try */
					catch (Exception e)
					{
						lock(Form1.shutdown)
						{
							// No UI call once shutdown has been set.
							if (!Form1.shutdown.Bool)
							{
								Form1.Disp.Invoke(new Form1.ReTitleDelegate(uiForm.ReTitle), e.GetType().ToString() + " ERROR downloading " + uri);
							}
						}
						continue;
					}
				} /* if */
				lock(Form1.shutdown)
				{
					if (Form1.shutdown.Bool)
					{
						break;
					}
				}
			}
			// Waits at most 100 × 30 ms, about 3 s, for initIdx to empty.
			int count = 100;
			while (Form1.initIdx.Count > 0 && count-- > 0) Thread.Sleep(30);
			lock(Form1.shutdown)
			{
				lock(Form1.dirtyFlag)
				{
					foreach(string folder in Form1.dirtyFlag.Keys)
					{
						// Only folders whose flag is true are saved; FormClose then runs on the UI
						// thread while both locks are still held.
						if (Form1.dirtyFlag[folder])
						{
							Form1.saveIndex(folder);
						}
					}
					Form1.Disp.Invoke(new Form1.FormCloseDelegate(uiForm.FormClose));
				}
			}
		} /* MyThreadWork */

		internal void Start(Form1 formInstance)
		{
			// Set before the thread starts, because MyThreadWork calls methods on uiForm.
			uiForm = formInstance;
			myThread = new Thread (MyThreadWork);
			myThread.SetApartmentState(ApartmentState.STA);
			myThread.Start ();
		}
	} /* class ImgQConsumer */
}
