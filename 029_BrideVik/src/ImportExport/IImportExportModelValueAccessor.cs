/*
 * Reads and writes one value on a model object and supplies a default.
 */
namespace BrideVik.ImportExport
{
	public interface IImportExportModelValueAccessor
	{
		object GetValue(object modelObject);
		void SetValue(object modelObject, object newValue);

        object DefaultValue { get; }
	}
}
