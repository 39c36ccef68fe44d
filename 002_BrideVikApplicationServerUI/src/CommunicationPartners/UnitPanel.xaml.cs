/*
 * Code-behind for one unit box in the diagram. The constructor fills XAML-defined elements with
 * the unit's title, subtitle, state icon and a two-column property table, and collapses the
 * property section when there is nothing to show. Two frozen brushes are shared by every instance,
 * and UnifiedBrush picks one of them from the unit's highlight flag. Id and UnitLocation expose
 * the unit's data for connection lookup and layout.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using BrideVik.Styles;


namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    public partial class UnitPanel
    {
        private readonly CommunicationUnit m_CommunicationUnit;
        private static Brush m_UnifiedEBrush;
        private static Brush m_UnifiedELightBrush;

        /// <summary>
        /// The theme brushes are cloned before freezing, so the theme's own objects stay modifiable
        /// while these copies become immutable and can be shared by all panels without change
        /// tracking.
        /// </summary>
        static UnitPanel()
        {
            m_UnifiedEBrush = Theme.UnifiedEBrush.Clone();
            m_UnifiedEBrush.Freeze();

            m_UnifiedELightBrush = Theme.SelectedInactiveBackgroundBrush.Clone();
            m_UnifiedELightBrush.Freeze();
        }

        public Brush UnifiedBrush
        {
            get
            {
                if (m_CommunicationUnit.IsHighlighted)
                {
                    return m_UnifiedEBrush;
                }
                return m_UnifiedELightBrush;
            }
        }

        public CommunicationUnitLocation UnitLocation
        {
            get
            {
                return m_CommunicationUnit.Location;
            }
        }

        public long Id
        {
            get
            {
                return m_CommunicationUnit.Id;
            }
        }

        public UnitPanel(CommunicationUnit communicationUnit)
        {
            if (communicationUnit == null)
            {
                throw new ArgumentNullException("communicationUnit");
            }

            m_CommunicationUnit = communicationUnit;


            // Must run before named elements such as titleStackPanel are touched, because they are
            // created while the XAML loads.
            InitializeComponent();

            if (!string.IsNullOrEmpty(communicationUnit.Title))
            {
                var titleTextBlock = new TextBlock { Text = communicationUnit.Title, FontWeight = FontWeights.Bold, HorizontalAlignment = HorizontalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis, Foreground = Brushes.White};
                titleStackPanel.Children.Add(titleTextBlock);
            }
            // Title and subtitle are each optional; a long one is cut with an ellipsis instead of
            // widening the box.
            if (!string.IsNullOrEmpty(communicationUnit.SubTitle))
            {
                var subTitleTextBlock = new TextBlock { Text = communicationUnit.SubTitle, FontStyle = FontStyles.Italic, HorizontalAlignment = HorizontalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis, Foreground = Brushes.White };
                titleStackPanel.Children.Add(subTitleTextBlock);
            }


            if (communicationUnit.State != null)
            {
                stateImageBorder.Visibility = Visibility.Visible;

                // Only Up shows the okay icon; every other state type shows the error icon.
                if (communicationUnit.State.Type == CommunicationStateType.Up)
                {
                    stateImage.Source = ServerUiUtilities.OkayImageSource;
                }
                else
                {
                    stateImage.Source = ServerUiUtilities.ErrorsImageSource;
                }
            }
            else
            {
                stateImageBorder.Visibility = Visibility.Collapsed;
            }

            // The name column sizes to its widest entry and the value column takes the remaining
            // width, with one auto-height row per property even when both name and value are
            // empty.
            if (communicationUnit.Properties != null && communicationUnit.Properties.Any())
            {
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                propertiesStackPanel.Children.Add(grid);

                int index = 0;
                foreach (var communicationUnitProperty in communicationUnit.Properties)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                    if (!string.IsNullOrEmpty(communicationUnitProperty.Name))
                    {
                        var nameTextBlock = new TextBlock { Text = communicationUnitProperty.Name, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 2, 0, 0), FontWeight = FontWeights.DemiBold};
                        Grid.SetRow(nameTextBlock, index);
                        Grid.SetColumn(nameTextBlock, 0);
                        grid.Children.Add(nameTextBlock);

                        // A name without a value spans both columns, so a heading-like name uses
                        // the full width.
                        if (string.IsNullOrEmpty(communicationUnitProperty.Value))
                        {
                            Grid.SetColumnSpan(nameTextBlock, 2);
                        }
                    }
                    if (!string.IsNullOrEmpty(communicationUnitProperty.Value))
                    {
                        var valueStr = communicationUnitProperty.Value;
                        if (communicationUnitProperty.IsWithBullet)
                        {
                            // Prefixes a bullet and a thin space (U+2009).
                            valueStr = "•\u2009" + valueStr;
                        }
                        var valueTextBlock = new TextBlock { Text = valueStr, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 2, 0, 0), TextWrapping = TextWrapping.Wrap };
                        Grid.SetRow(valueTextBlock, index);
                        Grid.SetColumn(valueTextBlock, 1);

                        // A value without a name moves to column 0, spans both columns and drops
                        // its 5-unit left indent so it lines up with the names.
                        if (string.IsNullOrEmpty(communicationUnitProperty.Name))
                        {
                            Grid.SetColumnSpan(valueTextBlock, 2);
                            Grid.SetColumn(valueTextBlock, 0);
                            valueTextBlock.Margin = new Thickness(0, 2, 0, 0);
                        }

                        grid.Children.Add(valueTextBlock);
                    }

                    ++index;
                }
            }
            else
            {
                // hide properties border - only title and state remains then
                propertiesBorder.Visibility = Visibility.Collapsed;
                // With the properties section collapsed, the title border rounds all four corners
                // by 5.
                titleBorder.CornerRadius = new CornerRadius(5);
            }

        }
    }
}
