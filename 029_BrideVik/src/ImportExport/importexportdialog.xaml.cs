using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BrideVik.ImportExport
{
  /// <summary>
  /// Interaktionslogik für ImportExportDialog.xaml
  /// </summary>
  public partial class ImportExportDialog : ExtendedDialogWindow
  {
    /// <summary>
    /// Null when the dialog was created without a custom options panel; SelectedCustomOptions then
    /// yields null.
    /// </summary>
    private readonly ICustomImportExportOptionsPanel m_CustomImportExportOptionsPanel;
    /// <summary>
    /// Static, so the last settings survive between dialog instances for the process lifetime, kept
    /// apart for import and export.
    /// </summary>
    private static ImportExportConfiguration m_LastImportConfiguration;
    private static ImportExportConfiguration m_LastExportConfiguration;

    public static readonly DependencyProperty StorageTitleTextProperty =
      DependencyProperty.Register(nameof(StorageTitleText), typeof(string), typeof(ImportExportDialog));

    public static readonly DependencyProperty TitleTextProperty =
      DependencyProperty.Register(nameof(TitleText), typeof(IMultiLanguageText), typeof(ImportExportDialog));

    public static readonly DependencyProperty ImportExportButtonTextProperty =
      DependencyProperty.Register(nameof(ImportExportButtonText), typeof(IMultiLanguageText), typeof(ImportExportDialog));

    public static readonly DependencyProperty UpdateOptionTextProperty =
      DependencyProperty.Register(nameof(UpdateOptionText), typeof(IMultiLanguageText), typeof(ImportExportDialog));

    /// <summary>
    /// Returns the text of the storage selection combobox.
    /// </summary>
    public string StorageTitleText
    {
      get => (string)GetValue(StorageTitleTextProperty);
      set => SetValue(StorageTitleTextProperty, value);
    }

    /// <summary>
    /// Returns the title text of the dialog.
    /// </summary>
    public IMultiLanguageText TitleText
    {
      get => (IMultiLanguageText)GetValue(TitleTextProperty);
      set => SetValue(TitleTextProperty, value);
    }

    /// <summary>
    /// Returns the title text of the import export button.
    /// </summary>
    public IMultiLanguageText ImportExportButtonText
    {
      get => (IMultiLanguageText)GetValue(ImportExportButtonTextProperty);
      set => SetValue(ImportExportButtonTextProperty, value);
    }

    /// <summary>
    /// Returns the text of the update option.
    /// </summary>
    public IMultiLanguageText UpdateOptionText
    {
      get => (IMultiLanguageText)GetValue(UpdateOptionTextProperty);
      set => SetValue(UpdateOptionTextProperty, value);
    }

    /// <summary>
    /// Returns all available storages.
    /// </summary>
    public IEnumerable<ImportExportStorageTypeEntry> AllStorages => ImportExportStorageTypeEntry.AllEntries;

    /// <summary>
    /// Returns all available formats.
    /// </summary>
    public IEnumerable<ImportExportFormatTypeEntry> AllFormats => ImportExportFormatTypeEntry.AllEntries;

    /// <summary>
    /// Returns the mode of the dialog.
    /// </summary>
    public ImportExportMode Mode { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ImportExportDialog"/> class.
    /// </summary>
    public ImportExportDialog()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Gets the configuration chosen by the user. May be null if no selection was made.
    /// </summary>
    public ImportExportConfiguration SelectedConfiguration { get; private set; }

    /// <summary>
    /// Gets the custom options chosen by the user. May be null if no selection was made or if the dialog does not provide custom options.
    /// </summary>
    public object SelectedCustomOptions => m_CustomImportExportOptionsPanel?.GetCustomOptions();

    /// <summary>
    /// Initializes a new instance of the <see cref="ImportExportDialog"/> class.
    /// </summary>
    /// <param name="mode">The mode of the dialog.</param>
    /// <param name="columnNames">The column names.</param>
    /// <param name="customOptionsPanel">The panel that provides custom options for import/export.</param>
    public ImportExportDialog(ImportExportMode mode, IEnumerable<string> columnNames, ICustomImportExportOptionsPanel customOptionsPanel = null)
    {
      if (columnNames == null)
      {
        throw new System.ArgumentNullException(nameof(columnNames));
      }

      Mode = mode;
      if (mode == ImportExportMode.Export)
      {
        TitleText = TextService.UiInstance.GetText("SharedControls.ImportExportDialog.ExportTitle");
        ImportExportButtonText = TextService.UiInstance.GetText("SharedControls.ImportExportDialog.Export");
        StorageTitleText = TextService.UiInstance.GetText("SharedControls.ImportExportDialog.ExportTarget").Text;
      }
      else
      {
        TitleText = TextService.UiInstance.GetText("SharedControls.ImportExportDialog.ImportTitle");
        ImportExportButtonText = TextService.UiInstance.GetText("SharedControls.ImportExportDialog.Import");
        StorageTitleText = TextService.UiInstance.GetText("SharedControls.ImportExportDialog.ImportSource").Text;
      }

      Title = TitleText.Text;

      m_CustomImportExportOptionsPanel = customOptionsPanel;

      // The texts above are set before InitializeComponent so the XAML bindings to them resolve on
      // first layout; named elements such as includeHeaderCheckBox exist only after this call.
      InitializeComponent();

      if (mode == ImportExportMode.Export)
      {
        TextService.GetUiText("SharedControls.ImportExportDialog.IncludeHeader").BindToProperty(includeHeaderCheckBox, ExtendedCheckBox.TextProperty);
      }
      else
      {
        TextService.GetUiText("SharedControls.ImportExportDialog.ImportWithHeader").BindToProperty(includeHeaderCheckBox, ExtendedCheckBox.TextProperty);
      }

      if (customOptionsPanel != null)
      {
        // The panel must derive from UIElement; any other implementation of the interface throws
        // InvalidCastException here.
        customOptionsPanelContainer.Children.Add((UIElement)customOptionsPanel);
        furtherImportOptionsGroupBox.Visibility = Visibility.Visible;
      }

      // Runs before any combo box has a selection, so both optional panels start collapsed and the
      // apply state is computed once.
      UpdateCsvSeparatorPanelVisibility();
      UpdateTextFilePanelVisibility();

      // Selecting index 0 raises SelectionChanged, which sets panel visibility and the apply state
      // for the first storage and format.
      storageComboBox.SelectedIndex = 0;
      formatComboBox.SelectedIndex = 0;

      foreach (string columnName in columnNames)
      {
        var column = new ExtendedDataGridTextColumn { Header = columnName };
        dataGrid.Columns.Add(column);
      }
      // SizeToHeader makes each column as wide as its name, so the grid previews the headers only.
      dataGrid.ColumnWidth = new DataGridLength(1.0, DataGridLengthUnitType.SizeToHeader);


      // Default separator; SetLastConfiguration below may replace it, so it must come first.
      separatorTextBox.Text = ";";

      // The custom option panel takes the remaining space, so the format row only takes the space it needs in this case.
      if (customOptionsPanel != null)
      {
        formatColumn.Height = GridLength.Auto;
        furtherOptionsColumn.Height = new GridLength(1, GridUnitType.Star);
      }
      else
      {
        formatColumn.Height = new GridLength(1, GridUnitType.Star);
        furtherOptionsColumn.Height = GridLength.Auto;
      }

      // Runs after the defaults so remembered settings override them; with no earlier accepted
      // dialog in this mode nothing changes.
      SetLastConfiguration();

      // We cannot validate the header information in export mode and therefore hide the info icon.
      if (mode == ImportExportMode.Export)
      {
        HeaderInfoDecorator.InfoIconVisibility = Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Restores the settings last accepted in the current mode. Entries no longer found in the
    /// lists keep the current selection.
    /// </summary>
    private void SetLastConfiguration()
    {
      var lastConfiguration = Mode == ImportExportMode.Export ? m_LastExportConfiguration : m_LastImportConfiguration;
      if (lastConfiguration != null)
      {
        var storage = AllStorages.FirstOrDefault(a => lastConfiguration.StorageType == a.Value);
        if (storage != null)
        {
          storageComboBox.SelectedItem = storage;
        }

        if (lastConfiguration.StorageType == ImportExportStorageType.TextFile)
        {
          // A non-string storage parameter makes the text box empty rather than throwing.
          fileNameTextBox.Text = lastConfiguration.StorageParameter as string;
        }

        var format = AllFormats.FirstOrDefault(a => lastConfiguration.FormatType == a.Value);
        if (format != null)
        {
          formatComboBox.SelectedItem = format;
        }

        // The separator is restored only for a text file in CSV format, since only then was it
        // meaningful when saved.
        if (lastConfiguration.StorageType == ImportExportStorageType.TextFile && lastConfiguration.FormatType == ImportExportFormatType.Csv)
        {
          separatorTextBox.Text = lastConfiguration.FormatParameter as string;
        }

        includeHeaderCheckBox.IsChecked = lastConfiguration.ContainsHeader;
      }
    }

    private void CancelButton_OnClick(object sender, RoutedEventArgs e)
    {
      Close();
    }

    /// <summary>
    /// The file name and separator are stored even when their panels are hidden; consumers must
    /// check the storage and format types before using them.
    /// </summary>
    private void ApplyButton_OnClick(object sender, RoutedEventArgs e)
    {
      // Casts assume both combo boxes have a selection, which the constructor ensures by selecting
      // index 0. An indeterminate checkbox counts as no header.
      SelectedConfiguration = new ImportExportConfiguration(((ImportExportStorageTypeEntry)storageComboBox.SelectedItem).Value, fileNameTextBox.Text, ((ImportExportFormatTypeEntry)formatComboBox.SelectedItem).Value, separatorTextBox.Text, includeHeaderCheckBox.IsChecked.GetValueOrDefault());
      if (Mode == ImportExportMode.Export)
      {
        m_LastExportConfiguration = SelectedConfiguration;
      }
      else
      {
        m_LastImportConfiguration = SelectedConfiguration;
      }

      // Setting DialogResult closes the dialog; a configuration is only remembered when the user
      // applies.
      DialogResult = true;
    }

    private void StorageComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      UpdateTextFilePanelVisibility();
    }

    private void SelectFileButton_OnClick(object sender, RoutedEventArgs e)
    {
      var filters = new Dictionary<string, string>
        {
          { "*.csv", TextService.GetUiInstanceString("SharedControls.ImportExportDialog.CsvFileFilter") }, 
          { "*.txt", TextService.GetUiInstanceString("SharedControls.ImportExportDialog.TextFileFilter") },
        };

      if (Mode == ImportExportMode.Export)
      {
        // A cancelled or empty selection leaves the current file name unchanged.
        string fileName = UIUtilities.SaveFileDialog(TextService.GetUiInstanceString("SharedControls.ImportExportDialog.SaveAsTitle"), filters, Owner, "Export", null);
        if (!string.IsNullOrEmpty(fileName))
        {
          fileNameTextBox.Text = fileName;
        }
      }
      else
      {
        string fileName = UIUtilities.ShowOpenFileDialog(TextService.GetUiInstanceString("SharedControls.ImportExportDialog.OpenTitle"), filters, null);
        if (!string.IsNullOrEmpty(fileName))
        {
          fileNameTextBox.Text = fileName;
        }
      }
    }

    private void FormatComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      UpdateCsvSeparatorPanelVisibility();
    }

    private void UpdateTextFilePanelVisibility()
    {
      var storage = storageComboBox.SelectedItem as ImportExportStorageTypeEntry;
      if (storage?.Value == ImportExportStorageType.TextFile)
      {
        textFilePanel.Visibility = Visibility.Visible;
      }
      else
      {
        textFilePanel.Visibility = Visibility.Collapsed;
      }
      UpdateApplyIsEnabled();
    }

    private void UpdateCsvSeparatorPanelVisibility()
    {
      var format = formatComboBox.SelectedItem as ImportExportFormatTypeEntry;
      if (format?.Value == ImportExportFormatType.Csv)
      {
        csvFormatPanel.Visibility = Visibility.Visible;
      }
      else
      {
        csvFormatPanel.Visibility = Visibility.Collapsed;
      }
      UpdateApplyIsEnabled();
    }

    /// <summary>
    /// The panels' Visibility is checked, so a collapsed panel never blocks Apply, while a visible
    /// one is validated even before the dialog is shown. For example, with storage other than a
    /// text file, an empty file name is accepted.
    /// </summary>
    private void UpdateApplyIsEnabled()
    {
      bool isValid = true;

      // Whitespace-only text counts as filled in, so a single space is a valid separator.
      if (textFilePanel.Visibility == Visibility.Visible && string.IsNullOrEmpty(fileNameTextBox.Text))
      {
        isValid = false;
      }
      if (csvFormatPanel.Visibility == Visibility.Visible && string.IsNullOrEmpty(separatorTextBox.Text))
      {
        isValid = false;
      }

      applyButton.IsEnabled = isValid;
    }

    private void SeparatorTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
      UpdateApplyIsEnabled();
    }

    private void FileNameTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
      UpdateApplyIsEnabled();
    }
  }
}
