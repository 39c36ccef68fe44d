/*
 * Shows an image in a Grid and attaches a borderless ToolTip whose only visible part is a rounded
 * Border holding ToolTipContent. The tooltip opens two ways: through ToolTipService after its 80
 * ms delays, and by the mouse-enter handler, which opens it itself when the pointer is still over
 * the icon after 80 ms. Mouse leave closes it at once. Just before the tooltip opens,
 * ToolTipContentRequested is raised so a host can supply or refresh the content, and the current
 * MaxToolTipWidth is then copied onto the Border.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace BrideVik
{
    public class InfoIcon : Grid
    {
        /// <summary>
        /// The offset defaults (-3 horizontal, -8 vertical) reach ToolTipService only through
        /// UpdateToolTipOffset, which runs from the constructor and after each change.
        /// </summary>
        public static readonly DependencyProperty HorizontalToolTipOffsetProperty = DependencyProperty.Register("HorizontalToolTipOffset", typeof(double), typeof(InfoIcon), new PropertyMetadata(-3d, ToolTipOffsetPropertyChangedCallback));
        public static readonly DependencyProperty VerticalToolTipOffsetProperty = DependencyProperty.Register("VerticalToolTipOffset", typeof(double), typeof(InfoIcon), new PropertyMetadata(-8d, ToolTipOffsetPropertyChangedCallback));
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(InfoIcon), new PropertyMetadata(null));
        /// <summary>
        /// This property has no change callback, so a new value reaches the Border only when the
        /// tooltip next opens.
        /// </summary>
        public static readonly DependencyProperty MaxToolTipWidthProperty = DependencyProperty.Register("MaxToolTipWidth", typeof(double), typeof(InfoIcon), new PropertyMetadata(300.0));
        /// <summary>
        /// DefaultBackground is read once here, when the type initializes, so every instance shares
        /// that single brush as its default.
        /// </summary>
        public static readonly DependencyProperty ToolTipBackgroundProperty = DependencyProperty.Register("ToolTipBackground", typeof(Brush), typeof(InfoIcon), new PropertyMetadata(DefaultBackground, ToolTipBackgroundPropertyChangedCallback));
        /// <summary>
        /// A change places the new element into the Border; null empties the tooltip.
        /// </summary>
        public static readonly DependencyProperty ToolTipContentProperty = DependencyProperty.Register("ToolTipContent", typeof(FrameworkElement), typeof(InfoIcon), new PropertyMetadata(null, PropertyChangedCallback));

        public InfoIcon()
        {
            // A transparent rather than null background makes the whole Grid hit-testable, so
            // MouseEnter and MouseLeave fire over empty areas as well as over the image.
            Background = Brushes.Transparent;
            MouseEnter += InfoIcon_MouseEnter;
            MouseLeave += InfoButton_OnMouseLeave;

            // 2,000,000 ms is about 33 minutes, so the service practically never closes the
            // tooltip by itself; MouseLeave closes it instead.
            ToolTipService.SetShowDuration(this, 2000000);
            ToolTipService.SetBetweenShowDelay(this, m_ToolTipDelayInMilliseconds);
            ToolTipService.SetInitialShowDelay(this, m_ToolTipDelayInMilliseconds);
            ToolTipService.SetShowOnDisabled(this, true);
            ToolTipService.SetPlacement(this, PlacementMode.Left);

            // Change callbacks do not run for default values, so the default offsets have to be
            // applied here explicitly.
            UpdateToolTipOffset();
            // The ToolTip itself has no visible chrome or spacing, so only the Border defined
            // below appears.
            m_ToolTip = new ToolTip
            {
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                StaysOpen = true,
            };

            m_ToolTipBorder = new Border
            {
                CornerRadius = new CornerRadius(5),
                MinWidth = 50,
                BorderBrush = Brushes.White,
                BorderThickness = new Thickness(1),
                MaxWidth = MaxToolTipWidth
            };

            // The Border is the tooltip's single child; content is swapped inside it rather than
            // on the ToolTip.
            m_ToolTip.Content = m_ToolTipBorder;
            ToolTip = m_ToolTip;

            m_Image = new Image();
            Children.Add(m_Image);

            ToolTipOpening += InfoIcon_ToolTipOpening;

            // Must run after m_ToolTipBorder is assigned, and is needed because the default
            // ToolTipBackground never triggers its callback.
            UpdateBackground();

            MouseEnter += InfoIcon_MouseEnter;
        }

        /// <summary>
        /// The binding keeps the inner Image's Source in step with this control's Source property.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            Binding binding = new Binding();
            binding.Source = this;
            binding.Path = new PropertyPath("Source");
            m_Image.SetBinding(Image.SourceProperty, binding);
        }

        /// <summary>
        /// Replaces any current tooltip content with a wrapping TextBlock inside an 8-pixel margin;
        /// a null text yields an empty TextBlock.
        /// </summary>
        public void SetToolTipTextContent(string tooltipText)
        {
            StackPanel stackPanel = new StackPanel();
            stackPanel.Children.Add(new TextBlock
            {
                Text = tooltipText,
                TextWrapping = TextWrapping.Wrap
            });

            stackPanel.Margin = new Thickness(8);
            ToolTipContent = stackPanel;
        }

        /// <summary>
        /// Handlers run first, so a MaxToolTipWidth they set (as InfoIconGroupBox does) is already
        /// applied when the next line copies it to the Border.
        /// </summary>
        private void InfoIcon_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            ToolTipContentRequested?.Invoke(this, EventArgs.Empty);
            m_ToolTipBorder.MaxWidth = MaxToolTipWidth;
        }

        /// <summary>
        /// A pass shorter than 80 ms leaves IsMouseOver false after the delay, so the tooltip stays
        /// closed.
        /// </summary>
        private async void InfoIcon_MouseEnter(object sender, MouseEventArgs e)
        {
            await Task.Delay(m_ToolTipDelayInMilliseconds);

            if (IsMouseOver)
            {
                m_ToolTip.IsOpen = true;
            }
        }

        /// <summary>
        /// StaysOpen and the long show duration mean the tooltip would otherwise remain visible
        /// after the pointer leaves.
        /// </summary>
        private void InfoButton_OnMouseLeave(object sender, MouseEventArgs e)
        {
            m_ToolTip.IsOpen = false;
        }

        public event EventHandler ToolTipContentRequested;

        /// <summary>
        /// Each read creates a new brush instance.
        /// </summary>
        public static Brush DefaultBackground => new SolidColorBrush(Color.FromRgb(255, 205, 16));

        public static Brush DefaultForeground => new SolidColorBrush(Color.FromRgb(71, 53, 17));

        public double HorizontalToolTipOffset
        {
            get
            {
                return (double) GetValue(HorizontalToolTipOffsetProperty);
            }

            set
            {
                SetValue(HorizontalToolTipOffsetProperty,value);
            }
        }

        public double VerticalToolTipOffset
        {
            get
            {
                return (double) GetValue(VerticalToolTipOffsetProperty);
            }

            set
            {
                SetValue(VerticalToolTipOffsetProperty,value);
            }
        }

        private static void ToolTipOffsetPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((InfoIcon) d).UpdateToolTipOffset();
        }

        private void UpdateToolTipOffset()
        {
            ToolTipService.SetHorizontalOffset(this, HorizontalToolTipOffset);
            ToolTipService.SetVerticalOffset(this, VerticalToolTipOffset);
        }

        public ImageSource Source
        {
            get
            {
                return (ImageSource) GetValue(SourceProperty);
            }

            set
            {
                SetValue(SourceProperty, value);
            }
        }

        public double MaxToolTipWidth
        {
            get
            {
                return (double) GetValue(MaxToolTipWidthProperty);
            }

            set
            {
                SetValue(MaxToolTipWidthProperty,value);
            }
        }

        public Brush ToolTipBackground
        {
            get
            {
                return (Brush) GetValue(ToolTipBackgroundProperty);
            }

            set
            {
                SetValue(ToolTipBackgroundProperty,value);
            }
        }

        /// <summary>
        /// Copies the new brush onto the Border through UpdateBackground.
        /// </summary>
        private static void ToolTipBackgroundPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((InfoIcon) d).UpdateBackground();
        }

        private void UpdateBackground()
        {
            m_ToolTipBorder.Background = ToolTipBackground;
        }

        [Bindable(true)]
        public FrameworkElement ToolTipContent
        {
            get
            {
                return (FrameworkElement) GetValue(ToolTipContentProperty);
            }

            set
            {
                SetValue(ToolTipContentProperty,value);
            }
        }

        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var infoIcon = (InfoIcon) d;
            infoIcon.m_ToolTipBorder.Child = infoIcon.ToolTipContent;
        }

        #region Private Programming

        /// <summary>
        /// The same 80 ms drives both ToolTipService delays and the manual delay in the mouse-enter
        /// handler.
        /// </summary>
        private const int m_ToolTipDelayInMilliseconds = 80;
        private readonly ToolTip m_ToolTip;
        private readonly Border m_ToolTipBorder;
        private Image m_Image;

        #endregion
    }
}
