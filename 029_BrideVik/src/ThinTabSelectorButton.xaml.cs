using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace BrideVik
{
	/// <summary>
	/// Represents a tab button from the overview stript.
	/// </summary>
	public partial class ThinTabSelectorButton : HoverableUserControl
	{
		/// <summary>
		/// Gets the user-provided information associated with this tab button.
		/// </summary>
		public ThinTabSelectorTabButtonInfo Info
		{
			get;
		}

		/// <summary>
		/// Index of this tab button.
		/// </summary>
		public int TabButtonIndex
		{
			get;
		}
		
		/// <summary>
		/// Initializes a new instance of <see cref="ThinTabSelectorButton"/>.
		/// </summary>
		public ThinTabSelectorButton()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of <see cref="ThinTabSelectorButton"/>.
		/// </summary>
		/// <param name="info">User-provided information associated with this tab button.</param>
		public ThinTabSelectorButton(ThinTabSelectorTabButtonInfo info, int tabButtonIndex) : this()
		{
			if(info == null)
			{
				throw new ArgumentNullException(nameof(info));
			}

			TabButtonIndex = tabButtonIndex;

			Info = info;
			TextBlock.Text = info.Text;

			// The weak event manager keeps Info from holding this button alive, and the empty
			// property name matches changes to any property.
			PropertyChangedEventManager.AddHandler(Info, InfoPropertyChanged, string.Empty);
		}

		void InfoPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			RefreshAppearance();
		}

		/// <summary>
		/// Refreshes the appearance of this instance.
		/// </summary>
        public void RefreshAppearance()
		{
			ThinTabSelector selector = ThinTabSelector.FindTabSelector(this);
			// There is no selector until the button sits inside a tab strip, so nothing is styled
			// before then.
			if(selector == null)
			{
				return;
			}

			// With SelectedIndex -1 every enabled button is drawn as selected, and a disabled
			// button is never drawn as selected.
			bool isActive = Info.IsEnabled && (TabButtonIndex == selector.SelectedIndex || selector.SelectedIndex == -1);
			ThinTabButtonStyle style = isActive ? selector.SelectedButtonStyle : selector.UnselectedButtonStyle;
			ThinTabSelectorUtilities.ApplyButtonStyle(Border, TextBlock, style);
			TextBlock.Margin = style.ContentPadding;

			double highlightThickness = 0;
			if (Info.IsHighlighted)
			{
				highlightThickness = Info.HighlightThickness;
				Border.BorderBrush = Info.HighlightBrush;
			}
			else
			{
				Border.BorderBrush = null;
			}

			Border.CornerRadius = new CornerRadius(selector.TopCornerRadius, selector.TopCornerRadius, 0, 0);

			// apply margin & border thickness
			if (isActive)
			{
				Border.Margin = new Thickness(0, 0, 0, 0);
				Border.BorderThickness = new Thickness(0, highlightThickness, 0, 0);
				IsEnabled = Info.IsEnabled;
			}
			else
			{
				double shrinkBottomAmount = 0; 
				if (selector.StyleType == ThinTabSelectorStyleType.BlockSyle)
				{
					// Filled style lifts unselected tabs off the strip line by the button gap plus
					// the line thickness, so a gap of 2 and a line of 1 makes the tab 3 shorter.
					shrinkBottomAmount = selector.DistanceBetweenTabButtons + selector.HorizontalLineThickness;
				}

				Border.BorderThickness = new Thickness(0, highlightThickness, 0, 0);
				Border.Margin = new Thickness(0, 0, 0, shrinkBottomAmount);

				if (Info.IsEnabled == false)
				{
					// this instance should be bare bone if it is not enabled
					Border.Background = Brushes.Transparent;
					Border.BorderBrush = style.Background;
					// The top edge stays at least 1 thick, so a disabled tab keeps a visible
					// outline even without a highlight.
					Border.BorderThickness = new Thickness(1, Math.Max(1, highlightThickness), 1, 0);
					TextBlock.Opacity = 0.5;
				}
                else
				{
					TextBlock.Opacity = 1;
				}

				IsEnabled = Info.IsEnabled;
            }

			// The hover opacity is used only while the button is enabled.
			Border.Opacity = GetOpacity(IsEnabled ? selector.HoveringOpacity : 1.0);
		}

		// override
		protected override void OnIsHoveringChanged()
		{
			base.OnIsHoveringChanged();
			RefreshAppearance();
		}

		void TabButton_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Disabled buttons ignore clicks, so the strip never hears about them.
			if(IsEnabled)
			{
				ThinTabSelector.TabButtonClicked.Execute(this, this);
			}
		}
	}
}
