/*
 * Lets the user pick a network adapter by GUID, or pick none. When the window loads it lists the
 * machine's network interfaces, puts a "not specified" row with an empty GUID first, and selects
 * the row matching the GUID given to the constructor. Only after that does it start listening for
 * selection changes. Apply turns the first row into a null SelectedAdapter; any other selected row
 * yields its GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Standard;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for SelectNetworkAdapterDialog.xaml
    /// </summary>
    public partial class SelectNetworkAdapterDialog : AppManagerDialogWindow
    {
        /// <summary>
        /// The caller reads this after DialogResult is true. It stays null when the placeholder row
        /// is applied or when no row was selected.
        /// </summary>
        public Guid? SelectedAdapter { get; private set; }

        /// <summary>
        /// The GUID to preselect; null preselects the placeholder row.
        /// </summary>
        private readonly Guid? m_CurrentAdapterGuid;

        public SelectNetworkAdapterDialog(Guid? currentAdapterGuid)
        {
            m_CurrentAdapterGuid = currentAdapterGuid;

            InitializeComponent();

            // The handler removes itself, so the list is built only once even if Loaded is raised
            // again.
            Loaded += SelectNetworkAdapterDialog_Loaded;
        }

        private void SelectNetworkAdapterDialog_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= SelectNetworkAdapterDialog_Loaded;

            var allNetworkInterfaces = default(NetworkInterface[]);

            // If enumerating interfaces fails, the error is traced and an empty array is used, so
            // the grid still shows the placeholder row.
            try
            {
                allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces().ToArray();
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
                allNetworkInterfaces = new NetworkInterface[]{};
            }

            // Every value of NetworkInterfaceType is listed, so the Where below keeps any
            // interface whose type is one of these values.
            var allowedTypes = new List<NetworkInterfaceType>((NetworkInterfaceType[])Enum.GetValues(typeof(NetworkInterfaceType)));

            // Each interface's Id is parsed as a GUID, and IsActive is true only for
            // OperationalStatus.Up.
            var availableAdapterInfos = allNetworkInterfaces
                .Where(a => allowedTypes.Contains(a.NetworkInterfaceType))
                .Select(a => new NetworkAdapterInfo
                {
                    AdapterGuid = Guid.Parse(a.Id),
                    DisplayName = a.Name,
                    Description = a.Description,
                    IsActive = a.OperationalStatus == OperationalStatus.Up,
                })
                .ToList();

            // The placeholder sits at index 0 with Guid.Empty. ApplyButton_OnClick relies on this
            // position to map index 0 to null, and ExtendedNetworkAdapterInfo gives this row no
            // yes/no text.
            availableAdapterInfos.Insert(0, new NetworkAdapterInfo
            {
                AdapterGuid = Guid.Empty,
                DisplayName = TextService.UiInstance.GetText("ServerIdentity.NotSpecified").Text,
                Description = null,
            });

            var displayNetworkAdapterInfos = availableAdapterInfos
                .Select(a => new ExtendedNetworkAdapterInfo(a))
                .ToArray();

            adaptersDataGrid.ItemsSource = displayNetworkAdapterInfos;

            NetworkAdapterInfo selectedItem = null;

            // If the GUID matches no listed adapter, FirstOrDefault gives null, so nothing is
            // selected and Apply stays disabled until the user picks a row. With no GUID, the
            // placeholder is selected.
            if (m_CurrentAdapterGuid.HasValue)
            {
                selectedItem = displayNetworkAdapterInfos.FirstOrDefault(a => a.AdapterGuid == m_CurrentAdapterGuid.Value);
            }
            else
            {
                selectedItem = displayNetworkAdapterInfos.First();
            }

            adaptersDataGrid.SelectedItem = selectedItem;
            adaptersDataGrid.Focus();

            // Subscribing after the initial selection keeps that assignment from firing the
            // handler, hence the explicit UpdateApplyButton call below.
            adaptersDataGrid.SelectionChanged += adaptersDataGrid_SelectionChanged;

            UpdateApplyButton();
        }

        private void adaptersDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateApplyButton();
        }

        /// <summary>
        /// Row type for the grid; it copies the base fields and adds a localized yes/no text for
        /// the active state.
        /// </summary>
        public class ExtendedNetworkAdapterInfo : NetworkAdapterInfo
        {
            public ExtendedNetworkAdapterInfo(NetworkAdapterInfo info)
            {
                AdapterGuid = info.AdapterGuid;
                DisplayName = info.DisplayName;
                Description = info.Description;
                IsActive = info.IsActive;

                // The placeholder row (Guid.Empty) keeps IsActiveText null.
                if(AdapterGuid != Guid.Empty)
                    IsActiveText = IsActive ? TextService.UiInstance.GetText("SelectNetworkAdapter.Yes") : TextService.UiInstance.GetText("SelectNetworkAdapter.No");
            }

            public IMultiLanguageText IsActiveText { get; set; }
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void ApplyButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (adaptersDataGrid.SelectedItem != null)
            {
                // Row 0 is the placeholder inserted on load, so selecting it means no adapter.
                if (adaptersDataGrid.SelectedIndex != 0)
                {
                    var adapterInfo = (NetworkAdapterInfo)adaptersDataGrid.SelectedItem;

                    SelectedAdapter = adapterInfo.AdapterGuid;
                }
                else
                {
                    SelectedAdapter = null;
                }
            }
            
            // With no row selected the result is still true and SelectedAdapter is left unchanged;
            // UpdateApplyButton keeps Apply disabled in that state.
            DialogResult = true;
        }

        private void UpdateApplyButton()
        {
            applyButton.IsEnabled = adaptersDataGrid.SelectedItem != null;
        }
    }
}
