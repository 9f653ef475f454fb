using System.IO;
using System.Windows.Media.Imaging;

namespace Cards.Helpers
{
	public static class BitmapHelper
	{
		public static BitmapSource Load(string filePath)
		{
			// The whole file is read up front and OnLoad decodes every pixel before the stream is
			// disposed. The returned bitmap keeps no open stream or file.
			using (var stream = new MemoryStream())
			{
				var bytes = File.ReadAllBytes(filePath);
				stream.Write(bytes, 0, bytes.Length);
				stream.Position = 0;
				return BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
			}
		}
	}
}
