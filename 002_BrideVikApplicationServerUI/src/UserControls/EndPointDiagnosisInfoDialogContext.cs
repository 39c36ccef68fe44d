/*
 * Supplies the diagnosis dialog with the property rows for one endpoint of one application and
 * fills in their values from the application configuration service. The constructor fixes the
 * application guid and endpoint name. GetListItems yields the rows, UpdateListItemValues fetches
 * the endpoint's diagnosis data and copies values into the rows by property id, and Clear asks the
 * service to wipe that endpoint's data. Service failures in either call are traced and swallowed,
 * so the dialog sees unchanged rows or a skipped clear rather than an exception.
 */
namespace BrideVik.ApplicationServer.UI.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using BrideVik.ApplicationServer.Configuration.Interfaces;
    using BrideVik.ApplicationServer.Standard.Annotations;
    using BrideVik.ApplicationServer.Standard.Diagnosis;
    using BrideVik.DiagnosisInfo;

    internal sealed class EndPointDiagnosisInfoDialogContext : IDiagnosisInfoDialogContext
    {
        #region Fields

        private readonly string m_ApplicationGuid;

        private readonly string m_EndPointName;

        #endregion

        #region Constructors and Destructors

        public EndPointDiagnosisInfoDialogContext([NotNull] string applicationGuid, string endPointName)
        {
            // Only the application guid is checked for null; the endpoint name is stored as given
            // and also becomes DiagnosisObjectName.
            m_ApplicationGuid = applicationGuid ?? throw new ArgumentNullException(nameof(applicationGuid));
            m_EndPointName = endPointName;
            DiagnosisObjectName = endPointName;
            // The display name comes from the invariant text for the endpoint name, so it does not
            // change with the UI language.
            DisplayObjectName = TextService.UiInstance.GetInvariantText(this.DiagnosisObjectName);
        }

        #endregion

        #region Public Properties

        public IEnumerable<DiagnosisInfoPropertyListItem> GetListItems()
        {
            return EndPointDiagnosisInfoPropertyListItemProvider.GetEndPointListItems();
        }

        public string DiagnosisObjectName { get; }

        public IMultiLanguageText DisplayObjectName { get; }

        public void UpdateListItemValues(IEnumerable<DiagnosisInfoPropertyListItem> listItems)
        {
            var diagnosisData = this.GetEndPointDiagnosisDatas();
            // A failed or empty fetch returns before the loop, so every row keeps its previous
            // value.
            if (diagnosisData == null)
            {
                return;
            }

            // Null Properties are treated as an empty list, which makes every non-caption row
            // below fall into the reset branch.
            var propertyDataList = diagnosisData.Properties?.ToList() ?? new List<GeneralDiagnosisPropertyData>();

            foreach (var listItem in listItems)
            {
                // Caption rows are headings and carry no value to update.
                if (listItem.IsCaption)
                {
                    continue;
                }

                // Matching is by PropertyId only; if the data holds the same id twice, the first
                // entry wins.
                var propertyData = propertyDataList.FirstOrDefault(a => a.PropertyId == listItem.PropertyId);
                if (propertyData == null)
                {
                    // A row whose property is absent from the fetched data has both its value and
                    // its timestamp reset to null.
                    listItem.UpdateValue(null, null);
                    continue;
                }

                listItem.UpdateValue(propertyData.Value, propertyData.ModifiedOn);
            }
        }

        public void Clear()
        {
            try
            {
                // The object type enum is cast to int and passed together with the endpoint name,
                // which narrows the clear to this one endpoint.
                App.ApplicationConfigurationService.ClearDiagnosisData(this.m_ApplicationGuid, (int)DiagnosisObjectType.EndPoint, this.m_EndPointName);
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }
        }

        #endregion

        #region Methods

        private EndPointDiagnosisData GetEndPointDiagnosisDatas()
        {
            try
            {
                // Only this endpoint's name is requested, so at most one matching entry is
                // expected back.
                var diagnosis = App.ApplicationConfigurationService.GetEndPointDiagnosisDatas(this.m_ApplicationGuid, new[] { this.m_EndPointName }, false);
                // A null result from the service becomes null here rather than throwing.
                var endpointDiagnosisData = diagnosis?.FirstOrDefault();
                return endpointDiagnosisData;
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                return null;
            }
        }

        #endregion
    }
}
