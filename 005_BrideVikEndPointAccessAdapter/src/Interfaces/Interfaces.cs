/*
 * Declares the WCF service contracts for reading and writing endpoint values and reading data
 * tables, along with the enums that report per-point access state, value kind, and how a returned
 * table relates to the client's copy.
 */
using System.ServiceModel;

namespace BrideVik.EndPointAccessAdapter.Interfaces
{
  public enum DataPointAccessState
  {
    Valid,
    DataPointNotFound,
    Error
  }

  public enum DataPointAccessType
  {
    StatusValue,
    ControlValue
  }

  public enum EndPointDataTableModificationType
  {
    Reset = 0,
    NoModifications = 1,
    NewRowsAppended = 3
  }


  [ServiceContract]
  public interface IDataTableEndPointAccess
  {
    [OperationContract]
    EndPointReadDataTablesResult ReadDataTables(EndPointReadDataTablesRequest request);
  }

  [ServiceContract]
  public interface IEndPointAccess
  {
    [OperationContract]
    EndPointReadValuesResult ReadValues(EndPointReadValuesRequest request);

    [OperationContract]
    EndPointOperationResult WriteValues(EndPointWriteValuesRequest request);
  }
} 
