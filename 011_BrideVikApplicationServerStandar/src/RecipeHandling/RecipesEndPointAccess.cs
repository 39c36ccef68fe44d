/*
 * Publishes recipe status as read-only system data points for an endpoint adapter. ReadValues maps
 * each requested address to a string built from RecipeManager through RecipesDataPointValueHelper,
 * under a lock from DisposeLockWrapper. Writing and data tables are always refused with an error
 * result. A volatile disposing flag makes every call return an error once Dispose has started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.Standard.SystemEndPointAdapters;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
	public sealed class RecipesEndPointAccess : ISystemEndPointAccess, IEndPointAccess, IDataTableEndPointAccess, IDisposable
	{
		private readonly IRecipeManagerProvider m_RecipeManagerProvider;
		private readonly IDiagnosisAccess m_DiagnosisAccess;

		private volatile bool m_IsDisposing;
		private readonly DisposeLockWrapper m_ReaderWriterLock;

		/// <summary>
		/// Cast on every access, so a provider whose RecipeManager is not a RecipeManager throws
		/// InvalidCastException at the first read.
		/// </summary>
		public RecipeManager RecipeManager => (RecipeManager)m_RecipeManagerProvider.RecipeManager;

		public RecipesEndPointAccess([NotNull] IDiagnosisAccess diagnosisAccess, [NotNull] IRecipeManagerProvider recipeManagerProvider)
		{
			m_DiagnosisAccess = diagnosisAccess ?? throw new ArgumentNullException(nameof(diagnosisAccess));
			m_RecipeManagerProvider = recipeManagerProvider ?? throw new ArgumentNullException(nameof(recipeManagerProvider));

			m_ReaderWriterLock = new DisposeLockWrapper(10000);
		}

		public void Dispose()
		{
			// The flag is set before the lock is disposed, so a read that gets the lock after this
			// point returns an error rather than going on to the recipe manager.
			m_IsDisposing = true;

			m_ReaderWriterLock.Dispose();
		}

		public string Name => "8084A1A9-C455-49CC-A03C-4C6B67D7EFCA";

		/// <summary>
		/// A new array is returned on each call; the three names match the case labels in
		/// ReadValues.
		/// </summary>
		public IEnumerable<SystemDataPointData> SupportedDataPoints
		{
			get
			{
				return new SystemDataPointData[]
				{
					new SystemDataPointData("RecipeTypesActiveDatasetModifiedOnUtc", DataPointDataType.Read, SourceValueType.String),
					new SystemDataPointData("RecipeTypesActiveDatasetState", DataPointDataType.Read, SourceValueType.String),
					new SystemDataPointData("RecipeTypesStorageModifiedOnUtc", DataPointDataType.Read, SourceValueType.String),
				};
			}
		}

		public EndPointReadValuesResult ReadValues(EndPointReadValuesRequest request)
		{
			using (m_ReaderWriterLock.CreateLock())
			{
				if (m_IsDisposing)
				{
					return new EndPointReadValuesResult { Result = EndPointOperationResultHelper.CreateErrorResult("Object already disposed") };
				}

				var results = new List<DataPointValueResult>();

				// One result is added per requested address, in request order, so callers can
				// match results to requests by index.
				foreach (var requestedDataPoint in request.DataPoints)
				{
					switch (requestedDataPoint.DataPointAddress)
					{
						case "RecipeTypesActiveDatasetModifiedOnUtc":
							results.Add(GetRecipeTypesActiveDatasetModifiedOnUtc());
							break;
						case "RecipeTypesActiveDatasetState":
							results.Add(GetRecipeTypesActiveDatasetState());
							break;
						case "RecipeTypesStorageModifiedOnUtc":
							results.Add(GetRecipeTypesStorageModifiedOn());
							break;
						default:
							// An unknown address only marks its own entry; the overall result
							// still succeeds.
							results.Add(new DataPointValueResult { AccessState = DataPointAccessState.DataPointNotFound });
							break;
					}
				}

				var resultValues = results.ToArray();
				return new EndPointReadValuesResult { Result = EndPointOperationResultHelper.CreateSucceededResult(), Values = resultValues };
			}
		}

		public EndPointOperationResult WriteValues(EndPointWriteValuesRequest request)
		{
			// Unlike ReadValues, this check is done without the lock.
			if (m_IsDisposing)
			{
				return EndPointOperationResultHelper.CreateErrorResult("Object already disposed");
			}

			return EndPointOperationResultHelper.CreateErrorResult("Writing datapoints not supported");
		}

		public EndPointReadDataTablesResult ReadDataTables(EndPointReadDataTablesRequest request)
		{
			if (m_IsDisposing)
			{
				return new EndPointReadDataTablesResult { Result = EndPointOperationResultHelper.CreateErrorResult("Object already disposed") };
			}

			return new EndPointReadDataTablesResult
			{
				Result = EndPointOperationResultHelper.CreateErrorResult("No datatables supported"),
				Values = null
			};
		}

		private DataPointValueResult GetRecipeTypesActiveDatasetModifiedOnUtc()
		{
			var value = RecipesDataPointValueHelper.ModifiedOnToString(RecipeManager.GetActiveDatasetModifiedOnUtcs());
			// Marked Valid even when no recipe type has data and the value is null.
			return new DataPointValueResult { AccessState = DataPointAccessState.Valid, Value = value };
		}

		private DataPointValueResult GetRecipeTypesActiveDatasetState()
		{
			var value = RecipesDataPointValueHelper.RecipeTypesActiveDatasetStateToString(RecipeManager.GetActiveDatasetStates());
			return new DataPointValueResult { AccessState = DataPointAccessState.Valid, Value = value };
		}

		private DataPointValueResult GetRecipeTypesStorageModifiedOn()
		{
			var value = RecipesDataPointValueHelper.ModifiedOnToString(RecipeManager.GetStorageModifiedOnUtcs());
			return new DataPointValueResult { AccessState = DataPointAccessState.Valid, Value = value };
		}
	}
}
