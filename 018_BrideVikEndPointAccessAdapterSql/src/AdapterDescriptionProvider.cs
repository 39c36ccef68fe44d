/*
 * Builds a fixed description of this SQL endpoint adapter on each call. It holds an identifier
 * string, vendor and name strings, German and English descriptions, two versions, the implementing
 * type SqlAdapter, a documentation link and a final integer.
 */
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.Sql
{
	public sealed class AdapterDescriptionProvider : IEndPointAdapterDescriptionProvider
	{
		public EndPointAdapterDescription GetAdapterDescription()
		{
			return new EndPointAdapterDescription("{34772CDB-7E5A-4544-A175-DA20EABF375F}"
					, "Contoso Automation Ltd"
					, "SQL Adapter"
					, "SqlAdapter"
					, new[]
					{
						new EndPointAdapterLanguageText("de", "Endpunkt-Adapter für SQL Datenbanken"),
						new EndPointAdapterLanguageText("en", "Endpoint adapter for SQL databases"),
					}
					, new System.Version(3, 2, 0, 0)
					, new System.Version(1, 8, 0, 0)
					, typeof (SqlAdapter)
					, "https://www.contoso.example/SoftwareDocumentationFile?name=Sql"
					, 120
				)
				;
		}
	}
}
