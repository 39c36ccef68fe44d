/*
 * Handles reads of data point values and data tables, and writes of data point values, for an
 * authenticated user session. Every operation passes the same gates in order. A null request
 * raises a BadRequest fault. A bounded wait on the application update lock follows, then the
 * application and user are resolved from the token. A NotFound fault follows while the user's
 * presentation data is stale, then a role-based permission check runs. Reads bracket the actual
 * read with before and after diagnosis calls that receive an error flag and the elapsed time. A
 * read that throws is traced and null is returned. Writes also check a control PIN where required,
 * read values before and after writing, and log the change.
 */
using System;
using System.Linq;
using System.Net;
using System.ServiceModel;
using BrideVik.ApplicationServer.Core.DomainLogic;
using BrideVik.ApplicationServer.Core.DomainLogic.AccessControl;
using BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.Shared.Portable;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.Core.WcfServices
{
    #region Using Directives

    #endregion

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public class WcfEndPointAccessService : IEndPointAccessService
	{
        #region Public Methods and Operators

        public StatusValue[] GetValues(GetValuesRequest request)
        {
            if (request == null)
            {
                throw new DetailedWebFaultException("Request data missing", HttpStatusCode.BadRequest);
            }

            // Waits up to 5000 ms for UpdateLock to be signaled; the Boolean result is not
            // examined, so after the timeout the request continues either way.
            ApplicationServiceCollection.UpdateLock.WaitOne(5000);

            ApplicationService application;
            User user;
            // Resolves both the application and the user from the token; a false return becomes a
            // 403 fault.
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out application, out user))
            {
                throw new DetailedWebFaultException("Application access forbidden", HttpStatusCode.Forbidden);
            }

            // Stale presentation data is reported as a 404 fault, not as a result value.
            if (application.PresentationService.IsPresentationDataUpdateRequired(user))
            {
                throw new DetailedWebFaultException("Presentation data update required.", HttpStatusCode.NotFound);
            }

            // Activity is recorded before the data point list is examined, so a request with no
            // data points still counts.
            CoreServices.UserSessionListener.RegisterMonitoringActivity(user.GatewayOperatorDeviceName, application.UniqueApplicationName);

            // With no requested data points, an empty array is returned without a permission check
            // or any diagnosis call.
            if (!request.DataPoints.AnyAllowNull())
            {
                return Array.Empty<StatusValue>();
            }

            string userRoleName;
            // The role name is copied while holding the user's monitor, and only the copy is used
            // for the permission check below.
            lock (user)
            {
                userRoleName = user.GatewayUserRoleName;
            }

            // Reading requires every requested point to be of type Read or ReadWrite for this
            // role.
            if (!application.EndPointAccessService.IsDataPointAccessAllowed(userRoleName, request.DataPoints, new[] { DataPointDataType.Read, DataPointDataType.ReadWrite }))
            {
                throw new DetailedWebFaultException("Data points not available for read", HttpStatusCode.NotFound);
            }

            // Paired with SetAfterReadDiagnosisData below; both calls are made once the permission
            // check has passed, even when the read throws.
            application.EndPointAccessService.OperatorDeviceDiagnosisManager.SetBeforeReadDiagnosisData(user.UserName);

            var stopWatch = new DiagnosisStopWatch();
            StatusValue[] result;
            try
            {
                result = application.EndPointAccessService.ReadSimpleValues(request.DataPoints, request.IsPeriodPollingDisabled,
                                                                        new DataPointAccessContext(request.LanguageId,
                                                                                                   user.GatewayOperatorDeviceName,
                                                                                                   request.LocalUserName));
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex, "GetValues");
                // A failed read is traced and answered with null instead of a fault.
                result = null;
            }

            var responseTimeMs = stopWatch.GetElapsedTimeInMilliseconds();

            // The result counts as an error if the array is null, any entry is null, or any state
            // is neither Succeeded nor AccessNotSupported. For example, states [Succeeded,
            // AccessNotSupported] give false, and adding one null entry gives true.
            bool isErrorResult = result == null || result.Any(a => a == null || IsAccessStateError(a.AccessState));

            application.EndPointAccessService.OperatorDeviceDiagnosisManager.SetAfterReadDiagnosisData(user.UserName, isErrorResult, responseTimeMs);

            return result;
        }

	    /// <summary>
	    /// Differs from GetValues: there is no early return for an empty request, and permission is
	    /// checked on ids taken from the table entries.
	    /// </summary>
	    public DataTableValue[] GetDataTables(GetDataTablesRequest request)
	    {
            if (request == null)
            {
                throw new DetailedWebFaultException("Request data missing", HttpStatusCode.BadRequest);
            }

            ApplicationServiceCollection.UpdateLock.WaitOne(5000);

            ApplicationService application;
            User user;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out application, out user))
            {
                throw new DetailedWebFaultException("Application access forbidden", HttpStatusCode.Forbidden);
            }

            if (application.PresentationService.IsPresentationDataUpdateRequired(user))
            {
                throw new DetailedWebFaultException("Presentation data update required.", HttpStatusCode.NotFound);
            }
            CoreServices.UserSessionListener.RegisterMonitoringActivity(user.GatewayOperatorDeviceName, application.UniqueApplicationName);

            string userRoleName;
            lock (user)
            {
                userRoleName = user.GatewayUserRoleName;
            }

            // Each table request carries its data point id in DataPoint; only these ids go to the
            // permission check.
            var dataPointIds = request.DataPoints.Select(a => a.DataPoint).ToArray();
            // Passes null in place of an allowed type list, unlike the read and write checks.
            if (!application.EndPointAccessService.IsDataPointAccessAllowed(userRoleName, dataPointIds, null))
            {
                throw new DetailedWebFaultException("Data points not available for user", HttpStatusCode.NotFound);
            }

            application.EndPointAccessService.OperatorDeviceDiagnosisManager.SetBeforeReadDataTablesDiagnosisData(user.UserName);
            var stopWatch = new DiagnosisStopWatch();
		    DataTableValue[] result;
		    try
		    {
                // The context comes before the polling flag here, the reverse of the
                // ReadSimpleValues order.
                result = application.EndPointAccessService.ReadDataTableValues(request.DataPoints, new DataPointAccessContext(request.LanguageId, user.GatewayOperatorDeviceName, request.LocalUserName), request.IsPeriodPollingDisabled);
            }
		    catch (Exception ex)
		    {
                AppTracer.WriteLine(ex, "GetDataTables");
                result = null;
            }

            var responseTimeMs = stopWatch.GetElapsedTimeInMilliseconds();

            bool isErrorResult = result == null || result.Any(a => a == null || IsAccessStateError(a.AccessState));

            application.EndPointAccessService.OperatorDeviceDiagnosisManager.SetAfterReadDataTablesDiagnosisData(user.UserName, isErrorResult, responseTimeMs);

            return result;
	    }

		public SetControlValuesResult SetValues(SetValuesRequest request)
		{
		    if (request == null)
		    {
		        throw new DetailedWebFaultException("Request data missing", HttpStatusCode.BadRequest);
		    }

		    ApplicationServiceCollection.UpdateLock.WaitOne(5000);

		    ApplicationService application;
		    User user;
		    if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out application, out user))
		    {
		        throw new DetailedWebFaultException("Application access forbidden", HttpStatusCode.Forbidden);
		    }

		    if (application.PresentationService.IsPresentationDataUpdateRequired(user))
		    {
		        throw new DetailedWebFaultException("Presentation data update required.", HttpStatusCode.NotFound);
		    }
		    string userRoleName;
		    lock (user)
		    {
		        userRoleName = user.GatewayUserRoleName;
		    }

		    // Writing requires every requested point to be of type ReadWrite.
		    if (!application.EndPointAccessService.IsDataPointAccessAllowed(userRoleName, request.DataPoints, new[] { DataPointDataType.ReadWrite }))
		    {
		        throw new DetailedWebFaultException("Data points not available for write", HttpStatusCode.NotFound);
		    }

		    if (application.EndPointAccessService.IsControlPinRequired(request.DataPoints))
		    {
		        IsControlGrantedResult checkControlPinResult = CoreServices.AccessControlService.IsControlGranted(user,
		                                                                                                          request.
		                                                                                                              ControlPin);
		        // Only two outcomes are handled. InvalidPassword is traced and returned as a
		        // result, while UserForbidden is traced as critical and raised as a 403 fault. Any
		        // other outcome falls through to the write.
		        switch (checkControlPinResult)
		        {
		            case IsControlGrantedResult.InvalidPassword:
		                AppTracer.WriteLineInformation("InvalidControlPassword", user.GatewayOperatorDeviceName,
		                                               application.UniqueApplicationName);
		                return SetControlValuesResult.InvalidControlPassword;
		            case IsControlGrantedResult.UserForbidden:
		                AppTracer.WriteLineCritical("ControlBlocked", user.GatewayOperatorDeviceName,
		                                            application.UniqueApplicationName);
		                throw new DetailedWebFaultException("Control forbidden", HttpStatusCode.Forbidden);
		        }
		    }

            // The stopwatch starts before the pre-write read, so the reported write time also
            // covers both reads, the cache refresh and the change log.
            var stopWatch = new DiagnosisStopWatch();
		    var dataPointAccessContext = new DataPointAccessContext(request.LanguageId, user.GatewayOperatorDeviceName, request.LocalUserName);
            //Get current data point values befor writing
            StatusValue[] statusValuesBeforeWrite = null;
		    try
		    {
                // The pre-write read passes true for the polling flag; if it throws, the snapshot
                // stays null and the write still goes ahead.
                statusValuesBeforeWrite = application.EndPointAccessService.ReadSimpleValues(request.DataPoints, true, dataPointAccessContext);
            }
		    catch (Exception ex)
		    {
		        AppTracer.WriteLine(ex, "SetValues");
		    }
            SetValuesResult setControlValuesResult;
            try
            {
                setControlValuesResult = application.EndPointAccessService.WriteValues(request.DataPoints, request.NewValues,
                                                                                       dataPointAccessContext
                                                                                       );
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex, "SetValues");
                // A write exception becomes ErrorIsServerAccessError carrying the exception
                // message, so the code below always has a result object.
                setControlValuesResult = new SetValuesResult{ResultType = SetControlValuesResult.ErrorIsServerAccessError, ErrorMessage = ex.Message};
            }

		    // The refresh runs whether or not the write succeeded, and it runs before the
		    // post-write read.
		    application.EndPointAccessService.RefreshDataPointValueCaches();

		    //Get current data point values after writing
		    StatusValue[] statusValuesAfterWrite = null;
		    try
		    {
		        statusValuesAfterWrite = application.EndPointAccessService.ReadSimpleValues(request.DataPoints, true,
		                                                                                    dataPointAccessContext);
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex, "SetValues");
            }


            //write value changes to value change log
            try
            {
                // Either snapshot may be null here; any failure while logging is traced and does
                // not change the result.
                var valueChangeLogCreator =
                    new ValueChangeLogCreator(user, dataPointAccessContext, application, request.DataPoints,
                                              statusValuesBeforeWrite,
                                              statusValuesAfterWrite);
                valueChangeLogCreator.TraceValueChanges();
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex, "SetValues");
            }

            // Any ResultType other than Success is reported to diagnosis as an error.
            var isErrorResult = setControlValuesResult.ResultType != SetControlValuesResult.Success;
            application.EndPointAccessService.OperatorDeviceDiagnosisManager.SetWriteDiagnosisData(user.UserName,
                                                                                                   isErrorResult,
                                                                                                   stopWatch
                                                                                                       .GetElapsedTimeInMilliseconds());

            // Only ResultType reaches the caller; the ErrorMessage set in the catch above is not
            // returned.
            return setControlValuesResult.ResultType;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only Succeeded and AccessNotSupported count as non-errors; every other access state
        /// counts as an error.
        /// </summary>
        private static bool IsAccessStateError(AccessState accessState)
        {
            return accessState != AccessState.Succeeded && accessState != AccessState.AccessNotSupported;
        }

        #endregion
    }
}
