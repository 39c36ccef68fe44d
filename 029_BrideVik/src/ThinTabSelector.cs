/*
 * Lays out a row of tab buttons above a line, with command buttons to its left and right, all
 * built from the info objects given to Tabs and CommandButtons. Button clicks come back as the two
 * routed commands bound here: a tab click changes SelectedIndex, and a command button click raises
 * CommandButtonClicked. RefreshAppearance sets the line and lets every button redraw itself. It
 * runs after each selection, tab or command button change, and once on Loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BrideVik._ThinTabSelector;

namespace BrideVik
{
    /// <summary>
    /// Thin strip of tab buttons on a horizontal line, with optional command buttons. The buttons
    /// find their selector through the element tree and take its styles.
    /// </summary>
    public class ThinTabSelector : UserControl
    {
        /// <summary>
        /// Tab buttons execute this with themselves as parameter, and the binding in the
        /// constructor reads their TabButtonIndex.
        /// </summary>
        public static readonly RoutedCommand TabButtonClicked = new RoutedCommand("TabButtonClicked", typeof(ThinTabSelector));

        /// <summary>
        /// Executed with the clicked button's ThinTabSelectorCommandButtonInfo as parameter, which
        /// the constructor's binding passes on in CommandButtonClicked.
        /// </summary>
        public static readonly RoutedCommand CommandButtonClickedCommand = new RoutedCommand("CommandButtonClicked", typeof(ThinTabSelector));

        private readonly StackPanel m_TabPanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Bottom };
        private readonly StackPanel m_LeftCommandPanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Bottom };
        private readonly StackPanel m_RightCommandPanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Bottom };
        private readonly Border m_Line = new Border();
        private int m_SelectedIndex = -1;

        public ThinTabSelector()
        {
            // With LastChildFill, the tab panel, added last, takes the space the line and the two
            // command panels leave. The line is docked first, so it spans the full width under the
            // command panels as well.
            var dock = new DockPanel { LastChildFill = true };
            DockPanel.SetDock(m_Line, Dock.Bottom);
            DockPanel.SetDock(m_RightCommandPanel, Dock.Right);
            DockPanel.SetDock(m_LeftCommandPanel, Dock.Left);
            dock.Children.Add(m_Line);
            dock.Children.Add(m_RightCommandPanel);
            dock.Children.Add(m_LeftCommandPanel);
            dock.Children.Add(m_TabPanel);
            Content = dock;

            CommandBindings.Add(new CommandBinding(TabButtonClicked, (sender, args) => SelectedIndex = ((ThinTabSelectorButton)args.Parameter).TabButtonIndex));
            CommandBindings.Add(new CommandBinding(CommandButtonClickedCommand, (sender, args) =>
                CommandButtonClicked?.Invoke(this, new ThinTabSelectorCommandButtonClickedEventArgs((ThinTabSelectorCommandButtonInfo)args.Parameter))));
            // The style and size properties refresh nothing when set, so values set before loading
            // take effect here.
            Loaded += (sender, args) => RefreshAppearance();
        }

        public event EventHandler SelectedIndexChanged;

        public event EventHandler<ThinTabSelectorCommandButtonClickedEventArgs> CommandButtonClicked;

        /// <summary>
        /// Changing this or the settings below after loading shows only with the next
        /// RefreshAppearance, selection change, or new Tabs or CommandButtons.
        /// </summary>
        public ThinTabButtonStyle SelectedButtonStyle { get; set; } = new ThinTabButtonStyle { Background = Styles.Theme.UnifiedEBrush, Foreground = Brushes.White };

        public ThinTabButtonStyle UnselectedButtonStyle { get; set; } = new ThinTabButtonStyle { Background = Styles.Theme.Light4UnifiedEColorBrush };

        public ThinTabSelectorStyleType StyleType { get; set; } = ThinTabSelectorStyleType.BottomLineStyle;

        public double TopCornerRadius { get; set; } = 3;

        public double DistanceBetweenTabButtons { get; set; } = 2;

        public double HorizontalLineThickness { get; set; } = 2;

        /// <summary>
        /// Opacity of a button while the mouse is over it.
        /// </summary>
        public double HoveringOpacity { get; set; } = 0.8;

        /// <summary>
        /// Index of the selected tab; -1 shows every enabled tab as selected.
        /// </summary>
        public int SelectedIndex
        {
            get { return m_SelectedIndex; }
            set
            {
                // Only a real change refreshes and raises SelectedIndexChanged; setting 2 while 2
                // is selected does nothing.
                if (m_SelectedIndex != value)
                {
                    m_SelectedIndex = value;
                    RefreshAppearance();
                    SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public IEnumerable<ThinTabSelectorTabButtonInfo> Tabs
        {
            // Returns a new list of the buttons' infos in display order, so changing the list
            // leaves the buttons alone.
            get { return m_TabPanel.Children.OfType<ThinTabSelectorButton>().Select(b => b.Info).ToList(); }
            set
            {
                // Every old button is dropped, and a null value leaves no tabs; SelectedIndex
                // keeps its value.
                m_TabPanel.Children.Clear();
                int index = 0;
                foreach (var info in value ?? Enumerable.Empty<ThinTabSelectorTabButtonInfo>())
                {
                    // Indices count from 0 in sequence order, matching SelectedIndex. The gap uses
                    // DistanceBetweenTabButtons as it is now, so changing it later leaves existing
                    // buttons as they are.
                    m_TabPanel.Children.Add(new ThinTabSelectorButton(info, index++) { Margin = new Thickness(0, 0, DistanceBetweenTabButtons, 0) });
                }
                RefreshAppearance();
            }
        }

        public IEnumerable<ThinTabSelectorCommandButtonInfo> CommandButtons
        {
            set
            {
                m_LeftCommandPanel.Children.Clear();
                m_RightCommandPanel.Children.Clear();
                foreach (var info in value ?? Enumerable.Empty<ThinTabSelectorCommandButtonInfo>())
                {
                    // Left goes to the left panel, and any other position type to the right one.
                    var panel = info.PositionType == ThinTabSelectorCommandButtonPositionType.Left ? m_LeftCommandPanel : m_RightCommandPanel;
                    panel.Children.Add(new ThinTabSelectorCommandButton { Info = info, Margin = new Thickness(DistanceBetweenTabButtons, 0, 0, 0) });
                }
                RefreshAppearance();
            }
        }

        public static ThinTabSelector FindTabSelector(DependencyObject element)
        {
            // The element itself when it is a selector, else the nearest ThinTabSelector above it,
            // or null.
            return element as ThinTabSelector ?? UIUtilities.FindVisualParent<ThinTabSelector>(element);
        }

        public void RefreshAppearance()
        {
            m_Line.Height = HorizontalLineThickness;
            // The line under the tabs takes the selected tab's background.
            m_Line.Background = SelectedButtonStyle.Background;
            foreach (var button in m_TabPanel.Children.OfType<ThinTabSelectorButton>())
                button.RefreshAppearance();
            foreach (var button in m_LeftCommandPanel.Children.OfType<ThinTabSelectorCommandButton>().Concat(m_RightCommandPanel.Children.OfType<ThinTabSelectorCommandButton>()))
                button.RefreshAppearance();
        }
    }
}
