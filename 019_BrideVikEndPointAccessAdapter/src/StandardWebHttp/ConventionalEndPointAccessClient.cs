/*
 * Adapts an HTTP endpoint that serves JSON to the access-client base: it reads values or data
 * tables, writes values and checks liveness. Each request first resolves its addresses through
 * GetDataPointDescriptions, which caches converter descriptions per address under a lock, and then
 * uses each description's Address as the native address. The configured AccessType picks the read
 * path. CollectiveRead fetches one JSON document from ReadPathExtension and selects each address
 * in it as a JSON path. DataPointUrl sends one GET per address, using the address as the request
 * path. Read values become invariant strings, and writes send one single-property JSON object per
 * data point, one request each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using BrideVik.EndPointAccessAdapter.Interfaces;
using AddressConverterDataType = BrideVik.EndPointAccessAdapter.Interfaces.DataPointAddressConverter.AddressConverterDataType;

namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
{
	/// <summary>
	/// Access client to configuration multivariant
	/// </summary>
	public sealed class ConventionalEndPointAccessClient : EndPointAccessClientBase
	{
		/// <summary>
		/// Chooses the access mode, the write verb and the read and liveness paths; every public
		/// method reads it and nothing changes it after construction.
		/// </summary>
		private readonly ConventionalEndPointConfiguration m_Configuration;

		/// <summary>
		/// LazyLoaded cache to speed up processing. <br/>
		/// Key is native address, value is DataPointDescription
		/// </summary>
		private readonly Dictionary<string, DataPointDescription> m_DataPointDescriptions;

		/// <summary>
		/// Authentication is fixed to None here; the description cache starts empty and fills on
		/// first use of each address.
		/// </summary>
		public ConventionalEndPointAccessClient(CancellationToken cancellationToken, string baseAddress, int timeoutMilliseconds, ConventionalEndPointConfiguration configuration) : base(cancellationToken, baseAddress, timeoutMilliseconds, AuthenticationType.None, null, null)
		{
			m_Configuration = configuration;
			m_DataPointDescriptions = new Dictionary<string, DataPointDescription>();
		}

		public override EndPointReadValuesResult ReadValues(EndPointReadValuesRequest request)
		{
			// A null request yields a null address array, which GetDataPointDescriptions turns
			// into an empty one, so the read still runs with no data points; results keep the
			// order of request.DataPoints.
			var nativeAddresses = GetDataPointDescriptions(request?.DataPoints.Select(a => a.DataPointAddress).ToArray()).Select(b => b.Address).ToArray();

			Tuple<object[], EndPointOperationResult> values;
			// Any AccessType value other than the two handled ones throws before any HTTP call.
			switch (m_Configuration.AccessType)
			{
				case ConventionalAccessType.CollectiveRead:
					values = ReadValuesAllDataPointsPerCall(nativeAddresses, ReadMode.Simple);
					break;
				case ConventionalAccessType.DataPointUrl:
					values = ReadValuesSingleDataPointsPerCall(nativeAddresses, ReadMode.Simple);

					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			// In Simple mode every entry in Item1 is a DataPointValueResult, so the Cast cannot
			// fail.
			return new EndPointReadValuesResult
			{
				Result = values.Item2,
				Values = values.Item1.Cast<DataPointValueResult>().ToArray()

			};
		}

		public override EndPointOperationResult WriteValues(EndPointWriteValuesRequest request)
		{
			// A null value list succeeds without contacting the endpoint or touching the cache.
			if (request.DataPointValues == null)
				return CreateSucceededResult();

			// The descriptions are index-aligned with DataPointValues, and the loop below relies
			// on that to pair each value with its description.
			var dataPointDescriptions = GetDataPointDescriptions(request.DataPointValues.Select(a => a.DataPoint.DataPointAddress).ToArray());

			// The descriptions above are already resolved and cached by the time this mode check
			// rejects the write.
			if (m_Configuration.AccessType == ConventionalAccessType.CollectiveRead)
			{
				return new EndPointOperationResult{IsSucceeded = false, ErrorMessage = "Write not supported for in collective read mode" };
			}

			// Any setting other than Post sends the write as PUT.
			var httpMethod = m_Configuration.WriteRequestMethodType == WriteRequestMethodType.Post ? HttpMethod.Post : HttpMethod.Put;

			for (var i = 0; i < request.DataPointValues.Length; i++)
			{
				var dataPointValue = request.DataPointValues[i];
				var dataPointDescription = dataPointDescriptions[i];

				var nativeAddress = dataPointDescription.Address;
				var payload = new JObject();
				// Example: Address "temp", DataType Numeric and value "21.5" give the payload
				// {"temp": 21.5}; a null DataType is treated as InvariantText and sends the value
				// as a JSON string.
				payload[dataPointDescription.Address] = CreateJTokenFromInvariantString(dataPointValue.Value, dataPointDescription.DataType ?? AddressConverterDataType.InvariantText);

				// The exception thrown for a bad status is caught by the catch below and wrapped
				// again. The loop stops at the first failure, and earlier data points have already
				// been written by then.
				try
				{
					var responseMessage = SetReqest(nativeAddress, payload, httpMethod);
					if (!responseMessage.IsSuccessStatusCode)
					{
						throw CreatEndPointAccessClientException<object>(nativeAddress, HttpMethod.Put, request, responseMessage);
					}
				}
				catch (Exception e)
				{
					throw CreatEndPointAccessClientException<object>(nativeAddress, HttpMethod.Put, request, null, e);
				}
			}

			return CreateSucceededResult();
		}


		/// <summary>
		/// Follows the same steps as ReadValues, but each address is read as a JSON array that
		/// becomes a table.
		/// </summary>
		public override EndPointReadDataTablesResult ReadDataTables(EndPointReadDataTablesRequest request)
		{
			var nativeAddresses = GetDataPointDescriptions(request?.DataPoints.Select(a => a.DataPointAddress).ToArray()).Select(b => b.Address).ToArray();
			Tuple<object[], EndPointOperationResult> values;

			switch (m_Configuration.AccessType)
			{
				case ConventionalAccessType.CollectiveRead:
					values = ReadValuesAllDataPointsPerCall(nativeAddresses, ReadMode.DataTable);
					break;
				case ConventionalAccessType.DataPointUrl:
					values = ReadValuesSingleDataPointsPerCall(nativeAddresses, ReadMode.DataTable);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			return new EndPointReadDataTablesResult
			{
				Result = values.Item2,
				Values = values.Item1.Cast<EndPointDataTableValueResult>().ToArray()
			};
		}


		/// <summary>
		/// Returns true or throws and never returns false. A non-success status is turned into an
		/// exception so that the catch wraps it together with the response.
		/// </summary>
		public override bool IsAlive()
		{
			var path = m_Configuration.IsAlivePathExtension;
			HttpResponseMessage responseMessage = null;
			try
			{
				responseMessage = GetRequest(path, null);
				if (!responseMessage.IsSuccessStatusCode)
				{
					throw new NotSupportedException("IsAlive method returned false");
				}
			}
			catch (Exception exception)
			{
				throw CreatEndPointAccessClientException<string>(path, HttpMethod.Get, null, responseMessage, exception);
			}

			return true;
		}

		#region private method
		private static DataPointValueResult CreateErrorDataPointValueResult(string errorText, DataPointAccessState accessState)
		{
			return new DataPointValueResult { AccessState = accessState, ErrorMessage = errorText};
		}


		private static EndPointDataTableValueResult CreateErrorDataTableValueResult(string errorText, DataPointAccessState accessState)
		{
			return new EndPointDataTableValueResult { AccessState = accessState, ErrorMessage = errorText};
		}

		/// <summary>
		/// A single GET serves every address. HTTP and parse failures throw, including the
		/// bad-status exception, which the catch wraps again. Lookup or conversion failures for one
		/// address become error entries instead. With null addresses the GET still runs and the
		/// result is empty.
		/// </summary>
		private Tuple<object[], EndPointOperationResult> ReadValuesAllDataPointsPerCall(string[] dataPoints, ReadMode readMode)
		{
			HttpResponseMessage responseMessage = null;
			try
			{
				responseMessage = GetRequest(m_Configuration.ReadPathExtension, null);
				if (!responseMessage.IsSuccessStatusCode)
				{
					throw CreatEndPointAccessClientException<JObject>(m_Configuration.ReadPathExtension, HttpMethod.Get, null, responseMessage);
				}

				var responseObject = JObject.Parse(GetJsonContentAsString(responseMessage));

				var results = new List<object>();
				if (dataPoints != null)
				{
					foreach (var dataPointAddress in dataPoints)
					{
						if (readMode == ReadMode.Simple)
						{
							results.Add(GetDataPointValueResult(responseObject, dataPointAddress));
						}
						else
						{
							results.Add(GetDataTableValueResult(responseObject, dataPointAddress));
						}
					}
				}

				return new Tuple<object[], EndPointOperationResult>(results.ToArray(), CreateSucceededResult());
			}
			catch (Exception exception)
			{
				throw CreatEndPointAccessClientException<JObject>(m_Configuration.ReadPathExtension, HttpMethod.Get, null, responseMessage, exception);
			}
		}

		/// <summary>
		/// Each address is requested on its own. A failure for one address becomes a
		/// DataPointNotFound entry, so one bad address does not abort the others. Cancellation is
		/// rethrown, and the outer catch then wraps it, so the call ends instead of recording an
		/// entry.
		/// </summary>
		private Tuple<object[], EndPointOperationResult> ReadValuesSingleDataPointsPerCall(string[] dataPoints, ReadMode readMode)
		{
			try
			{
				var results = new List<object>();

				if (dataPoints != null)
				{
					foreach (var dataPoint in dataPoints)
					{
						HttpResponseMessage responseMessage = null;
						try
						{
							var path = dataPoint; 
								
							responseMessage = GetRequest(path, null);
							if (readMode == ReadMode.Simple)
							{
								results.Add(GetDataPointValueResult(responseMessage, dataPoint));
							}
							else
							{
								results.Add(GetDataTableValueResult(responseMessage, dataPoint));
							}

						}
						catch (TaskCanceledException)
						{
							throw;
						}
						catch (OperationCanceledException)
						{
							throw;
						}
						catch (Exception)
						{
							if (readMode == ReadMode.Simple)
								results.Add(CreateErrorDataPointValueResult($"{dataPoint}: $: Could not be converted", DataPointAccessState.DataPointNotFound));
							else
								results.Add(CreateErrorDataTableValueResult($"{dataPoint}: $: Could not be converted", DataPointAccessState.DataPointNotFound));
						}
					}
				}

				return new Tuple<object[], EndPointOperationResult>(results.ToArray(), CreateSucceededResult());
			}
			catch (Exception exception)
			{
				throw CreatEndPointAccessClientException<object>("", HttpMethod.Get, null, exception);
			}
		}

		/// <summary>
		/// MediaType excludes parameters, so "application/json; charset=utf-8" counts as JSON,
		/// while a missing header or any other media type does not.
		/// </summary>
		private static bool IsJson(HttpResponseMessage responseMessage)
		{
			var mediaType = responseMessage.Content.Headers.ContentType?.MediaType;
			if (mediaType != null && mediaType.Equals("application/json", StringComparison.OrdinalIgnoreCase))
				return true;
			return false;
		}

		/// <summary>
		/// Example: {"a":true,"b":[1,2.5]} becomes {"a": 1, "b": [1, 2.5]}. Objects and arrays are
		/// rebuilt recursively with ", " separators and scalars are written with the invariant
		/// culture.
		/// </summary>
		private static string ConvertJTokenToInvariantString(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					var objectBuilder = new StringBuilder();
					objectBuilder.Append("{");
					foreach (var prop in token.Children<JProperty>())
					{
						objectBuilder.Append($"\"{prop.Name}\": {ConvertJTokenToInvariantString(prop.Value)}, ");
					}

					// A length above 1 means at least one entry was appended, so the trailing ", "
					// is removed; an empty object becomes "{}".
					if (objectBuilder.Length > 1)
						objectBuilder.Length -= 2;

					objectBuilder.Append("}");
					return objectBuilder.ToString();
				case JTokenType.Array:
					var arrayBuilder = new StringBuilder();
					arrayBuilder.Append("[");
					foreach (var element in token.Children())
					{
						arrayBuilder.Append($"{ConvertJTokenToInvariantString(element)}, ");
					}

					if (arrayBuilder.Length > 1)
						arrayBuilder.Length -= 2;

					arrayBuilder.Append("]");
					return arrayBuilder.ToString();
				
				case JTokenType.Boolean:
					// Booleans become "1" or "0", which matches the "0"/"1" that the YesNo write
					// path accepts.
					return token.Value<bool>() ? "1" : "0";
				case JTokenType.Integer:
					return token.Value<long>().ToString(System.Globalization.CultureInfo.InvariantCulture);
				case JTokenType.Float:
					return token.Value<double>().ToString(System.Globalization.CultureInfo.InvariantCulture);
				default:

					// A JProperty, as passed in when a per-address response is read, contributes
					// only its value and its name is dropped.
					if (token is JProperty p)
						return ConvertJTokenToInvariantString(p.Value);
					

					return token.ToString();
			}
		}

		/// <summary>
		/// Numeric tries long before double, so "42" is sent as an integer and "21.5" as a float.
		/// The double parse uses NumberStyles.Any with the invariant culture, so "1,000" becomes
		/// 1000.
		/// </summary>
		private static JToken CreateJTokenFromInvariantString(string invariantString, AddressConverterDataType dataType)
		{
			switch (dataType)
			{

				case AddressConverterDataType.Numeric:

					if (long.TryParse(invariantString, out var l))
					{
						return new JValue(l);
					}

					if (double.TryParse(invariantString, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var d))
					{
						return new JValue(d);
					}

					throw new NotSupportedException("Can't convert " + invariantString + " to Numeric");

				case AddressConverterDataType.YesNo:

					// bool.TryParse accepts "true" or "false" in any letter case; "0" and "1" are
					// accepted as well.
					if (bool.TryParse(invariantString, out var b))
					{
						return new JValue(b);
					}

					if (invariantString == "0")
					{
						return new JValue(false);
					}
						

					if (invariantString == "1")
					{
						return new JValue(true);
					}
						

						throw new NotSupportedException("Can't convert " + invariantString + " to Boolean");

				// Every other data type, including InvariantText, is sent as a JSON string.
				default:
					return new JValue(invariantString);
			}
		}

		/// <summary>
		/// A lookup exception, such as bad path syntax, and a missing token both map to "not
		/// found". A conversion failure is also reported as DataPointNotFound, but with a different
		/// message.
		/// </summary>
		private static DataPointValueResult GetDataPointValueResult(JObject jObject, string dataPointAddress)
		{
			JToken jToken;
			try
			{
				jToken = jObject.SelectToken(dataPointAddress);
				if (jToken == null)
				{
					throw new NotSupportedException();
				}
			}
			catch (Exception)
			{
				return CreateErrorDataPointValueResult($"{dataPointAddress} not found", DataPointAccessState.DataPointNotFound);
			}
			
			string s;

			try
			{
				s = ConvertJTokenToInvariantString(jToken);
			}
			catch (Exception)
			{
				return CreateErrorDataPointValueResult($"{dataPointAddress}: $: Could not be converted", DataPointAccessState.DataPointNotFound);
			}

			return new DataPointValueResult
			{
				AccessState = DataPointAccessState.Valid,
				Value = s
			};
		}

		/// <summary>
		/// When ignoreJsonPath is true, the address is not used as a path. The document is instead
		/// unwrapped through its first properties until a non-object value remains, and only an
		/// array at that point yields a table.
		/// </summary>
		private EndPointDataTableValueResult GetDataTableValueResult(JObject jObject, string dataPointAddress, bool ignoreJsonPath = false)
		{
			JToken jToken;

			if (!ignoreJsonPath)
			{
				try
				{
					jToken = jObject.SelectToken(dataPointAddress);
					if (jToken == null)
					{
						throw new NotSupportedException();
					}
				}
				catch (Exception)
				{
					return CreateErrorDataTableValueResult($"{dataPointAddress} not found", DataPointAccessState.DataPointNotFound);
				}
			}
			else
			{
				jToken = Unwrap(jObject);
			}
				
			
	
			if (jToken.Type == JTokenType.Array)
			{
				var dataTable = new EndPointDataTable();
				var rows = new List<EndPointDataTableRow>();
				foreach (var child in jToken.Children())
				{
					// Each array element becomes one row; GetChildItems decides how that element
					// splits into cells.
					rows.Add(new EndPointDataTableRow { Items = GetChildItems(child) });
				}

				dataTable.Rows = rows.ToArray();
				// Every successful read is a full Reset with no ModificationId, so the returned
				// rows replace the whole table.
				return new EndPointDataTableValueResult
				{
					AccessState = DataPointAccessState.Valid,
					DataTable = dataTable,
					ModificationId = null,
					ModificationType = EndPointDataTableModificationType.Reset
				};
			}
			return CreateErrorDataTableValueResult($"{dataPointAddress}: $: Not an array", DataPointAccessState.DataPointNotFound);
		}

		/// <summary>
		/// Example: {"n":"x","v":3} gives ["x","3"] and [1,true] gives ["1","1"]. Property names
		/// are dropped, so the column order follows the JSON property order.
		/// </summary>
		private string[] GetChildItems(JToken child)
		{
			switch (child.Type)
			{
				case JTokenType.Object:
					var objectItems = new List<string>();
					foreach (var prop in ((JObject)child).Properties())
					{
						objectItems.Add(ConvertJTokenToInvariantString(prop.Value));
					}

					return objectItems.ToArray();

				case JTokenType.Array:
					var arrayItems = new List<string>();
					foreach (var element in child.Children())
					{
						arrayItems.Add(ConvertJTokenToInvariantString(element));
					}

					return arrayItems.ToArray();

				default:
					return new []{ConvertJTokenToInvariantString(child)};
			}
		}

		/// <summary>
		/// A non-success status becomes an error entry instead of an exception. For a JSON body,
		/// {"temp":21.5} yields "21.5".
		/// </summary>
		private static DataPointValueResult GetDataPointValueResult(HttpResponseMessage responseMessage, string dataPoint)
		{
			if (!responseMessage.IsSuccessStatusCode)
				return CreateErrorDataPointValueResult($"{dataPoint}: $: Bad status code: {responseMessage.StatusCode}",
					DataPointAccessState.DataPointNotFound);

			string s;
			if (IsJson(responseMessage))
			{
				var jObject = JObject.Parse(GetJsonContentAsString(responseMessage));

				// For an empty object the property is null and the conversion throws, which the
				// catch reports as "Could not be converted".
				var property = jObject.Properties().FirstOrDefault();
				try
				{
					s = ConvertJTokenToInvariantString(property);
				}
				catch (Exception)
				{
					return CreateErrorDataPointValueResult($"{dataPoint}: $: Could not be converted", DataPointAccessState.DataPointNotFound);
				}


				return new DataPointValueResult
				{
					AccessState = DataPointAccessState.Valid,
					Value = s
				};
			}
			
			 // A body that is not JSON is returned as the value verbatim, with no conversion.
			 s = GetJsonContentAsString(responseMessage);
			
			return new DataPointValueResult
			{
				AccessState = DataPointAccessState.Valid,
				Value = s
			};
		}

		private EndPointDataTableValueResult GetDataTableValueResult(HttpResponseMessage responseMessage, string dataPointAddress)
		{
			if (!responseMessage.IsSuccessStatusCode)
				return CreateErrorDataTableValueResult($"{dataPointAddress}: $: Bad status code: {responseMessage.StatusCode}",
					DataPointAccessState.DataPointNotFound);

			// The response JSON is unwrapped instead of queried with the address, because the
			// address here is the request path and not a JSON path.
			if (IsJson(responseMessage))
			{
				var jObject = JObject.Parse(GetJsonContentAsString(responseMessage));

				return GetDataTableValueResult(jObject, dataPointAddress, true);
			}
			// Unlike the other failures, a non-JSON body is reported with the Error access state.
			return CreateErrorDataTableValueResult($"{dataPointAddress}: $: Only JSON arrays supported", DataPointAccessState.Error);
		}

		/// <summary>
		/// Example: {"data":{"items":[1,2]}} unwraps to [1,2]. Only the first property is followed
		/// at each level, and any non-object value is returned unchanged.
		/// </summary>
		private JToken Unwrap(JToken jToken)
		{
			if (jToken is JObject jObject)
			{
				return Unwrap(jObject.Properties().FirstOrDefault());
			}
			if (jToken is JProperty jProperty)
			{
				return Unwrap(jProperty.Value);
			}

			return jToken;
		}

		/// <summary>
		/// Returns one description per input address, in input order. Duplicate addresses are
		/// served from the cache, and an exception from the converter propagates before that
		/// address is stored.
		/// </summary>
		private DataPointDescription[] GetDataPointDescriptions(string[] nativeAddresses)
		{
			if (nativeAddresses == null || nativeAddresses.Length == 0)
				return new DataPointDescription[0];

			var descriptions = new List<DataPointDescription>(nativeAddresses.Length);

			foreach (var nativeAddress in nativeAddresses)
			{
				DataPointDescription dataPointDescription;

				// The lock makes the lookup and the insert one step, so concurrent calls on this
				// client cannot add the same key twice.
				lock (m_DataPointDescriptions)
				{
					if (!m_DataPointDescriptions.TryGetValue(nativeAddress, out dataPointDescription))
					{
						dataPointDescription = DataPointAddressConverter.GetDataPointDescription(nativeAddress);
						m_DataPointDescriptions.Add(nativeAddress, dataPointDescription);
					}
				}

				descriptions.Add(dataPointDescription);
			}

			return descriptions.ToArray();
		}

		#endregion
	}
}
