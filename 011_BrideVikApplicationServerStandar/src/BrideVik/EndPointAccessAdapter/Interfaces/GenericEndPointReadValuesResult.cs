/*
 * Bundles an operation result with the values read as a plain object array, so value reads and
 * data-table reads reach callers in one shape. The factories either wrap an error text or copy the
 * source's Result and turn its Values into a new object array.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.DataPoints;

namespace BrideVik.EndPointAccessAdapter.Interfaces
{
  public class GenericEndPointReadValuesResult
  {
    [DataMember]
    public EndPointOperationResult Result { get; }

    [DataMember]
    public object[] Values { get; }

    public GenericEndPointReadValuesResult([NotNull] EndPointOperationResult result, object[] values)
    {
      // Only the result is required; values may be null, as the error factory passes null.
      Result = result ?? throw new ArgumentNullException(nameof(result));
      Values = values;
    }

    public static GenericEndPointReadValuesResult CreateErrorResult(string errorText)
    {
      // An error result carries null Values, not an empty array.
      return new GenericEndPointReadValuesResult(EndPointOperationResultHelper.CreateErrorResult(errorText), null);
    }

    public static GenericEndPointReadValuesResult FromEndPointOperationResult([NotNull] EndPointReadValuesResult result)
    {
      if (result == null)
      {
        throw new ArgumentNullException(nameof(result));
      }

      // A null Values stays null instead of becoming an empty array; otherwise ToArray makes a new
      // array, so changes to it do not reach the source collection.
      return new GenericEndPointReadValuesResult(result.Result, result.Values?.Cast<object>().ToArray());
    }

    public static GenericEndPointReadValuesResult FromEndPointReadDataTablesResult([NotNull] EndPointReadDataTablesResult result)
    {
      if (result == null)
      {
        throw new ArgumentNullException(nameof(result));
      }

      return new GenericEndPointReadValuesResult(result.Result, result.Values?.Cast<object>().ToArray());
    }
  }
}
