/*
 * Shows a connection-state indicator together with a hover pop-up that is used in place of a plain
 * tooltip. On Loaded it creates a color-based or icon-based display, chosen by UseWarningIcon, and
 * inserts it into ContainerPanel. Later changes to HasErrors or ConnectionState re-render that
 * display. Mouse movement over the control builds the pop-up from ToolTipText and an optional
 * details link. Leaving the control closes the pop-up after a short delay unless the pointer has
 * moved onto it. A static field remembers the last opened pop-up, so opening one instance's pop-up
 * closes another instance's.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.UI.UserControls
{
   public partial class OnlineStatusIcon
   {
      /// <summary>
      /// Read only once, in the Loaded handler, so changing it afterwards does not swap the
      /// display.
      /// </summary>
      public static readonly DependencyProperty UseWarningIconProperty =
         DependencyProperty.Register("UseWarningIcon", typeof(bool), typeof(OnlineStatusIcon), new PropertyMetadata(false));

      /// <summary>
      /// Shares its change callback with ConnectionStateProperty; both lead to
      /// UpdateCurrentStatusDisplay.
      /// </summary>
      public static readonly DependencyProperty HasErrorsProperty =
         DependencyProperty.Register("HasErrors", typeof(bool?), typeof(OnlineStatusIcon), new PropertyMetadata(null, PropertyChangedCallback));

      public static readonly DependencyProperty ConnectionStateProperty =
         DependencyProperty.Register("ConnectionState", typeof(DiagnosisEndPointConnectionState?), typeof(OnlineStatusIcon), new PropertyMetadata(null, PropertyChangedCallback));

      public static readonly DependencyProperty ToolTipTextProperty =
         DependencyProperty.Register("ToolTipText", typeof(IMultiLanguageText), typeof(OnlineStatusIcon), new PropertyMetadata(null));

      public static readonly DependencyProperty DetailsLinkVisibilityProperty =
         DependencyProperty.Register("DetailsLinkVisibility", typeof(Visibility), typeof(OnlineStatusIcon), new PropertyMetadata(Visibility.Visible));

      public static readonly DependencyProperty AlternativeDetailsLinkTextProperty =
         DependencyProperty.Register("AlternativeDetailsLinkText", typeof(string), typeof(OnlineStatusIcon), new PropertyMetadata(null));

      /// <summary>
      /// Static, so it is shared by every instance; it is used to close another icon's pop-up when
      /// this one opens.
      /// </summary>
      private static Popup m_LastPopupToolTip;

      private IOnlineStatusDisplay m_OnlineStatusDisplay;
      private FrameworkElement m_OnlineStatusDisplayControl;
      /// <summary>
      /// True only while the details link click is handled, so that ShowPopupToolTip cannot reopen
      /// the pop-up during ShowDetailsRequest handlers.
      /// </summary>
      private bool m_IsWithShowDetails;

      public OnlineStatusIcon()
      {
         InitializeComponent();

         // ToolTipService durations and delays are given in milliseconds.
         ToolTipService.SetShowDuration(this, 2000000);
         ToolTipService.SetBetweenShowDelay(this, 80);
         ToolTipService.SetInitialShowDelay(this, 80);
         ToolTipService.SetShowOnDisabled(this, true);
         ToolTipService.SetPlacement(this, PlacementMode.Right);

         Loaded += OnlineStatusIcon_Loaded;
      }

      public event EventHandler ShowDetailsRequest;

      public bool UseWarningIcon
      {
         get => (bool)GetValue(UseWarningIconProperty);
         set => SetValue(UseWarningIconProperty, value);
      }

      public bool? HasErrors
      {
         get => (bool?)GetValue(HasErrorsProperty);
         set => SetValue(HasErrorsProperty, value);
      }

      public DiagnosisEndPointConnectionState? ConnectionState
      {
         get => (DiagnosisEndPointConnectionState?)GetValue(ConnectionStateProperty);
         set => SetValue(ConnectionStateProperty, value);
      }

      private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         OnlineStatusIcon uc = (OnlineStatusIcon)d;
         // Whenever ConnectionState holds a value, HasErrors is forced back to null, so HasErrors
         // only takes effect while ConnectionState is null. The reset re-enters this callback
         // once, and that pass finds nothing left to change.
         if(uc.ConnectionState != null)
         {
            uc.HasErrors = null;
         }
         // Before Loaded no display exists and this returns at once; the Loaded handler performs
         // the first update.
         uc.UpdateCurrentStatusDisplay();
      }

      public IMultiLanguageText ToolTipText
      {
         get => (IMultiLanguageText)GetValue(ToolTipTextProperty);
         set => SetValue(ToolTipTextProperty, value);
      }

      public Visibility DetailsLinkVisibility
      {
         get => (Visibility)GetValue(DetailsLinkVisibilityProperty);
         set => SetValue(DetailsLinkVisibilityProperty, value);
      }

      public string AlternativeDetailsLinkText
      {
         get => (string)GetValue(AlternativeDetailsLinkTextProperty);
         set => SetValue(AlternativeDetailsLinkTextProperty, value);
      }

      private void OnlineStatusIcon_Loaded(object sender, RoutedEventArgs e)
      {
         // Unsubscribing ensures the display is created and inserted only once, even if the
         // control is loaded again.
         Loaded -= OnlineStatusIcon_Loaded;

         // The cast gives both branches of the conditional a common type.
         m_OnlineStatusDisplay = !UseWarningIcon ? new ColorStatusDisplay() : (IOnlineStatusDisplay) new IconStatusDisplay();
         m_OnlineStatusDisplayControl = (FrameworkElement)m_OnlineStatusDisplay;

         // Index 0 places the status display ahead of the panel's other children.
         ContainerPanel.Children.Insert(0, m_OnlineStatusDisplayControl);
         UpdateCurrentStatusDisplay();
      }

      private void UpdateCurrentStatusDisplay()
      {
         if (m_OnlineStatusDisplay == null)
         {
            return;
         }

         DiagnosisEndPointConnectionState? state = ConnectionState;
         // HasErrors wins when set: true gives ConnectionError, false gives Connected. When both
         // are null, null is passed on to the display.
         if (HasErrors != null)
         {
            state = HasErrors == true ? DiagnosisEndPointConnectionState.ConnectionError : DiagnosisEndPointConnectionState.Connected;
         }

         m_OnlineStatusDisplay.UpdateCurrentStatus(state);
      }

      private FrameworkElement CreateToolTipContent()
      {
         // Without text there is no content, and ShowPopupToolTip then leaves the pop-up closed.
         if (ToolTipText == null)
         {
            return null;
         }

         Border border = new Border
         {
            CornerRadius = new CornerRadius(5),
            MinWidth = 50,
            BorderBrush = Brushes.White,
            BorderThickness = new Thickness(1),
            MaxWidth = 400,
            Background = InfoIcon.DefaultBackground
         };

         StackPanel stackPanel = new StackPanel();
         stackPanel.Children.Add(new TextBlock
         {
            Text = ToolTipText.Text,
            Foreground = InfoIcon.DefaultForeground,
            TextWrapping = TextWrapping.Wrap
         });

         // Only Visible adds the link; both Hidden and Collapsed omit it.
         if (DetailsLinkVisibility == Visibility.Visible)
         {
            stackPanel.Children.Add(CreateShowDetails());
         }

         stackPanel.Margin = new Thickness(8);
         border.Child = stackPanel;

         return border;
      }

      private UIElement CreateShowDetails()
      {
         OpenLink openLink = new OpenLink();
         // Null or empty alternative text falls back to the localized "Application.ShowDetails"
         // text.
         openLink.LinkText = string.IsNullOrEmpty(AlternativeDetailsLinkText)
                                ? TextService.GetUiText("Application.ShowDetails").Text
                                : AlternativeDetailsLinkText;
         openLink.HorizontalAlignment = HorizontalAlignment.Left;
         openLink.Margin = new Thickness(0.0, 12, 0.0, 0.0);
         openLink.LinkClicked += OpenLinkClickedHandler;
         return openLink;
      }

      private void OpenLinkClickedHandler(object sender, RoutedEventArgs e)
      {
         // The flag is set before the pop-up closes and the event is raised, and cleared
         // afterwards, so mouse events raised in between cannot reopen it.
         m_IsWithShowDetails = true;
         PopupToolTip.IsOpen = false;
         ShowDetailsRequest?.Invoke(this, EventArgs.Empty);
         m_IsWithShowDetails = false;
      }

      private void OnlineStateIcon_OnMouseEnter(object sender, MouseEventArgs e)
      {
         ShowPopupToolTip();
      }

      private void ShowPopupToolTip()
      {
         // Closes a different instance's pop-up that is still open, so only one is visible at a
         // time.
         if (m_LastPopupToolTip != null && m_LastPopupToolTip.IsOpen && m_LastPopupToolTip != PopupToolTip)
         {
            m_LastPopupToolTip.IsOpen = false;
            m_LastPopupToolTip = null;
         }

         // While the pop-up is already open it is left as is, so content is not rebuilt on every
         // mouse move.
         if (m_IsWithShowDetails || PopupToolTip.IsOpen)
         {
            return;
         }

         // Requires the pointer to be over the control or its pop-up, so a late mouse event does
         // not open it elsewhere.
         if (!IsMouseOver && !PopupToolTip.IsMouseOver)
         {
            return;
         }

         FrameworkElement tooltipContent = CreateToolTipContent();
         PopupToolTip.Child = tooltipContent;
         // The pop-up opens only when content was built, and only then is it remembered as the
         // last open one.
         PopupToolTip.IsOpen = (tooltipContent != null);
         if (PopupToolTip.IsOpen)
         {
            m_LastPopupToolTip = PopupToolTip;
         }
      }

      private void OnlineStateIcon_OnMouseLeave(object sender, MouseEventArgs e)
      {
         HideIfOutsideDelayed();
      }

      private void PopupToolTip_OnMouseLeave(object sender, MouseEventArgs e)
      {
         if(PopupToolTip.IsOpen)
         {
            PopupToolTip.IsOpen = false;
         }
      }

      /// <summary>
      /// The 200 ms delay gives the pointer time to cross from the icon onto the pop-up. Only the
      /// status display element, not the whole control, counts as over the icon.
      /// </summary>
      private async void HideIfOutsideDelayed()
      {
         if (!PopupToolTip.IsOpen)
         {
            return;
         }

         await System.Threading.Tasks.Task.Delay(200);

         if (!m_OnlineStatusDisplayControl.IsMouseOver && !IsMouseOverPopup())
         {
            PopupToolTip.IsOpen = false;
         }
      }

      /// <summary>
      /// Hit-tests by geometry: the pointer position relative to the child's top-left corner must
      /// fall inside its actual size, e.g. (10, -3) is outside because y is negative.
      /// </summary>
      private bool IsMouseOverPopup()
      {
         if (PopupToolTip.Child == null)
         {
            return false;
         }
         Point point = Mouse.GetPosition(PopupToolTip.Child);
         FrameworkElement element = (FrameworkElement)PopupToolTip.Child;
         Rect rect = new Rect(0, 0, element.ActualWidth, element.ActualHeight);
         if (rect.Contains(point))
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// Moving over the icon reopens the pop-up if it was closed while the pointer stayed on the
      /// control.
      /// </summary>
      private void OnlineStateIcon_OnMouseMove(object sender, MouseEventArgs e)
      {
         ShowPopupToolTip();
      }
   }
}
