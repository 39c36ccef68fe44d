using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BrideVik
{
    /// <summary>
    /// Panel mit einstellbarer Breite oder hoehe.
    /// Panels beziehen sich ueber die zugeordnete GridSplitter aufeinander.
    /// </summary>
    public class SplitterPanel : ContentControl
    {
        /// <summary>
        /// Optional key into SplitterPanelStateStorage; when null or empty the panel neither
        /// restores nor saves its expanded state and extent.
        /// </summary>
        public static readonly DependencyProperty StorageNameProperty =
            DependencyProperty.Register("StorageName", typeof(string), typeof(SplitterPanel), new PropertyMetadata(null));

        public string StorageName
        {
            get { return (string)GetValue(StorageNameProperty); }
            set { SetValue(StorageNameProperty, value); }
        }

        #region AssociatedGridSplitter
        public static readonly DependencyProperty AssociatedGridSplitterProperty =
            DependencyProperty.Register("AssociatedGridSplitter", typeof(GridSplitter), typeof(SplitterPanel),
            new PropertyMetadata(null, new PropertyChangedCallback(AssoicatedGridSplitterPropertyChangedCallback)));

        /// <summary>
        /// Der zugeordnete GridSplitter
        /// </summary>
        public GridSplitter AssociatedGridSplitter
        {
            get { return (GridSplitter)GetValue(AssociatedGridSplitterProperty); }
            set { SetValue(AssociatedGridSplitterProperty, value); }
        }

        /// <summary>
        /// Any new splitter reassignment re-runs the layout, which is a no-op until the panel is
        /// loaded and its template parts exist.
        /// </summary>
        private static void AssoicatedGridSplitterPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = (SplitterPanel)d;
            panel.RefreshLayout();
        }

        #endregion AssociatedGridSplitter

        #region CollapsedExtent

        public static readonly DependencyProperty CollapsedExtentProperty =
            DependencyProperty.Register("CollapsedExtent", typeof(double), typeof(SplitterPanel), new PropertyMetadata(26.0, new PropertyChangedCallback(PropertyChangedCallback)));

        /// <summary>
        /// Wenn die Schaltflaeche zum Einklappen des Panels betaetigt wird, so ist die Hoehe (Breite falls die Eigenschaft "Orientation" diese Einstellung besitzt) des Panels auf diesen Wert eingestellt.
        /// </summary>
        public double CollapsedExtent
        {
            get { return (double)GetValue(CollapsedExtentProperty); }
            set { SetValue(CollapsedExtentProperty, value); }
        }
        #endregion CollapsedExtent

        #region ExpandedMinExtent

        public static readonly DependencyProperty ExpandedMinExtentProperty =
            DependencyProperty.Register("ExpandedMinExtent", typeof(double), typeof(SplitterPanel), new PropertyMetadata(40.0, new PropertyChangedCallback(PropertyChangedCallback)));

        /// <summary>
        /// Minimum-Hoehe bzw. Breite wenn das Panel ausgeklappt ist.
        /// </summary>
        public double ExpandedMinExtent
        {
            get { return (double)GetValue(ExpandedMinExtentProperty); }
            set { SetValue(ExpandedMinExtentProperty, value); }
        }

        #endregion ExpandedMinExtent

        #region Title

        public static readonly DependencyProperty TitleProperty =
                DependencyProperty.Register("Title", typeof(string), typeof(SplitterPanel), new PropertyMetadata(null));

        /// <summary>
        /// Titel welcher im Titelbereich des Panels angezeigt wird.
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        #endregion Title

        #region SplitterPanelType

        public static readonly DependencyProperty SplitterPanelTypeProperty =
            DependencyProperty.Register("SplitterPanelType", typeof(SplitterPanelType), typeof(SplitterPanel),
            new PropertyMetadata(SplitterPanelType.ExpandRight,
            new PropertyChangedCallback(PropertyChangedCallback)));

        /// <summary>
        /// Typ des Panels.
        /// </summary>
        public SplitterPanelType SplitterPanelType
        {
            get { return (SplitterPanelType)GetValue(SplitterPanelTypeProperty); }
            set { SetValue(SplitterPanelTypeProperty, value); }
        }

        #endregion SplitterPanelType

        #region HeaderBar

        public static readonly DependencyProperty HeaderBarProperty = DependencyProperty.Register("HeaderBar",
            typeof(FrameworkElement), typeof(SplitterPanel),
            new PropertyMetadata(null,
                new PropertyChangedCallback(HeaderBarPropertyChangedCallback)));

        /// <summary>
        /// UI-Element welches dem Header zugeordnet wird. Dieses kann im Header weitere Steuerelemente anzeigen.
        /// </summary>
        public FrameworkElement HeaderBar
        {
            get => (FrameworkElement)GetValue(HeaderBarProperty);
            set => SetValue(HeaderBarProperty, value);
        }

        private static void HeaderBarPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SplitterPanel)d).RefreshHeaderBar();
        }

        #endregion HeaderBar

        #region IsExpanded

        /// <summary>
        /// Stores the state also for CloseButtonOnly panels, although RefreshLayout expands those
        /// regardless of this value.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register(nameof(IsExpanded), typeof(bool), typeof(SplitterPanel), new PropertyMetadata(true));

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        #endregion IsExpanded

        #region ExpandedExtent

        /// <summary>
        /// Remembered size in pixels of the expanded panel; collapsing leaves it untouched so
        /// Expand can restore it.
        /// </summary>
        public static readonly DependencyProperty ExpandedExtentProperty =
            DependencyProperty.Register(nameof(ExpandedExtent), typeof(double), typeof(SplitterPanel), new PropertyMetadata(100.0));

        public double ExpandedExtent
        {
            get => (double)GetValue(ExpandedExtentProperty);
            set => SetValue(ExpandedExtentProperty, value);
        }

        #endregion ExpandedExtent

        #region Externe Methoden

        /// <summary>
        /// Diese Funktion ClassConstructor wird automatisch aufgerufen sobald diese Klasse das erste Mal ge-instanziiert wird.
        /// </summary>
        static SplitterPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitterPanel), new FrameworkPropertyMetadata(typeof(SplitterPanel)));
        }

        /// <summary>
        /// SplitterPanel Konstruktor
        /// </summary>
        public SplitterPanel()
        {
            SizeChanged += new SizeChangedEventHandler(SplitterPanel_SizeChanged);
            Loaded += new RoutedEventHandler(SplitterPanel_Loaded);
            Unloaded += new RoutedEventHandler(SplitterPanel_Unloaded);
            IsVisibleChanged += SplitterPanel_IsVisibleChanged;
        }

        /// <summary>
        /// Visibility can change after the last layout pass, so the grid lengths are reapplied when
        /// the panel becomes visible again after loading.
        /// </summary>
        private void SplitterPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Zur Sicherheit Layout manuell nochmal nachziehen
            if (IsLoaded && m_TitleBar != null && IsVisible)
            {
                RefreshLayout();
            }
        }

        #endregion Externe Methoden

        #region Interne Methoden

        /// <summary>
        /// Shared callback for the extent and type properties: changing any of them re-runs the
        /// full layout.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = (SplitterPanel)d;
            panel.RefreshLayout();
        }

        /// <summary>
        /// Layout entsprechend den aktuellen Einstellungen neu setzen
        /// </summary>
        void RefreshLayout()
        {
            // Layout wird nur ausgefuehrt wenn bereits alle Elemente zugewiesen sind und das Objekt geladen ist
            if (!IsLoaded || AssociatedGridSplitter == null || m_ContentPresenter == null)
            {
                return;
            }

            // CloseButtonOnly panels have no collapsed form, so the layout always expands them.
            if (IsExpanded || SplitterPanelType == SplitterPanelType.CloseButtonOnly)
            {
                Expand();
            }
            else
            {
                Collapse();
            }

            UpdateTitleText();
        }

        /// <summary>
        /// Subscriptions move from the old content to the new one so that a replaced child no
        /// longer updates this panel's title or active marker.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            {
                var oldChild = (oldContent as ISplitterChild);

                if (oldChild != null)
                {
                    oldChild.IsActiveChanged -= Child_IsActiveChanged;
                    oldChild.TitleChanged -= Child_TitleChanged;
                }
            }

            base.OnContentChanged(oldContent, newContent);

            {
                // Content must implement ISplitterChild; any other non-null content fails this
                // cast.
                var child = (ISplitterChild)newContent;

                if (newContent != null)
                {
                    child.IsActiveChanged += Child_IsActiveChanged;
                    child.TitleChanged += Child_TitleChanged;
                }
            }

            RefreshLayout();
        }

        /// <summary>
        /// Splitterpanel an der zugewiesenen Position ausklappen
        /// </summary>
        public void Expand()
        {
            // Neuen angestrebten Wert fuer ExpandedExtent im gueltigen Bereich
            var maxAllowedExtent = GetMaxAllowedExpandExtent();
            // The target extent is clamped to at least 40 and at most the container limit, or
            // 10000 with no limit. Example: ExpandedExtent 500 in a 300 wide container gives 285.
            var newExpandExtent = Math.Max(40.0, Math.Min(maxAllowedExtent ?? 10000, ExpandedExtent));

            // Das Panel derart skalieren und den GridSplitter aktivieren, dass es vollstaendig angezeigt wird
            SetSplitterPanelGridLengthDefinition(newExpandExtent, ExpandedMinExtent, maxAllowedExtent);

            // IsExpanded is set before the title bar is reoriented because
            // UpdateTitleBarOrientation reads it.
            IsExpanded = true;
            UpdateTitleBarOrientation();
            AssociatedGridSplitter.IsEnabled = true;

            // Anzeige des Content-Bereichs
            if (m_ContentPresenter != null)
            {
                m_ContentPresenter.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Splitterpanel einklappen
        /// </summary>
        public void Collapse()
        {
            // Panels mit reinem Schliessen-Knopf werden nicht eingeklappt
            if (SplitterPanelType == SplitterPanelType.CloseButtonOnly)
            {
                return;
            }

            // Panel auf die eingeklappte Groesse setzen
            SetSplitterPanelGridLengthDefinition(Math.Max(10, CollapsedExtent), CollapsedExtent, null);

            IsExpanded = false;
            UpdateTitleBarOrientation();
            // The splitter is disabled so a collapsed panel cannot be dragged open without
            // toggling.
            AssociatedGridSplitter.IsEnabled = false;
            m_ContentPresenter.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Splitterpanel anzeigen
        /// </summary>
        public void Show()
        {
            // Only CloseButtonOnly panels can be shown or hidden; the other types expand and
            // collapse instead.
            if (SplitterPanelType != SplitterPanelType.CloseButtonOnly)
            {
                throw new NotSupportedException();
            }

            Visibility = Visibility.Visible;

            Expand();
        }

        /// <summary>
        /// Splitterpanel ausblenden
        /// </summary>
        public void Hide()
        {
            Visibility = Visibility.Collapsed;

            // Collapse returns at once for CloseButtonOnly, so the following call is what sets the
            // size to zero.
            Collapse();

            SetSplitterPanelGridLengthDefinition(0, CollapsedExtent, null);
        }

        /// <summary>
        /// Wenn das Splitterpanel in das Parent-Grid eingefuehrt wurde.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SplitterPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // The panel must sit directly in a Grid; the parent is kept so the handler can be
            // detached on unload, when Parent may already be gone.
            m_ParentGrid = (Grid)Parent;
            m_ParentGrid.SizeChanged += Grid_SizeChanged;
            RefreshLayout();
        }

        /// <summary>
        /// Wenn das Splitterpanel von dem Parent-Grid geloest wird.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SplitterPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            if (m_ParentGrid != null)
            {
                m_ParentGrid.SizeChanged -= Grid_SizeChanged;
                m_ParentGrid = null;
            }
        }

        /// <summary>
        /// Wenn das Parent-Grid die Groesse aendert.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Re-clamps the expanded size when the container shrinks below the stored extent.
            EnsureExpandedExtentInRange();
        }

        /// <summary>
        /// Laenge/Breite des SplitterPanels entsprechend der Einstellungen im Panel setzen.
        /// </summary>
        /// <param name="extent">Angestrebte Laenge/Breite</param>
        /// <param name="minExtent">Minimal erlaubte Laenge/Breite.</param>
        /// <param name="maxExtent">Maximal erlaubte Laenge/Breite.</param>
        private void SetSplitterPanelGridLengthDefinition(double extent, double minExtent, double? maxExtent)
        {
            var parentGrid = (Grid)Parent;

            // Panel-Wert an entsprechendes Grid-Element weitergeben
            switch (SplitterPanelType)
            {
                case SplitterPanelType.ExpandLeft:
                case SplitterPanelType.ExpandRight:
                    // Side panels resize their grid column, all others their grid row, chosen by
                    // the panel's own Grid.Column or Grid.Row.
                    var colDef = parentGrid.ColumnDefinitions[Grid.GetColumn(this)];
                    colDef.Width = new GridLength(extent, GridUnitType.Pixel);
                    colDef.MinWidth = minExtent;

                    if (maxExtent != null)
                    {
                        colDef.MaxWidth = maxExtent.Value;
                    }

                    break;

                case SplitterPanelType.ExpandTop:
                case SplitterPanelType.ExpandBottom:
                case SplitterPanelType.CloseButtonOnly:
                    var rowDef = parentGrid.RowDefinitions[Grid.GetRow(this)];
                    rowDef.Height = new GridLength(extent, GridUnitType.Pixel);
                    rowDef.MinHeight = minExtent;

                    if (maxExtent != null)
                    {
                        rowDef.MaxHeight = maxExtent.Value;
                    }
                    // Ausgeblendetes Panel mit Schliessen-Knopf vollstaendig zusammenfalten
                    if (SplitterPanelType == SplitterPanelType.CloseButtonOnly && Visibility == Visibility.Collapsed)
                    {
                        rowDef.MinHeight = 0;
                        rowDef.Height = new GridLength(0, GridUnitType.Pixel);
                    }
                    break;
            }
        }

        private GridLength GetSplitterPanelGridLength()
        {
            var parentGrid = (Grid)Parent;

            switch (SplitterPanelType)
            {
                case SplitterPanelType.ExpandLeft:
                case SplitterPanelType.ExpandRight:
                    return parentGrid.ColumnDefinitions[Grid.GetColumn(this)].Width;

                case SplitterPanelType.ExpandTop:
                case SplitterPanelType.ExpandBottom:
                case SplitterPanelType.CloseButtonOnly:
                    return parentGrid.RowDefinitions[Grid.GetRow(this)].Height;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Wird ausgefuehrt wenn das Template gesetzt wurde bzw. der Parameter "Template" gesetzt wurde.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Variable entsprechend den Werten im Template initialisieren
            m_Button = (Button)Template.FindName("PART_SplitterButton", this);
            m_Button.Click += new RoutedEventHandler(SplitterButton_Click);
            m_TitleBar = (TitleBar)Template.FindName("PART_TitleBar", this);
            m_TitleBar.MouseDoubleClick += this.M_TitleBar_MouseDoubleClick;
            m_TitleBar.MouseLeftButtonDown += this.M_TitleBar_MouseLeftButtonDown;
            m_ContentPresenter = (ContentPresenter)Template.FindName("PART_ContentPresenter", this);
            m_HeaderGrid = (Grid)Template.FindName("PART_HeaderGrid", this);

            var isExpanded = true;

            // Try to restore panel state if storage name is specified
            if (!string.IsNullOrEmpty(StorageName))
            {
                // A stored state wins over the properties set in markup; the current values only
                // serve as the default for an unknown name.
                SplitterPanelState state = SplitterPanelStateStorage.GetState(StorageName, new SplitterPanelState(IsExpanded, ExpandedExtent));

                ExpandedExtent = state.Extent;

                isExpanded = state.IsExpanded;
            }

            // Apply restored or default state
            IsExpanded = isExpanded;
            RefreshLayout();
            RefreshHeaderBar();
        }

        /// <summary>
        /// A single click on a collapsed title bar expands it, while collapsing needs a double
        /// click, so one click cannot toggle the panel twice.
        /// </summary>
        private void M_TitleBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!IsExpanded)
            {
                ToggleIsExpanded();
                e.Handled = true;
            }
        }

        private void M_TitleBar_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (IsExpanded)
            {
                ToggleIsExpanded();
                e.Handled = true;
            }
        }

        private void SplitterButton_Click(object sender, RoutedEventArgs e)
        {
            if (SplitterPanelType == SplitterPanelType.CloseButtonOnly)
            {
                Hide();
            }
            else
            {
                ToggleIsExpanded();
            }
        }

        private void ToggleIsExpanded()
        {
            if (IsExpanded)
            {
                Collapse();
            }
            else
            {
                Expand();
            }

            SaveState();
        }

        /// <summary>
        /// Wird ausgefuehrt wenn der Benutzer per GridSplitter die Groesse des SplitterPanel aenderte.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event-Parameter</param>
        private void SplitterPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!IsLoaded || m_ContentPresenter == null)
            {
                return;
            }

            // Pruefe ob Anzeige nur wegen Initialisierung aktualisiert wird
            if (e.PreviousSize == new Size(0, 0))
            {
                return;
            }

            // Ignore size changes while not visible. This will happen when deselecting navigation buttons.
            if (!IsVisible)
            {
                return;
            }

            // Wenn der Panel-Inhalt wegzuklappen ist
            if (IsExpanded)
            {
                // Schreibe die angepasste Hoehe bzw. Breite in die Variable ExpandedExtent
                double extent = GetSplitterPanelGridLength().Value;

                // Nimm nur groessere Werte an da die kleineren noch oder schon von einem Collapse-Vorgang stammen...
                if (extent > CollapsedExtent)
                {
                    ExpandedExtent = extent;
                }
            }

            SaveState();
        }

        /// <summary>
        /// Hoehe bzw. Breite des Titel-Panel setzen.
        /// </summary>
        private void UpdateTitleBarOrientation()
        {
            // Beim TitleBarHandling muss der SplitterPanelType beachtet werden
            if (SplitterPanelType == SplitterPanelType.ExpandLeft || SplitterPanelType == SplitterPanelType.ExpandRight)
            {
                // Only side panels turn their title vertical when collapsed; top and bottom panels
                // keep the header layout.
                m_TitleBar.IsVertically = !IsExpanded;

                if (!IsExpanded)
                {
                    // Titel ist links im vetikal ausgerichtet Panel
                    Grid.SetColumn(m_TitleBar, 0);
                    Grid.SetColumnSpan(m_TitleBar, 3);
                    Grid.SetRow(m_TitleBar, 0);
                    Grid.SetRowSpan(m_TitleBar, 2);
                    Grid.SetColumn(m_Button, 0);
                    Grid.SetColumnSpan(m_Button, 3);
                    Grid.SetRow(m_Button, 0);
                    Grid.SetRowSpan(m_Button, 1);

                    // Vertical-Bar soll immer den gesamten verfuegbaren Platz im Container einnehmen
                    m_TitleBar.VerticalAlignment = VerticalAlignment.Stretch;
                    m_TitleBar.HorizontalAlignment = HorizontalAlignment.Stretch;

                    if (HeaderBar != null)
                    {
                        HeaderBar.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    // Titel ist im Container horizontal ausgerichtet
                    Grid.SetColumn(m_TitleBar, 0);
                    Grid.SetColumnSpan(m_TitleBar, 1);
                    Grid.SetRow(m_TitleBar, 0);
                    Grid.SetRowSpan(m_TitleBar, 1);
                    Grid.SetColumn(m_Button, 2);
                    Grid.SetColumnSpan(m_Button, 1);
                    Grid.SetRow(m_Button, 0);
                    Grid.SetRowSpan(m_Button, 1);

                    if (HeaderBar != null)
                    {
                        HeaderBar.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        private void Child_TitleChanged(object sender, EventArgs e)
        {
            UpdateTitleText();
        }

        private void UpdateTitleText()
        {
            if (m_TitleBar == null)
            {
                return;
            }

            // A Title set by binding takes precedence and the child's title is not bound to the
            // title bar.
            var isTitleManuallySet = BindingOperations.IsDataBound(this, TitleProperty);

            if (isTitleManuallySet)
            {
                return;
            }

            // Bestimme aktuellen Titletext aus SplitterChild
            var content = Content as ISplitterChild;

            IMultiLanguageText titleText = null;

            if (content != null)
            {
                titleText = content.Title;
            }

            if (titleText == null)
            {
                BindingOperations.ClearBinding(m_TitleBar, TitleBar.TitleProperty);
            }
            else
            {
                titleText.BindToProperty(m_TitleBar, TitleBar.TitleProperty);
            }
        }

        /// <summary>
        /// Gibt sicher, dass der aktuell, gewuenschte Expand-Extent im gueltigen Bereich liegt.
        /// </summary>
        private void EnsureExpandedExtentInRange()
        {
            // Falls der SplitterPanel gar nicht angezeigt wird, dann auch nicht anpassen
            if (!this.IsVisible)
            {
                return;
            }

            // Bei zugeklapptem Panel braucht es nicht angepasst zu werden da die Einstellungen noch im internen Speicher vorliegen
            if (!IsExpanded)
            {
                return;
            }

            // Neuen angestrebten Wert fuer ExpandedExtent im gueltigen Bereich
            var maxAllowedExtent = GetMaxAllowedExpandExtent();

            // Moeglicherweise reichen die aktuellen Container nicht aus, damit ExpandedExtent den Wert annehmen kann
            if (maxAllowedExtent != null && IsExpanded && maxAllowedExtent < ExpandedExtent)
            {
                // Stelle die Breite entsprechend auf den maximalen Wert ein
                SetSplitterPanelGridLengthDefinition(maxAllowedExtent.Value, ExpandedMinExtent, maxAllowedExtent.Value);
            }
            else
            {
                // Stelle die Breite entsprechend auf den unbegrenzten Wert ein
                SetSplitterPanelGridLengthDefinition(ExpandedExtent, ExpandedMinExtent, maxAllowedExtent);
            }
        }

        /// <summary>
        /// Maximal erlaubte Ausdehnung im ausgeklappten Zustand ermitteln.
        /// </summary>
        private double? GetMaxAllowedExpandExtent()
        {
            // Auch bei einem maximalen Anzeigebereich bleibt ein TouchBuffer uebrig
            double touch_buffer = 15;

            var gridContainer = (Grid)Parent;
            // Without a visible container there is no limit, and callers fall back to their own
            // maximum.
            if (gridContainer == null || !gridContainer.IsVisible)
            {
                return null;
            }

            // Seitliche Panels sollen maximal die Breite des Containers einnehmen, abzueglich des Buffers
            if (SplitterPanelType == SplitterPanelType.ExpandLeft || SplitterPanelType == SplitterPanelType.ExpandRight)
            {
                return Math.Max(0, gridContainer.ActualWidth - touch_buffer);
            }

            // Uebrige Panels duerfen maximal die Hoehe des Containers einnehmen, abzueglich des Buffers
            return Math.Max(0, gridContainer.ActualHeight - touch_buffer);
        }

        /// <summary>
        /// Wenn der ChildActive-Status im ISplitter-Child geaendert wurde.
        /// </summary>
        private void Child_IsActiveChanged(object sender, EventArgs e)
        {
            // Changes the visibility of the ActiveStateMarker in the titlebar
            m_TitleBar.IsActive = ((ISplitterChild)Content).IsActive;
        }

        /// <summary>
        /// Speichert den aktuellen Zustand dieses Objekt wenn {StorageName} zugewiesen ist.
        /// </summary>
        private void SaveState()
        {
            if (!string.IsNullOrEmpty(StorageName))
            {
                // A CloseButtonOnly panel is always saved as expanded, since hiding it is not kept
                // as a collapsed state.
                SplitterPanelStateStorage.SaveState(StorageName, new SplitterPanelState(IsExpanded || SplitterPanelType == SplitterPanelType.CloseButtonOnly, ExpandedExtent));
            }
        }

        private void RefreshHeaderBar()
        {
            if (m_HeaderGrid == null)
            {
                return;
            }

            // Find currently assigned HeaderBar
            UIElement currentHeaderBarChild = m_HeaderGrid.Children.Count == 2 ? m_HeaderGrid.Children[1] : null;

            // Check if header bar changed
            if (currentHeaderBarChild != HeaderBar)
            {
                // Remove prior assigned Header Bar
                if (currentHeaderBarChild != null)
                {
                    m_HeaderGrid.Children.Remove(currentHeaderBarChild);
                }

                // Add it to the header area
                if (HeaderBar != null)
                {
                    Grid.SetColumn(HeaderBar, 1);
                    Grid.SetRow(HeaderBar, 0);
                    Grid.SetColumnSpan(HeaderBar, 1);
                    Grid.SetRowSpan(HeaderBar, 1);
                    HeaderBar.HorizontalAlignment = HorizontalAlignment.Right;
                    // The high Z-index keeps the extra controls above the title bar that shares
                    // the header row.
                    Panel.SetZIndex(HeaderBar, 101);
                    m_HeaderGrid.Children.Add(HeaderBar);

                    // Always hide if not expanded
                    HeaderBar.Visibility = IsExpanded ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        #endregion Interne Methoden

        #region Private Felder

        // Titelzeile des Panels
        TitleBar m_TitleBar;

        // Element welches eine Schaltflaeche zum schliessen des Panels enthaelt
        Grid m_HeaderGrid;

        // Container welcher die via DataContext bereitgestelltem Elemente einschliesst
        ContentPresenter m_ContentPresenter;

        // Klappen-Schaltflaeche
        Button m_Button;

        // Aufbewahrt den Parent-Container fuer den spaeteren Zugriff in Unloaded-Event
        Grid m_ParentGrid;

        #endregion Private Felder
    }
}
