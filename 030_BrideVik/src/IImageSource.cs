/*
 * Describes an image by its format and a settable identifier.
 */
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik
{
	public interface IImageSource
	{
		ImageFormatType ImageFormatType { get; }
		string ImageId { get; set; }
	}
}
