/*
 * Supplies the diagnosis error log entries of one application to a dialog. It returns either the
 * currently active errors or archived ones, depending on the mode fixed at construction. Service
 * data items are wrapped as IDiagnosisErrorLogItem objects, and service failures are traced and
 * turned into empty results. Confirming active errors is passed on to ApplicationPanelUtilities
 * with the same application GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.UI.UserControls;
using BrideVik.DiagnosisInfo;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
    internal sealed class DiagnosisErrorLogItemDialogContext : IDiagnosisErrorLogItemDialogContext
    {
        #region Construction

        public DiagnosisErrorLogItemDialogContext(string applicationGuid, DiagnosisErrorLogItemMode mode)
        {
            m_ApplicationGuid = applicationGuid;
            Mode = mode;
        }

        #endregion

        #region Public properties

        public DiagnosisErrorLogItemMode Mode { get; }

        #endregion

        #region Public methods

        /// <summary>
        /// idsLargerThan applies only in archive mode; active mode ignores it. The wrappers are
        /// copied into an array, so each is created once rather than on every enumeration.
        /// </summary>
        public IEnumerable<IDiagnosisErrorLogItem> GetLogItems(long? idsLargerThan = null)
        {
            var dataItems = (Mode == DiagnosisErrorLogItemMode.ActiveErrors) ? GetActiveLogItemDatas() : GetArchivedLogItemDatas(idsLargerThan);
            return dataItems.Select(a => new DiagnosisErrorLogItemWrapper(a)).ToArray();
        }

        public void ConfirmActiveSystemErrrors(Window owner)
        {
            ApplicationPanelUtilities.ResetActiveSystemErrrors(m_ApplicationGuid, owner);
        }

        #endregion

        #region Private methods

        private IEnumerable<DiagnosisErrorLogItemData> GetArchivedLogItemDatas(long? idsLargerThan = null)
        {
            try
            {
                return App.ApplicationConfigurationService.GetArchivedDiagnosisErrorLogItems(m_ApplicationGuid, idsLargerThan);
            }
            catch (Exception exception)
            {
                AppTracer.WriteLine(exception);
                // Returns an empty array rather than throwing, so callers can enumerate the result
                // without extra checks.
                return new DiagnosisErrorLogItemData[0];
            }
        }

        private IEnumerable<DiagnosisErrorLogItemData> GetActiveLogItemDatas()
        {
            try
            {
                return App.ApplicationConfigurationService.GetActiveDiagnosisErrorLogItems(m_ApplicationGuid);
            }
            catch (Exception exception)
            {
                AppTracer.WriteLine(exception);
                // Same fallback as for archived items: the error is traced and the caller gets no
                // entries.
                return new DiagnosisErrorLogItemData[0];
            }
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Application GUID passed with every service call and to ApplicationPanelUtilities.
        /// </summary>
        private readonly string m_ApplicationGuid;

        #endregion
    }

}
