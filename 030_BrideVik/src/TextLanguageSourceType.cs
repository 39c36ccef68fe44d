/*
 * Tells whether text entries come from an embedded resource or a file.
 */
namespace BrideVik
{
	public enum TextLanguageSourceType
	{
		EmbeddedResource = 0,
		File = 1
	}
}
