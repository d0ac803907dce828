// Stand-in for WPF's bitmap decoders (PresentationCore), which Mono does not have: real
// decoding through System.Drawing into 32-bit ARGB pixels, each decoder taking its own format only.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace System.Windows.Media
{
	public struct PixelFormat
	{
		/// <summary>
		/// Always 32 in this stub, since every frame is converted to 32-bit ARGB; in WPF it gives
		/// the bits per pixel of the format at hand.
		/// </summary>
		public int BitsPerPixel { get { return 32; } }
	}
}

namespace System.Windows.Media.Imaging
{
	public enum BitmapCreateOptions { DelayCreation }

	public enum BitmapCacheOption { None }

	public class BitmapFrame
	{
		readonly byte[] argb;

		internal BitmapFrame(Bitmap image)
		{
			PixelWidth = image.Width;
			PixelHeight = image.Height;
			BitmapData data = image.LockBits(new Rectangle(0, 0, PixelWidth, PixelHeight), ImageLockMode.ReadOnly,
				System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			argb = new byte[PixelWidth * 4 * PixelHeight];
			Marshal.Copy(data.Scan0, argb, 0, argb.Length);
			image.UnlockBits(data);
		}

		public int PixelWidth { get; private set; }
		public int PixelHeight { get; private set; }
		public PixelFormat Format { get { return new PixelFormat(); } }

		public void CopyPixels(Array pixels, int stride, int offset)
		{
			int row = PixelWidth * 4;
			for (int y = 0; y < PixelHeight; y++)
			{
				Buffer.BlockCopy(argb, y * row, pixels, offset + y * stride, row);
			}
		}
	}

	public abstract class BitmapDecoder
	{
		protected BitmapDecoder(Stream stream, ImageFormat format)
		{
			using (Bitmap image = new Bitmap(stream))
			{
				if (!image.RawFormat.Equals(format)) { throw new NotSupportedException("Not a " + format + " image"); }
				// Only one frame, even for an animated GIF, unlike WPF, whose Frames holds each
				// frame.
				Frames = new BitmapFrame[] { new BitmapFrame(image) };
			}
		}

		public IList<BitmapFrame> Frames { get; private set; }
	}

	public class JpegBitmapDecoder : BitmapDecoder
	{
		public JpegBitmapDecoder(Stream s, BitmapCreateOptions o, BitmapCacheOption c) : base(s, ImageFormat.Jpeg) { }
	}

	public class PngBitmapDecoder : BitmapDecoder
	{
		public PngBitmapDecoder(Stream s, BitmapCreateOptions o, BitmapCacheOption c) : base(s, ImageFormat.Png) { }
	}

	public class GifBitmapDecoder : BitmapDecoder
	{
		public GifBitmapDecoder(Stream s, BitmapCreateOptions o, BitmapCacheOption c) : base(s, ImageFormat.Gif) { }
	}

	public class BmpBitmapDecoder : BitmapDecoder
	{
		public BmpBitmapDecoder(Stream s, BitmapCreateOptions o, BitmapCacheOption c) : base(s, ImageFormat.Bmp) { }
	}

	public class TiffBitmapDecoder : BitmapDecoder
	{
		public TiffBitmapDecoder(Stream s, BitmapCreateOptions o, BitmapCacheOption c) : base(s, ImageFormat.Tiff) { }
	}
}
