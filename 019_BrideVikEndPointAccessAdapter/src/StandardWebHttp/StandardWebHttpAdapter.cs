using System.Collections.Generic;
using BrideVik.EndPointAccessAdapter.Base;
using BrideVik.EndPointAccessAdapter.Interfaces;


namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
{	/// <summary>
	/// The class is the factory for the standard web HTTP endpoint access adapter.
	/// </summary>
	public class StandardWebHttpAdapter : AdapterBase
	{
		#region AdapterBase

		/// <summary>
		/// Loads the language files once per application domain, before the first use of the
		/// adapter type, so that GetText can resolve texts.
		/// </summary>
		static StandardWebHttpAdapter()
		{	var languageFileInfos = new LanguageFileInfo[] 
			{	new LanguageFileInfo("de", "_TextService.StandardWebHttp-de-de.xml"),
				new LanguageFileInfo("en", "_TextService.StandardWebHttp-en-us.xml")
			};
			TextService.Init(languageFileInfos);
		}

		/// <summary>
		/// Create an instance of the endpoint access adapter.
		/// </summary>
		/// <returns>The instance of the endpoint access adapter.</returns>
		protected override IEndPointAccessAdapter CreateEndPointAccessAdapter()
		{	return new StandardWebHttpAccessAdapter();
		}
 
		/// <summary>
		/// Create an instance of the endpoint access support.
		/// </summary>
		/// <returns>The instance of the endpoint access support.</returns>
		protected override IEndPointAccessSupport CreateEndPointAccessSupport()
		{	return new StandardWebHttpAccessSupport();
		}

		/// <summary>
		/// Create an instance of the datapoint support.
		/// </summary>
		/// <returns>The instance of the datapoint support.</returns>
		protected override IDataPointSupport CreateDataPointSupport()
		{	return new DataPointSupport();
		}

		/// <summary>
		/// Return the datapoint context type. The address is not used in this call. This allows to define the datapoint context type on application design or runtime.
		/// </summary>
		/// <param name="address">The unresolved datapoint address.</param>
		/// <param name="parameters">The unresolved parameter value.</param>
		/// <returns>The datapoint context type.</returns>
        public override DataPointContextType GetDataPointContextType(string address, IEnumerable<OnlineNamedParameter> parameters)
        {	var datapointContextType = AccessAdapterBase.GetParameter<DataPointContextType>(parameters, "DataPointContextType", DataPointContextType.Global);
            return datapointContextType;
        }

		#endregion
	}
} // namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
