using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BrideVik
{
    public partial class ThinTabSelectorCommandButton : HoverableUserControl
    {
        private ThinTabSelectorCommandButtonInfo m_Info;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ThinTabSelectorCommandButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only a value different from the current one restyles the button; setting the same value
        /// again does nothing.
        /// </summary>
        public ThinTabSelectorCommandButtonInfo Info
        {
            get
            {
                return m_Info;
            }
            set
            {
                if (value != m_Info)
                {
                    m_Info = value;
                    RefreshAppearance();
                }
            }
        }

        /// <summary>
        /// Restyles from Info and the hosting strip's styles. Without a hosting ThinTabSelector it
        /// returns with nothing changed.
        /// </summary>
        public void RefreshAppearance()
        {
            //
            // We need to know who our parent is so we can know the chosen styles
            //
            ThinTabSelector parent = ThinTabSelector.FindTabSelector(this);

            if (parent == null)
                return;

            //
            // Get the appearance values copied out
            //
            bool _isChecked = false;
            object _content = null;
            bool _isEnabled = false;
            // A null Info styles as an unchecked, disabled tab with no content.
            if (Info != null)
            {
                _isChecked = Info.IsChecked;
                _content = Info.Content;
                _isEnabled = Info.IsEnabled;
            }

            ThinTabButtonStyle effectiveStyle = _isChecked ? parent.SelectedButtonStyle : parent.UnselectedButtonStyle;

            ContentPresenter.Content = _content;

            ContentPresenter.Margin = effectiveStyle.ContentPadding;

            this.Foreground = effectiveStyle.Foreground;
            this.FontSize = effectiveStyle.FontSize;
            this.FontWeight = effectiveStyle.IsBold ? FontWeights.Bold : FontWeights.Normal;
            this.FontStyle = effectiveStyle.IsItalic ? FontStyles.Italic : FontStyles.Normal;

            // Set appearance component properties
            Border.CornerRadius = new CornerRadius(parent.TopCornerRadius, parent.TopCornerRadius, 0, 0);
            Border.Background = effectiveStyle.Background;

            //
            // Margins
            //
            if (_isChecked)
            {
                // the checked tab goes out all the way out to the left and right edges of its host
                // so that it looks like the other tabs have a rounded portion and it has a square
                // portion for their mating.
                Border.Margin = new Thickness(0, 0, 0, 0);
            }
            else
            {
                // the unchecked tab need margins so that it has a square portion for its mating.
                Border.Margin = new Thickness(0, 0, 0, parent.DistanceBetweenTabButtons + parent.HorizontalLineThickness);
            }

            //
            // colors and opacity
            //
            if (!_isEnabled)
            {
                // Disabled buttons dim only their content to half; Border.Opacity is set only on
                // the enabled path.
                IsEnabled = false;
                ContentPresenter.Opacity = .5;
            }
            else
            {
                IsEnabled = true;
                ContentPresenter.Opacity = 1d;
                Border.Opacity = GetOpacity(parent.HoveringOpacity);
            }
        }

        /// <summary>
        /// Border opacity depends on hover state, so every hover change reruns the full restyle.
        /// </summary>
        protected override void OnIsHoveringChanged()
        {
            base.OnIsHoveringChanged();

            RefreshAppearance();
        }

        /// <summary>
        /// Desired height is always zero, so only the width of the content drives the host's
        /// layout.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(base.MeasureOverride(constraint).Width, 0);
        }

        private void TabButton_OnMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicks on a disabled button are ignored; the command receives Info as its parameter.
            if (IsEnabled)
                ThinTabSelector.CommandButtonClickedCommand.Execute(Info, this);
        }
    }
}
