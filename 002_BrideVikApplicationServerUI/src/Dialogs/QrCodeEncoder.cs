/*
 * Renders text as a QR code into a frozen BitmapImage by drawing the code's module matrix as JPEG
 * data in memory and loading it back.
 */
namespace BrideVik.ApplicationServer.UI.Dialogs
{
	using System.IO;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;

	using Gma.QrCodeNet.Encoding;
	using Gma.QrCodeNet.Encoding.Windows.Render;

	public static class QrCodeEncoder
	{
		public static BitmapImage GetQrImage(string text)
		{
			var qrEncoder = new QrEncoder(ErrorCorrectionLevel.H);
			qrEncoder.TryEncode(text, out QrCode qrCode);

			// Each module is 8 pixels and the quiet zone is two modules wide, so a 21-module code
			// gives (21 + 2 × 2) × 8 = 200 pixels per side.
			const int moduleSize = 8;
			const QuietZoneModules quiteZone = QuietZoneModules.Two;

			var renderer = new WriteableBitmapRenderer(new FixedModuleSize(moduleSize, quiteZone), Colors.Black, Colors.White);

			var stream = new MemoryStream();
			renderer.WriteToStream(qrCode.Matrix, ImageFormatEnum.JPEG, stream);

			var image = new BitmapImage();
			image.BeginInit();
			// OnLoad decodes the whole stream during EndInit, which is why the stream can be
			// disposed right after.
			image.CacheOption = BitmapCacheOption.OnLoad;
			// Rewinds the stream, since writing left its position at the end.
			stream.Seek(0, SeekOrigin.Begin);
			image.StreamSource = stream;
			image.EndInit();
			image.Freeze();

			stream.Dispose();

			return image;
		}
	}
}
