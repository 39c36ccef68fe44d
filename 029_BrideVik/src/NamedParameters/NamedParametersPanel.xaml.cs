/*
 * Builds a three-column grid of labels and editors for the parameters of an INamedParameterContext
 * and keeps each row's visibility and enabled state in step with that context. Reset clears the
 * grid; CreateParameterControls then adds an optional title row for each category and one row for
 * each parameter, tagging every element it creates with its category or parameter object.
 * UpdateUiStates uses those tags to find the elements again when it applies the states the context
 * reports. Property changes on any parameter schedule one coalesced refresh through the
 * dispatcher. A one-pixel line below the last row shows only while no vertical scrollbar is
 * visible.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.Styles;

namespace BrideVik.NamedParameters
{
    /// <summary>
    /// UI element that shows a list of named parameters.
    /// </summary>
    public partial class NamedParametersPanel
    {
        /// <summary>
        /// The context currently shown; it is null after Reset(null), and UpdateUiStates then does
        /// nothing.
        /// </summary>
        private INamedParameterContext m_NamedParameterContext;
        /// <summary>
        /// The bottom line created by CreateParameterControls, or null when none was added, in
        /// which case the scroll handler does nothing.
        /// </summary>
        private Border m_LastRow;
        /// <summary>
        /// True from the moment a refresh is posted to the dispatcher until that refresh has run;
        /// UpdateUiStatesDelayed uses it to coalesce notifications.
        /// </summary>
        private bool m_IsUpdateQueued;

        /// <summary>
        /// Initializes a new instance of the <see cref="NamedParametersPanel"/> class.
        /// </summary>
        public NamedParametersPanel()
        {
            this.InitializeComponent();
            // Subscribed once, here in the constructor; the handler shows or hides the bottom line
            // as the vertical scrollbar appears and disappears.
            this.scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
        }

        /// <summary>
        /// Resets the parameter panel.
        /// </summary>
        /// <param name="namedParameterContext">The context whose parameters shall be displayed.</param>
        public void Reset(INamedParameterContext namedParameterContext)
        {
            // Children and all row and column definitions are removed, so each Reset rebuilds the
            // grid from nothing and no earlier tagged element survives.
            this.container.Children.Clear();
            this.container.ColumnDefinitions.Clear();
            this.container.RowDefinitions.Clear();
            this.m_LastRow = null;
            if (namedParameterContext != null)
            {
                // The elements must exist before the later UpdateUiStates call, which only changes
                // elements already present in the grid.
                this.CreateParameterControls(namedParameterContext.NamedParameterCategories);
                this.m_NamedParameterContext = namedParameterContext;
                foreach (INamedParameter namedParameter in GetNamedParameters(namedParameterContext.NamedParameterCategories))
                {
                    // Every parameter must implement INotifyPropertyChanged, or this cast throws.
                    // An empty property name makes the weak event manager report changes to any
                    // property.
                    PropertyChangedEventManager.AddHandler((INotifyPropertyChanged)namedParameter, (_, args) => { this.UpdateUiStatesDelayed(); }, string.Empty);
                }
                // Applies the initial states immediately instead of waiting for the first property
                // change.
                this.UpdateUiStates();
            }
            else
            {
                // With no context, the grid holds only a hint text; its Tag is null, so no state
                // update ever touches it.
                this.m_NamedParameterContext = null;
                // No parameters
                TextBlock text = new TextBlock();
                text.HorizontalAlignment = HorizontalAlignment.Left;
                text.VerticalAlignment = VerticalAlignment.Top;
                TextService.UiInstance.GetText("SharedControls.NamedParametersPanel.NoParametersAvailable").BindToProperty(text, TextBlock.TextProperty);
                text.Margin = new Thickness(5);
                this.container.Children.Add(text);
            }
        }

        /// <summary>
        /// Many property changes raised during one dispatcher turn lead to a single UpdateUiStates
        /// call. The flag is cleared only after the update, so changes raised while UpdateUiStates
        /// runs post no further refresh.
        /// </summary>
        private void UpdateUiStatesDelayed()
        {
            if (this.m_IsUpdateQueued)
            {
                return;
            }
            this.m_IsUpdateQueued = true;
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    this.UpdateUiStates();
                    this.m_IsUpdateQueued = false;
                }));
        }

        private void UpdateUiStates()
        {
            if (this.m_NamedParameterContext != null)
            {
                // States are looked up in the context by Description.Name. A title is collapsed
                // when none of its category's parameters is visible, which includes a category
                // with no parameters.
                foreach (NamedParameterCategory category in this.m_NamedParameterContext.NamedParameterCategories)
                {
                    bool hasVisibleParams = false;
                    foreach (INamedParameter namedParameter in category.NamedParameters)
                    {
                        ParameterUiState state = this.m_NamedParameterContext.GetParameterState(namedParameter.Description.Name);
                        this.UpadateParameterState(namedParameter, state);
                        if (state.IsVisible)
                        {
                            hasVisibleParams = true;
                        }
                    }
                    this.UpdateCategoryTitleVisibility(category, hasVisibleParams);
                }
            }
        }

        /// <summary>
        /// Scans every child and compares Tag by reference; in the shown code only a title border
        /// carries a category as its tag.
        /// </summary>
        private void UpdateCategoryTitleVisibility(NamedParameterCategory c, bool hasVisibles)
        {
            foreach (FrameworkElement element in this.container.Children)
            {
                if (element.Tag == c)
                {
                    element.Visibility = hasVisibles ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Both the label border and the editor carry the parameter as Tag, so they are enabled and
        /// hidden together; each call scans all children.
        /// </summary>
        private void UpadateParameterState(INamedParameter namedParameter, ParameterUiState state)
        {
            foreach (FrameworkElement element in this.container.Children)
            {
                if (element.Tag == namedParameter)
                {
                    element.IsEnabled = state.IsEnabled;
                    element.Visibility = state.IsVisible ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Column 0 holds labels and column 2 holds editors. The auto-width column 1 receives no
        /// element here, and the star column keeps editors at least 200 wide.
        /// </summary>
        private void CreateParameterControls(IEnumerable<NamedParameterCategory> categories)
        {
            this.container.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            this.container.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            this.container.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star), MinWidth = 200 });

            foreach (NamedParameterCategory category in categories)
            {
                // Add row for category
                if (category.UiCategory != null)
                {
                    this.AddCategoryRow(category);
                }
                foreach (INamedParameter namedParameter in category.NamedParameters)
                {
                    // Add row with parameter label and value element
                    this.AddLabelValueRow(namedParameter);
                }
            }

            // The bottom line is added only when at least one row exists and the panel itself
            // stretches vertically.
            if (this.container.RowDefinitions.Count > 0 && this.VerticalAlignment == VerticalAlignment.Stretch)
            {
                // Add bottom space element
                this.container.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                int rowIndex = this.container.RowDefinitions.Count - 1;
                Border spaceLine = new Border();
                spaceLine.BorderThickness = new Thickness(0,0,0,0);
                spaceLine.Height = 1;
                spaceLine.Background = Theme.CommonBorderBrush;
                spaceLine.HorizontalAlignment = HorizontalAlignment.Stretch;
                spaceLine.VerticalAlignment = VerticalAlignment.Stretch;
                Grid.SetColumn(spaceLine, 0);
                Grid.SetColumnSpan(spaceLine, 3);
                Grid.SetRow(spaceLine, rowIndex);
                this.container.Children.Add(spaceLine);

                // Kept so the scroll handler can toggle this line later.
                this.m_LastRow = spaceLine;
            }
        }

        /// <summary>
        /// Called only for categories whose UiCategory is set; the caller checks this, and the
        /// title reads its DisplayName.
        /// </summary>
        private void AddCategoryRow(NamedParameterCategory category)
        {
            // Add title row
            this.container.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            int rowIndex = this.container.RowDefinitions.Count - 1;
            Border titleBorder = new Border();
            // Every row except the first gets a one-unit top border, which draws the dividers
            // between rows without a line at the very top.
            titleBorder.BorderThickness = new Thickness(0, rowIndex != 0 ? 1 : 0, 0, 0);
            titleBorder.BorderBrush = Theme.CommonBorderBrush;
            titleBorder.HorizontalAlignment = HorizontalAlignment.Stretch;
            titleBorder.VerticalAlignment = VerticalAlignment.Stretch;

            TextBlock headerTitle = new TextBlock();
            headerTitle.TextTrimming = TextTrimming.CharacterEllipsis;
            headerTitle.HorizontalAlignment = HorizontalAlignment.Left;
            headerTitle.TextAlignment = TextAlignment.Left;
            headerTitle.VerticalAlignment = VerticalAlignment.Center;
            headerTitle.Margin = new Thickness(2, 3, 2, 3);
            headerTitle.Text = category.UiCategory.DisplayName;
            headerTitle.FontWeight = FontWeights.DemiBold;
            titleBorder.Child = headerTitle;
            // This tag lets UpdateCategoryTitleVisibility find the title again.
            titleBorder.Tag = category;

            Grid.SetColumn(titleBorder, 0);
            Grid.SetColumnSpan(titleBorder, 3);
            Grid.SetRow(titleBorder, rowIndex);

            this.container.Children.Add(titleBorder);
        }

        private void AddLabelValueRow(INamedParameter namedParameter)
        {
            this.container.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            int rowIndex = this.container.RowDefinitions.Count - 1;

            // Layout first column - label
            Border labelBorder = new Border();
            labelBorder.BorderThickness = new Thickness(0, rowIndex != 0 ? 1 : 0, 0, 0);
            labelBorder.BorderBrush = Theme.CommonBorderBrush;
            labelBorder.HorizontalAlignment = HorizontalAlignment.Stretch;
            labelBorder.VerticalAlignment = VerticalAlignment.Stretch;
            labelBorder.Background = new SolidColorBrush(Theme.Light2UnifiedEColor);

            // Parameter label
            TextBlock label = new TextBlock();
            label.TextTrimming = TextTrimming.CharacterEllipsis;
            label.HorizontalAlignment = HorizontalAlignment.Left;
            label.TextAlignment = TextAlignment.Left;
            label.VerticalAlignment = VerticalAlignment.Center;
            label.Margin = new Thickness(2, 3, 5, 3);
            label.Text = namedParameter.Description.DisplayName;

            // Parameter label within a tooltip
            if (string.IsNullOrEmpty(namedParameter.Description.DescriptionText))
            {
                // Simple case
                labelBorder.Child = label;
            }
            else
            {
                // When description text exists, the label is wrapped in an InfoDecorator that
                // shows that text as a tooltip at most 450 wide.
                InfoDecorator tooltipDecorator = new InfoDecorator();
                tooltipDecorator.MaxToolTipWidth = 450;
                tooltipDecorator.HorizontalAlignment = HorizontalAlignment.Stretch;
                tooltipDecorator.ToolTipText = namedParameter.Description.DescriptionText;
                tooltipDecorator.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                // The margin moves from the label to the decorator, and the label's own margin is
                // zeroed, so the spacing matches the plain case.
                tooltipDecorator.Margin = label.Margin;

                label.Margin = new Thickness(0);
                tooltipDecorator.Content = label;
                labelBorder.Child = tooltipDecorator;
            }

            // Tagged with the parameter so UpadateParameterState can reach this label.
            labelBorder.Tag = namedParameter;

            Grid.SetColumn(labelBorder, 0); // First column of grid
            Grid.SetRow(labelBorder, rowIndex);

            this.container.Children.Add(labelBorder);

            // Layout third column - edit control
            // Add control elements

            NamedParameterEditor editor = new NamedParameterEditor();
            editor.HorizontalAlignment = HorizontalAlignment.Stretch;
            editor.VerticalAlignment = VerticalAlignment.Stretch;
            editor.Initialize(namedParameter);
            // Uses the same top-border rule as the label, so each divider spans both cells of the
            // row.
            editor.BorderThickness = new Thickness(0, rowIndex != 0 ? 1 : 0, 0, 0);
            editor.BorderBrush = Theme.CommonBorderBrush;

            // This second tag on the same parameter ties the editor's state to the label's.
            editor.Tag = namedParameter;

            Grid.SetColumn(editor, 2);
            Grid.SetRow(editor, rowIndex);

            this.container.Children.Add(editor);
        }

        /// <summary>
        /// Yields every parameter of every category lazily, in category order.
        /// </summary>
        private static IEnumerable<INamedParameter> GetNamedParameters(IEnumerable<NamedParameterCategory> namedParameterCategories)
        {
            foreach (NamedParameterCategory category in namedParameterCategories)
            {
                foreach (INamedParameter namedParameter in category.NamedParameters)
                {
                    yield return namedParameter;
                }
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (this.m_LastRow != null)
            {
                // Hidden, unlike Collapsed, keeps the line's one-pixel row in the layout, so
                // toggling it does not change the content height.
                if (scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                {
                    // Scrolling, make space element invisible.
                    this.m_LastRow.Visibility = Visibility.Hidden;
                }
                else
                {
                    // No scrolling, make space element visible.
                    this.m_LastRow.Visibility = Visibility.Visible;
                }
            }
        }
    }
}
