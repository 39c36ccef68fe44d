/*
 * Builds the fixed row list of the endpoint diagnosis dialog: three caption rows, each followed by
 * its endpoint properties in display order. Property rows carry their enum value as an int id, a
 * localized label, an optional number format and an error flag. Caption rows carry only a
 * localized title.
 */
namespace BrideVik.ApplicationServer.UI.UserControls
{
	using System.Collections.Generic;

	using BrideVik.ApplicationServer.Standard.Diagnosis;
	using BrideVik.DiagnosisInfo;

	/// <summary>
	/// The rows of an endpoint's diagnosis dialog: connection, read and write groups, each a caption
	/// followed by the endpoint's property ids.
	/// </summary>
	internal static class EndPointDiagnosisInfoPropertyListItemProvider
	{
		public static IEnumerable<DiagnosisInfoPropertyListItem> GetEndPointListItems()
		{
			// The list order is the row order. A new property row goes under its caption here and
			// needs a UI text under the id built in CreateProperty.
			return new List<DiagnosisInfoPropertyListItem>
			{
				CreateProperty("EndPointDiagnosisInfoDialog.Group.Connection"),
				CreateProperty(EndPointPropertyIdType.CurrentConnectionState),
				CreateProperty(EndPointPropertyIdType.LastConnectTime, "0"),
				CreateProperty(EndPointPropertyIdType.MaxConnectTime, "0"),
				CreateProperty(EndPointPropertyIdType.LastDisconnectedOn),
				CreateProperty(EndPointPropertyIdType.LastConnectErrorText, isErrorItem: true),

				CreateProperty("EndPointDiagnosisInfoDialog.Group.Read"),
				CreateProperty(EndPointPropertyIdType.LastReadDataPointsCount),
				CreateProperty(EndPointPropertyIdType.LastReadTime, "0"),
				CreateProperty(EndPointPropertyIdType.MaxReadTime, "0"),
				CreateProperty(EndPointPropertyIdType.LastReadErrorText, isErrorItem: true),

				CreateProperty("EndPointDiagnosisInfoDialog.Group.Write"),
				CreateProperty(EndPointPropertyIdType.LastWriteTime, "0"),
				CreateProperty(EndPointPropertyIdType.MaxWriteTime, "0"),
				CreateProperty(EndPointPropertyIdType.LastWriteErrorText, isErrorItem: true)
			};
		}

		/// <summary>
		/// The text id is "EndPointDiagnosisInfoDialog.EndPointPropertyIdType." plus the member name.
		/// </summary>
		private static DiagnosisInfoPropertyListItem CreateProperty(EndPointPropertyIdType propertyId, string numberFormat = null, bool isErrorItem = false)
		{
			// LastReadTime gives the text id
			// "EndPointDiagnosisInfoDialog.EndPointPropertyIdType.LastReadTime". Renaming an enum
			// member therefore changes which text is looked up.
			return new DiagnosisInfoPropertyListItem((int)propertyId, TextService.GetUiText("EndPointDiagnosisInfoDialog.EndPointPropertyIdType." + propertyId), numberFormat,
				isErrorItem: isErrorItem);
		}

		private static DiagnosisInfoPropertyListItem CreateProperty(string titleTextId)
		{
			return new DiagnosisInfoPropertyListItem(TextService.GetUiText(titleTextId));
		}
	}
}
