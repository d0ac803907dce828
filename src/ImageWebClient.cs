using System.IO;
using System.Net;

namespace ImageWebClientNamespace
{
	/// <summary>
	/// Downloads an image address into memory. A failed request throws.
	/// </summary>
	public class ImageWebClient : WebClient
	{
		/// <summary>
		/// Returns the response body and sets ct to its Content-Type, or "" when it has none.
		/// </summary>
		public MemoryStream GetWebResponseMemoryStream(string uri, ref string ct)
		{
			MemoryStream ms = new MemoryStream(DownloadData(uri));
			ct = ResponseHeaders[HttpResponseHeader.ContentType] ?? "";
			return ms;
		}
	}
}
