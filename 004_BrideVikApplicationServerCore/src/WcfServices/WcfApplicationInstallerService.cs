/*
 * Lists, installs and updates applications for a gateway as a per-call WCF service. Each operation
 * first turns a null request into a BadRequest fault. It then checks the gateway password and
 * returns Unauthorized as a result value rather than a fault. Install and update also require
 * remote install to be granted. They write the uploaded package bytes into a fresh temp file
 * through CopyStream, pass that path to CoreServices.Applications and call RegisterDataModified
 * once that call returns. A finally block then deletes the file, and any exception in between
 * becomes a failure result type.
 */
using System;
using System.IO;
using System.Net;
using System.ServiceModel;
using BrideVik.ApplicationServer.Core.DomainLogic;
using BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess;
using BrideVik.ApplicationServer.Interfaces;


namespace BrideVik.ApplicationServer.Core.WcfServices
{
	#region Using Directives

	#endregion

	/// <summary>
	/// PerCall instancing gives every request its own instance, and Multiple concurrency lets those
	/// calls run in parallel; the class keeps no fields, so nothing is shared between calls here.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public class WcfApplicationInstallerService : IApplicationInstallerService
	{
        #region Public Methods and Operators

        /// <summary>
        /// Returns Success with the installed list, or Unauthorized with no list when the password
        /// check fails.
        /// </summary>
        public GetInstalledApplicationsResult GetInstalledApplications(GetInstalledApplicationsRequest request)
        {
            if (request == null)
            {
                throw new DetailedWebFaultException("Request data missing", HttpStatusCode.BadRequest);
            }

            if (!WcfServiceUtilities.AuthenticateGateway(request.GatewayPassword))
            {
                return new GetInstalledApplicationsResult {ResultType = GetInstalledApplicationsResultType.Unauthorized};
            }

            var applications = CoreServices.Applications.GetInstalledApplications();

            return new GetInstalledApplicationsResult
            {
                ResultType = GetInstalledApplicationsResultType.Success,
                InstalledApplications = applications
            };
        }

        /// <summary>
        /// Checks run in a fixed order before any file is touched: null request faults, a wrong
        /// password gives Unauthorized, and a missing remote-install grant gives ControlForbidden.
        /// </summary>
        public InstallApplicationResultType InstallApplication(InstallApplicationRequest request)
        {
            if (request == null)
            {
                throw new DetailedWebFaultException("Request data missing", HttpStatusCode.BadRequest);
            }

            if (!WcfServiceUtilities.AuthenticateGateway(request.GatewayPassword))
            {
                return InstallApplicationResultType.Unauthorized;
            }

            if (!WcfServiceUtilities.IsRemoteInstallGranted())
            {
                return InstallApplicationResultType.ControlForbidden;
            }

            // Starting at null lets the finally block tell whether GetTempFileName ever returned;
            // if it threw, there is nothing to delete.
            string tempFile = null;
            try
            {
                // GetTempFileName creates an empty file and returns its path; CopyStream then
                // reopens it with FileMode.Create and fills it.
                tempFile = Path.GetTempFileName();
                using (var memoryStream = new MemoryStream(request.ApplicationPackage))
                {
                    CopyStream(memoryStream, tempFile);
                }

                // The installer only receives the temp path, so it must be finished with the file
                // before returning, because the finally block deletes it.
                var result = CoreServices.Applications.InstallApplication(tempFile, request.DisplayName);

                // Reached whenever InstallApplication returns without throwing, whatever
                // ResultType it reports.
                CoreServices.RegisterDataModified();

                return result.ResultType;
            }
            catch (Exception)
            {
                // Every exception, including one from RegisterDataModified, maps to
                // InstallationFailed and is discarded without tracing.
                return InstallApplicationResultType.InstallationFailed;
            }
            finally
            {
                if (!string.IsNullOrEmpty(tempFile))
                {
                    //Always delete temporary file
                    try
                    {
                        // Delete errors are swallowed so that cleanup cannot replace the result
                        // already chosen with an exception.
                        File.Delete(tempFile);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public UpdateApplicationResultType UpdateApplication(UpdateApplicationRequest request)
        {
            if (request == null)
            {
                throw new DetailedWebFaultException("Request data missing", HttpStatusCode.BadRequest);
            }

            if (!WcfServiceUtilities.AuthenticateGateway(request.GatewayPassword))
            {
                return UpdateApplicationResultType.Unauthorized;
            }

            if (!WcfServiceUtilities.IsRemoteInstallGranted())
            {
                return UpdateApplicationResultType.ControlForbidden;
            }

            // An unknown GUID returns ApplicationNotExists before any temp file is created.
            var application = CoreServices.Applications.GetApplication(request.ApplicationGuid);
            if (application == null)
            {
                return UpdateApplicationResultType.ApplicationNotExists;
            }

            string tempFile = null;
            try
            {
                tempFile = Path.GetTempFileName();
                using (var memoryStream = new MemoryStream(request.ApplicationPackage))
                {
                    CopyStream(memoryStream, tempFile);
                }

                // Passes the GUID of the application found above as a string, with the literal
                // "<remote>" as the second argument and the temp path last.
                var result = CoreServices.Applications.UpdateApplication(application.ApplicationGuid.ToString(), 
                                                                         "<remote>", tempFile);

                CoreServices.RegisterDataModified();

                return result;
            }
            catch (Exception)
            {
                // Any exception during copying, updating or registering the change yields Failed.
                return UpdateApplicationResultType.Failed;
            }
            finally
            {
                if (!string.IsNullOrEmpty(tempFile))
                {
                    //Always delete temporary file
                    try
                    {
                        File.Delete(tempFile);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies from the stream's current position to its end, and FileMode.Create truncates any
        /// existing content. Disposing the FileStream before returning means the file is complete
        /// before the caller hands the path on.
        /// </summary>
        private static void CopyStream(Stream stream, string destPath)
        {
            using (var fileStream = new FileStream(destPath, FileMode.Create, FileAccess.Write))
            {
                stream.CopyTo(fileStream);
            }
        }

        #endregion
    }
}
