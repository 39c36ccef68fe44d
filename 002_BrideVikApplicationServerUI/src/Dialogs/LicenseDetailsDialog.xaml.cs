/*
 * Shows a read-only table of a server license's details, built as a list of name/value rows and
 * rendered into a two-column grid. The constructor picks one row builder by license kind:
 * subscription first, otherwise hardware-bound or perpetual. It then puts the fully qualified
 * gateway name in bold at the top when one is set. Each builder starts with the license type, a
 * spacer row and the creation date, then adds rows for its kind. RenderRows turns each row into a
 * grid row with two text blocks, or into a thin empty row for spacers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for LicenseDetailsDialog.xaml
    /// </summary>
    public partial class LicenseDetailsDialog
    {
        /// <summary>
        /// A null license info throws before any UI is created. allUsersCount only feeds the
        /// max-users text of the subscription and hardware-bound builders; the perpetual builder
        /// ignores it.
        /// </summary>
        public LicenseDetailsDialog(ServerLicenseInfo serverLicenseInfo, int allUsersCount)
        {
            if (serverLicenseInfo == null)
                throw new ArgumentNullException(nameof(serverLicenseInfo));

            InitializeComponent();

            List<LicenseDetailRow> detailRows;

            // Subscription is checked first, so the hardware-bound flag has no effect on
            // subscription licenses.
            if (serverLicenseInfo.PeriodUsageType == LicensePeriodUsageType.Subscription)
                detailRows = GetSubscriptionRows(serverLicenseInfo, allUsersCount);
            else
            {
                if (serverLicenseInfo.IsHardwareBound)
                    detailRows = GetHardwareBoundRows(serverLicenseInfo, allUsersCount);
                else
                    detailRows = GetPerpetualRows(serverLicenseInfo);
            }

            if (!string.IsNullOrEmpty(serverLicenseInfo.FullyQualifiedGatewayName))
            {
                var fullyQualifiedNameRow = new LicenseDetailRow(
                    TextService.GetUiText("LicenseDetailsDialog.FullyQualifiedLicenseName"),
                    serverLicenseInfo.FullyQualifiedGatewayName, true);
                // Inserted at index 0 after the builder has produced its list, so it sits above
                // the license type row and is the only bold value.
                detailRows.Insert(0, fullyQualifiedNameRow);
            }

            RenderRows(detailRows);

            // The Loaded handler hides the minimize and maximize buttons once, then unsubscribes
            // itself.
            Loaded += LicenseDetailsDialog_Loaded;
        }

        private List<LicenseDetailRow> GetHardwareBoundRows(
            ServerLicenseInfo serverLicenseInfo, int allUsersCount)
        {
            var detailRows = new List<LicenseDetailRow>();

            detailRows.Add(CreateLicenseTypeRow(serverLicenseInfo));
            // A row with both name and value null is drawn by RenderRows as a 5-unit gap rather
            // than as text.
            detailRows.Add(new LicenseDetailRow());

            detailRows.Add(CreateCreatedOnRow(serverLicenseInfo));

            var usagePeriodRow = new LicenseDetailRow(TextService.GetUiText("LicenseDetailsDialog.LicenseUsagePeriod"),
                TextService.GetUiText("LicenseDetailsDialog.BoundToGatewayPcLifespan"));
            detailRows.Add(usagePeriodRow);

            var softwareUpdatesRow = new LicenseDetailRow(TextService.GetUiText("LicenseDetailsDialog.SoftwareUpdates"),
                TextService.GetUiText("LicenseDetailsDialog.Included"));
            detailRows.Add(softwareUpdatesRow);

            // The maximum is turned into a string with the current culture, while allUsersCount
            // goes to the text service as a number. For example, a maximum of 10 with 7 users
            // passes "10" and 7 as the two parameters.
            var maxUsersText = TextService.UiInstance.GetParametrizedText(
                "LicenseDetailsDialog.MaxUsersValue", serverLicenseInfo.MaxUsersCount.ToString(System.Globalization.CultureInfo.CurrentCulture), allUsersCount);
            var maxUserRow = new LicenseDetailRow(
                TextService.GetUiText("LicenseDetailsDialog.MaxUsers"),
                maxUsersText);
            detailRows.Add(maxUserRow);

            return detailRows;
        }

        private List<LicenseDetailRow> GetPerpetualRows(ServerLicenseInfo serverLicenseInfo)
        {
            var detailRows = new List<LicenseDetailRow>();

            detailRows.Add(CreateLicenseTypeRow(serverLicenseInfo));
            detailRows.Add(new LicenseDetailRow());

            detailRows.Add(CreateCreatedOnRow(serverLicenseInfo));

            var usagePeriodRow = new LicenseDetailRow(TextService.GetUiText("LicenseDetailsDialog.AppUsagePeriod"),
                TextService.GetUiText("LicenseDetailsDialog.Unlimited"));
            detailRows.Add(usagePeriodRow);

            // Only added when an expiry date is known; a null date leaves the row out.
            if (serverLicenseInfo.SoftwareUpdateSupportExpiresOn != null)
            {
                var updateSupportExpiresOn = new LicenseDetailRow(
                    TextService.GetUiText("LicenseDetailsDialog.UpdateSupportExpiresOn"),
                    serverLicenseInfo.SoftwareUpdateSupportExpiresOn.Value.ToLocalTime().ToShortDateString());
                detailRows.Add(updateSupportExpiresOn);
            }

            var maxAppUsersRow = new LicenseDetailRow(TextService.GetUiText("LicenseDetailsDialog.MaxAppUsers"),
                TextService.GetUiText("LicenseDetailsDialog.Unlimited"));
            detailRows.Add(maxAppUsersRow);

            return detailRows;
        }

        private List<LicenseDetailRow> GetSubscriptionRows(
            ServerLicenseInfo serverLicenseInfo, int allUsersCount)
        {
            var detailRows = new List<LicenseDetailRow>();

            detailRows.Add(CreateLicenseTypeRow(serverLicenseInfo));
            detailRows.Add(new LicenseDetailRow());

            detailRows.Add(CreateCreatedOnRow(serverLicenseInfo));

            if (serverLicenseInfo.ServiceExpiresOn != null)
            {
                var serviceExpiresOnRow = new LicenseDetailRow(TextService.GetUiText("LicenseDetailsDialog.ServiceExpiresOn"),
                    serverLicenseInfo.ServiceExpiresOn.Value.ToLocalTime().ToShortDateString());
                detailRows.Add(serviceExpiresOnRow);
            }

            // A maximum of zero or less leaves out the max-users row entirely, unlike the
            // hardware-bound builder, which always adds it.
            if (serverLicenseInfo.MaxUsersCount > 0)
            {
                var maxUsersText = TextService.UiInstance.GetParametrizedText(
                    "LicenseDetailsDialog.MaxUsersValue", serverLicenseInfo.MaxUsersCount.ToString(System.Globalization.CultureInfo.CurrentCulture), allUsersCount);
                var maxUserRow = new LicenseDetailRow(
                    TextService.GetUiText("LicenseDetailsDialog.MaxUsers"),
                    maxUsersText);
                detailRows.Add(maxUserRow);
            }

            // Shows Yes only when the feature type is RelayMode; any other value shows No.
            var firewallFiendlyRow = new LicenseDetailRow(TextService.GetUiText("LicenseDetailsDialog.FirewallFriendly"),
                GetYesNo(serverLicenseInfo.LicenseFeatureType == LicenseFeatureType.RelayMode));
            detailRows.Add(firewallFiendlyRow);

            return detailRows;
        }

        private LicenseDetailRow CreateLicenseTypeRow(ServerLicenseInfo serverLicenseInfo)
        {
            // The displayed name depends on the web language mapped from the current UI language
            // id, on the license name and on the usage type.
            var licenseTypeName = WebUtilities.GetLicenseTemplateName(
                WebUtilities.GetWebLanguage(TextService.UiInstance.CurrentLanguage.Id),
                serverLicenseInfo.LicenseName, true, serverLicenseInfo.LicenseUsageType, true);
            return new LicenseDetailRow(
                TextService.GetUiText("LicenseDetailsDialog.LicenseType"),
                licenseTypeName);
        }

        private IMultiLanguageText GetYesNo(bool isYes)
        {
            return isYes
                ? TextService.GetUiText("LicenseDetailsDialog.Yes")
                : TextService.GetUiText("LicenseDetailsDialog.No");
        }

        /// <summary>
        /// The creation time is converted to local time and shown as a short date in the current
        /// culture's format.
        /// </summary>
        private LicenseDetailRow CreateCreatedOnRow(ServerLicenseInfo serverLicenseInfo)
        {
            return new LicenseDetailRow(
                TextService.GetUiText("LicenseDetailsDialog.CreatedOn"),
                serverLicenseInfo.CreatedOn.ToLocalTime().ToShortDateString());
        }

        private void RenderRows(List<LicenseDetailRow> rows)
        {
            foreach (var row in rows)
            {
                // Read before the definition is added, so it is the index of the new row; a grid
                // with no row definitions gives the first row 0.
                var rowIndex = detailsGrid.RowDefinitions.Count;
                var rowDefinition = new RowDefinition();
                detailsGrid.RowDefinitions.Add(rowDefinition);

                // Only rows with both parts null count as spacers; a row missing just one part
                // still gets two text blocks.
                if (row.Value == null && row.Name == null)
                {
                    rowDefinition.Height = new GridLength(5);
                    continue;
                }

                //Name is first column
                var nameText = CreateTextBlock(row.Name, FontWeights.Normal);
                Grid.SetRow(nameText, rowIndex);
                Grid.SetColumn(nameText, 0);
                detailsGrid.Children.Add(nameText);

                //Value is second column
                var valueText = CreateTextBlock(row.Value,
                    row.UseBold ? FontWeights.Bold : FontWeights.Normal);
                // Only the value column wraps and gets the wider left margin, which separates it
                // from the name column.
                valueText.TextWrapping = TextWrapping.Wrap;
                Grid.SetRow(valueText, rowIndex);
                Grid.SetColumn(valueText, 1);
                valueText.Margin = new Thickness(10, 2, 2, 2);
                detailsGrid.Children.Add(valueText);
            }
        }

        private TextBlock CreateTextBlock(IMultiLanguageText text, FontWeight fontWeight)
        {
            var textBlock = new TextBlock();
            textBlock.HorizontalAlignment = HorizontalAlignment.Left;
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            textBlock.Margin = new Thickness(2);
            textBlock.FontWeight = fontWeight;
            // A null text becomes a single space; otherwise the text object is bound to the
            // block's Text property rather than copied in.
            if (text == null)
                textBlock.Text = " ";
            else
                text.BindToProperty(textBlock, TextBlock.TextProperty);

            return textBlock;
        }

        private void LicenseDetailsDialog_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= LicenseDetailsDialog_Loaded;

            this.HideMinimizeAndMaximizeButtons();
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog also closes it, so no Close
            // call follows.
            DialogResult = true;
        }

        private class LicenseDetailRow
        {
            public IMultiLanguageText Name { get; }
            public IMultiLanguageText Value { get; }
            public bool UseBold { get; }

            public LicenseDetailRow(IMultiLanguageText name, IMultiLanguageText value, bool useBold = false)
            {
                Name = name;
                Value = value;
                UseBold = useBold;
            }

            /// <summary>
            /// Wraps a plain string, such as a date or gateway name, as invariant text, so it fits
            /// the same IMultiLanguageText shape as the localized rows.
            /// </summary>
            public LicenseDetailRow(IMultiLanguageText name, string value, bool useBold = false)
            {
                Name = name;
                Value = TextService.UiInstance.GetInvariantText(value);
                UseBold = useBold;
            }

            /// <summary>
            /// Leaves name and value null and bold false, which makes this the spacer row.
            /// </summary>
            public LicenseDetailRow()
            {
            }
        }
    }
}
