/*
 * Declares a WCF contract with two read operations, returning arrays of status values and data
 * tables, and one write operation returning a single result object.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace BrideVik.ApplicationServer.Interfaces
{
    [ServiceContract]
    public interface IEndPointAccessService
    {
        #region Methods

        [OperationContract, WebInvoke]
        StatusValue[] GetValues(GetValuesRequest request);

        [OperationContract, WebInvoke]
        DataTableValue[] GetDataTables(GetDataTablesRequest request);

        [OperationContract, WebInvoke]
        SetControlValuesResult SetValues(SetValuesRequest request);

        #endregion
    }
}
