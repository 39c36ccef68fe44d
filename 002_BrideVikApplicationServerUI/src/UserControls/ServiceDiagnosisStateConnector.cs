/*
 * Base for connectors that describe one diagnosis object type of a service, with T as that type's
 * property-id enum. Derived classes supply the dialog context and a text-id prefix. The protected
 * CreateProperty overloads build the dialog's rows: caption rows from a text id or a text, and
 * value rows whose localized title is found by prefix plus member name. ShowDetailsDialog opens a
 * modal DiagnosisInfoDialog owned by the parent's window.
 */
using System;
using System.Windows;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.DiagnosisInfo;

namespace BrideVik.ApplicationServer.UI.UserControls
{
   internal abstract class ServiceDiagnosisStateConnector<T> : IServiceDiagnosisStateConnector
      where T : Enum
   {
      private readonly IMultiLanguageText m_NoneToolTipText;
      private readonly IDiagnosisInfoDialogCloseSupport m_CloseSupport;

      protected ServiceDiagnosisStateConnector([NotNull] IMultiLanguageText displayObjectName, DiagnosisObjectType diagnosisObjectType, [NotNull] IMultiLanguageText noneToolTipText,
                                               IDiagnosisInfoDialogCloseSupport closeSupport)
      {
         DiagnosisObjectType = diagnosisObjectType;
         DisplayObjectName = displayObjectName;
         // Only this argument is null-checked here; a null throws at construction time.
         m_NoneToolTipText = noneToolTipText ?? throw new ArgumentNullException(nameof(noneToolTipText));
         m_CloseSupport = closeSupport;
      }

      // IServiceDiagnosisStateConnector
      public DiagnosisObjectType DiagnosisObjectType { get; }
      public IMultiLanguageText DisplayObjectName { get; }

      /// <summary>
      /// The service's diagnosis object of this type carries the type's name.
      /// </summary>
      public string DiagnosisObjectName => DiagnosisObjectType.ToString();

      internal void ShowDetailsDialog(FrameworkElement parent)
      {
         var diagnosisInfoDialogContext = GetDiagnosisInfoDialogContext();
         // The title uses the context's display name, which can differ from this connector's own
         // DisplayObjectName.
         IMultiLanguageText title = TextService.UiInstance.GetParametrizedText("SharedControls.DiagnosisInfoDialog.Title",
                                                                                diagnosisInfoDialogContext.DisplayObjectName.Text);
         Window infoTextDialog = new DiagnosisInfoDialog(diagnosisInfoDialogContext, m_CloseSupport, title, true)
         {
            Owner = Window.GetWindow(parent)
         };
         // ShowDialog blocks until the dialog is closed.
         infoTextDialog.ShowDialog();
      }

      protected abstract IDiagnosisInfoDialogContext GetDiagnosisInfoDialogContext();

      protected abstract string PropertyIdTypeTextIdPrefix { get; }

      protected DiagnosisInfoPropertyListItem CreateProperty<TX>(TX propertyId, string numberFormat = null, string tag = null,
                                                                bool isErrorItem = false)
      {
         // TX is unconstrained: the text id uses the value's string form, e.g. the enum member
         // name, while Convert.ToInt32 turns an enum member into its underlying number, which
         // becomes the row's property id.
         string id = PropertyIdTypeTextIdPrefix + propertyId;
         return new DiagnosisInfoPropertyListItem(Convert.ToInt32(propertyId), TextService.GetUiText(id), numberFormat, false, false, isErrorItem)
         {
            Tag = tag
         };
      }

      protected static DiagnosisInfoPropertyListItem CreateProperty(string titleTextId)
         => new DiagnosisInfoPropertyListItem(TextService.GetUiText(titleTextId));

      protected static DiagnosisInfoPropertyListItem CreateProperty(IMultiLanguageText text)
         => new DiagnosisInfoPropertyListItem(text);
   }
}
