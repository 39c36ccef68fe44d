/*
 * Supplies the diagnosis info dialog with the message-system property rows and their values for
 * one application, identified by the GUID given at construction. GetListItems builds a fixed
 * layout of caption rows and value rows. UpdateListItemValues fetches the service's current
 * diagnosis data and writes a value and modification time into each value row, matching rows by
 * property id. Clear asks the configuration service to drop this object type's diagnosis data.
 * Because the connector returns itself as the dialog context, the base class's ShowDetailsDialog
 * opens a dialog driven by these methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.DiagnosisInfo;

namespace BrideVik.ApplicationServer.UI.UserControls
{
   internal sealed class MessageSystemStateConnector : ServiceDiagnosisStateConnector<MessageSystemPropertyIdType>,
                                                              IDiagnosisInfoDialogContext
   {
      /// <summary>
      /// Passed to every configuration-service call so that reads and clears apply to this
      /// application only.
      /// </summary>
      private readonly string m_ApplicationGuid;

      public MessageSystemStateConnector(string applicationGuid, IDiagnosisInfoDialogCloseSupport closeSupport)
                                          : base(TextService.GetUiText("MessageSystemStateConnector.ObjectName"),
                                                 DiagnosisObjectType.MessageSystem,
                                                 TextService.GetUiText("MessageSystemStateConnector.NoneToolTipText"),
                                                 closeSupport)
      {
         m_ApplicationGuid = applicationGuid;
      }

      public void UpdateListItemValues(IEnumerable<DiagnosisInfoPropertyListItem> listItems)
      {
         ServiceDiagnosisData serviceDiagnosisData = GetServiceDiagnosisDatas();
         // When the fetch failed or returned nothing, the method returns early and the rows keep
         // whatever values they showed before.
         if(serviceDiagnosisData == null)
         {
            return;
         }

         // A null property collection becomes an empty list, so every value row is then blanked by
         // the lookup below.
         List<GeneralDiagnosisPropertyData> items = serviceDiagnosisData.Properties?.ToList() ?? new List<GeneralDiagnosisPropertyData>();
         foreach (DiagnosisInfoPropertyListItem item in listItems)
         {
            // Caption rows are the group headings built from a text id in GetListItems and have no
            // value to update.
            if (item.IsCaption)
            {
               continue;
            }

            // If the service reports the same property id twice, only the first entry is used.
            GeneralDiagnosisPropertyData diagnosisPropertyData = items.FirstOrDefault(a => a.PropertyId == item.PropertyId);
            if(diagnosisPropertyData == null)
            {
               // A row with no matching property is cleared instead of keeping a stale value.
               item.UpdateValue(null, null);
               continue;
            }

            item.UpdateValue(diagnosisPropertyData.Value, diagnosisPropertyData.ModifiedOn);
         }
      }

      public void Clear()
      {
         try
         {
            // The object type is passed as its integer enum value, which limits the clear to
            // message-system data.
            App.ApplicationConfigurationService.ClearDiagnosisData(m_ApplicationGuid,
                                                                   (int)DiagnosisObjectType.MessageSystem,
                                                                   null);
         }
         catch (Exception exception)
         {
            // Failures are only traced, so the caller gets no signal that the clear did not
            // happen.
            AppTracer.WriteLine(exception);
         }
      }

      /// <summary>
      /// The base CreateProperty appends the enum member name to this prefix, e.g.
      /// ArchiveSaveMinTime gives
      /// "MessageSystemStateConnector.MessageSystemPropertyIdType.ArchiveSaveMinTime" as the text
      /// id.
      /// </summary>
      protected override string PropertyIdTypeTextIdPrefix =>
         "MessageSystemStateConnector.MessageSystemPropertyIdType.";

      protected override IDiagnosisInfoDialogContext GetDiagnosisInfoDialogContext() =>
         this;

      /// <summary>
      /// List order is display order. Each group is a caption followed by an error row flagged with
      /// isErrorItem, and then, except in the general group, the min, max and last time rows.
      /// </summary>
      public IEnumerable<DiagnosisInfoPropertyListItem> GetListItems()
      {
         return new List<DiagnosisInfoPropertyListItem>()
         {
            CreateProperty("MessageSystemStateConnector.Group.General"),
            CreateProperty(MessageSystemPropertyIdType.GeneralLastErrorText, numberFormat: null, tag: null, isErrorItem: true),

            CreateProperty("MessageSystemStateConnector.Group.ReadTriggers"),
            CreateProperty(MessageSystemPropertyIdType.ReadTriggerDataPointsLastErrorText, numberFormat: null, tag: null, isErrorItem: true),
            CreateProperty(MessageSystemPropertyIdType.ReadTriggerDataPointsMinTime),
            CreateProperty(MessageSystemPropertyIdType.ReadTriggerDataPointsMaxTime),
            CreateProperty(MessageSystemPropertyIdType.ReadTriggerDataPointsLastTime),

            CreateProperty("MessageSystemStateConnector.Group.ReadMessageDataPoints"),
            CreateProperty(MessageSystemPropertyIdType.ReadMessageDataPointsLastErrorText, numberFormat: null, tag: null, isErrorItem: true),
            CreateProperty(MessageSystemPropertyIdType.ReadMessageDataPointsMinTime),
            CreateProperty(MessageSystemPropertyIdType.ReadMessageDataPointsMaxTime),
            CreateProperty(MessageSystemPropertyIdType.ReadMessageDataPointsLastTime),

            CreateProperty("MessageSystemStateConnector.Group.ArchiveSave"),
            CreateProperty(MessageSystemPropertyIdType.ArchiveSaveLastErrorText, numberFormat: null, tag: null, isErrorItem: true),
            CreateProperty(MessageSystemPropertyIdType.ArchiveSaveMinTime),
            CreateProperty(MessageSystemPropertyIdType.ArchiveSaveMaxTime),
            CreateProperty(MessageSystemPropertyIdType.ArchiveSaveLastTime)
         };
      }

      private ServiceDiagnosisData GetServiceDiagnosisDatas()
      {
         try
         {
            // Asks only for the object named after the MessageSystem enum member and takes the
            // first result; a null result or an empty sequence both yield null.
            return App.ApplicationConfigurationService.GetServiceDiagnosisDatas(m_ApplicationGuid, new[] { DiagnosisObjectType.MessageSystem.ToString() }, false)?.FirstOrDefault();
         }
         catch(Exception exception)
         {
            // Exceptions become a null return, which UpdateListItemValues treats as no data.
            AppTracer.WriteLine(exception);
            return null;
         }
      }
   }
}
