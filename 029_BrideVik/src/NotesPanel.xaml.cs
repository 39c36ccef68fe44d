/*
 * A Grid that shows a note with an optional header, a description and an Info or Warning symbol
 * image chosen by SymbolType. Header visibility is updated once in the constructor and again on
 * every Header change, so the label always follows the current value. The symbol image is loaded
 * only after the panel has loaded: the one-time Loaded handler does the first load, and later
 * SymbolType changes reload it through the property callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BrideVik
{
    /// <summary>Panel to display notes for users.</summary>
    public partial class NotesPanel : Grid
    {
        #region DependencyProperties, Events

        /// <inheritdoc cref="SymbolType"/>
        public static readonly DependencyProperty SymbolTypeProperty = DependencyProperty.Register(
            nameof(SymbolType),
            typeof(NotesPanelSymbolType),
            typeof(NotesPanel),
            new PropertyMetadata(NotesPanelSymbolType.Info, SymbolTypePropertyChangedCallback));

        /// <summary>Type of the symbol.</summary>
        public NotesPanelSymbolType SymbolType
        {
            get => (NotesPanelSymbolType)GetValue(SymbolTypeProperty);
            set => SetValue(SymbolTypeProperty, value);
        }

        /// <summary>
        /// Before the panel has loaded, a SymbolType change, for example one set from XAML, is only
        /// stored; the Loaded handler then reads the current value, so no change is lost.
        /// </summary>
        private static void SymbolTypePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = (NotesPanel)d;
            if (panel.IsLoaded)
            {
                panel.RefreshSymbol();
            }
        }

        /// <inheritdoc cref="Header"/>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header),
            typeof(string),
            typeof(NotesPanel),
            new PropertyMetadata(default(string), HeaderPropertyChangedCallback));

        /// <summary>Header of the panel. If null/empty the header is not visible.</summary>
        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        /// <summary>
        /// Runs on every Header change and collapses the label when the new value is null or empty.
        /// </summary>
        private static void HeaderPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NotesPanel)d).UpdateHeaderVisibility();
        }

        /// <inheritdoc cref="Description"/>
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
            nameof(Description),
            typeof(string),
            typeof(NotesPanel),
            new PropertyMetadata(default(string)));

        /// <summary>Description of the panel.</summary>
        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        #endregion

        #region initialization

        /// <summary>Constructor.</summary>
        public NotesPanel()
        {
            InitializeComponent();

            // The change callback fires only when Header changes, so this call sets the initial
            // state; with the default null Header the label starts collapsed.
            UpdateHeaderVisibility();
            Loaded += NotesPanel_Loaded;
        }

        private void NotesPanel_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshSymbol();
            // Unsubscribing keeps the image from being reloaded if Loaded fires again; after the
            // first load, the SymbolType callback handles any change.
            Loaded -= NotesPanel_Loaded;
        }

        #endregion

        #region private members

        private void UpdateHeaderVisibility()
        {
            HeaderLabel.Visibility = string.IsNullOrEmpty(Header) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void RefreshSymbol()
        {
            string fileName;
            switch (SymbolType)
            {
                case NotesPanelSymbolType.Info:
                    fileName = "InfoHint.png";
                    break;
                case NotesPanelSymbolType.Warning:
                    fileName = "WarningHint.png";
                    break;
                default:
                    // Only Info and Warning have an image, so any other enum value throws here and
                    // needs its own case.
                    throw new ArgumentOutOfRangeException();
            }
            // Example: Warning gives "_SectionInfoIcons\\WarningHint.png" as the resource path.
            Image.Source = SharedControlUtilities.GetImageFromResource($"_SectionInfoIcons\\{fileName}");
        }

        #endregion
    }
}
