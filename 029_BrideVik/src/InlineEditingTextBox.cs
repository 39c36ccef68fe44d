/*
 * A borderless editor for a view model's EditableDisplayName, shown in place of a TextBlock whose
 * font, padding, margin and alignment it copies through one-way bindings. Visibility drives its
 * lifecycle. Becoming visible focuses it, selects all text, remembers that text for Escape, adds a
 * frame adorner and watches the host window's mouse presses; becoming hidden removes the adorner
 * and the subscription. Enter or a press outside the box pushes the text to the view model. Enter,
 * Escape, outside presses and focus loss end editing by clearing IsInEditMode. Keyboard focus goes
 * back to the element focused when the box was constructed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace BrideVik
{
    public class InlineEditingTextBox : TextBox
    {
        private readonly IInlineEditableViewModel m_InlineEditableViewModel;
        private Window m_AdvisedWindow;
        private readonly TextBlock m_AssociatedTextBlock;
        private string m_OldText;
        private InlineEditingTextBoxAdorner m_Adorner;
        private AdornerLayer m_AdornerLayer;
        /// <summary>
        /// Held so Enter and outside clicks can push the text immediately; by default a TextBox
        /// text binding updates its source only on lost focus.
        /// </summary>
        private System.Windows.Data.BindingExpressionBase m_TextBindingExpression;
        /// <summary>
        /// Element focused at construction, restored after Enter, Escape, or focus ending up on no
        /// element.
        /// </summary>
        private readonly IInputElement m_PreviousFocusedElement;


        public InlineEditingTextBox(TextBlock associatedTextBlock, IInlineEditableViewModel viewModel)
        {
            m_InlineEditableViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            m_AssociatedTextBlock = associatedTextBlock ?? throw new ArgumentNullException(nameof(associatedTextBlock));

            BindWithTextBlock();
            // Captured before this box can take focus, so it records the control active before
            // editing began.
            m_PreviousFocusedElement = Keyboard.FocusedElement;

            KeyDown += InPlaceEditingTextBox_KeyDown;
            IsVisibleChanged += InPlaceEditingTextBox_IsVisibleChanged;
            LostFocus += InPlaceEditingTextBox_LostFocus;

            // Starting hidden means the first switch to visible raises IsVisibleChanged, which
            // runs the focus, selection and adorner setup.
            Visibility = Visibility.Hidden;
            Foreground = Brushes.Black;
            Background = Brushes.White;
            BorderThickness = new Thickness(0);
            IsVisibleChanged += InlineEditingTextBox_IsVisibleChanged;
            SelectionBrush = Styles.Theme.TextBoxSelectionBackgroundBrush;


            m_InlineEditableViewModel = viewModel;
            SetTextBindingExtension();
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);

            // Workaround for the case the focus want to be lost when colicking another modal window. In this case, ay focus should cancel in place editing.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Checked on the dispatcher after the focus change settles. Focus is sent back
                // only when no element of the application holds keyboard focus.
                if (Keyboard.FocusedElement == null) 
                {
                    ResetFocusToPreviousControl();
                }
            }));
        }

        private void SetTextBindingExtension()
        {
            var textBinding = new Binding
            {
                Source = m_InlineEditableViewModel,
                Path = new PropertyPath("EditableDisplayName"),
                Mode = BindingMode.TwoWay
            };
            // The returned expression is kept for explicit UpdateSource calls.
            m_TextBindingExpression = SetBinding(TextBox.TextProperty, textBinding);
        }

        private void InlineEditingTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // One adorner per visible period; it is cleared on hide, so showing again creates
                // a new one.
                if (m_Adorner == null)
                {
                    m_Adorner = new InlineEditingTextBoxAdorner(this);
                    // GetAdornerLayer returns null when no ancestor provides a layer. The adorner
                    // is then created but never displayed.
                    m_AdornerLayer = AdornerLayer.GetAdornerLayer(this);
                    m_AdornerLayer?.Add(m_Adorner);
                }

                m_AdvisedWindow = Window.GetWindow(this);
                if (m_AdvisedWindow != null)
                {
                    // The whole window's preview mouse presses are watched so that clicks outside
                    // the box can be detected.
                    m_AdvisedWindow.PreviewMouseDown += M_AdvisedWindow_PreviewMouseDown;
                }
            }
            else
            {
                if (m_Adorner != null)
                {
                    try
                    {
                        // A failed removal is only traced; the fields are cleared regardless so
                        // the next show starts fresh.
                        m_AdornerLayer?.Remove(m_Adorner);
                    }
                    catch (Exception ex)
                    {
                        AppTracer.WriteLine(ex);
                    }
                    m_Adorner = null;
                    m_AdornerLayer = null;
                }

                if (m_AdvisedWindow != null)
                {
                    m_AdvisedWindow.PreviewMouseDown -= M_AdvisedWindow_PreviewMouseDown;
                    m_AdvisedWindow = null;
                }
            }
        }

        private void InPlaceEditingTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                Focus();
                SelectAll();
                // Snapshot restored by Escape.
                m_OldText = Text;
            }
        }

        private void InPlaceEditingTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The text is committed before edit mode ends, so the view model sees the new
                // name.
                m_TextBindingExpression?.UpdateSource();

                if (m_InlineEditableViewModel != null)
                {
                    m_InlineEditableViewModel.IsInEditMode = false;

                    ResetFocusToPreviousControl();
                }
            }

            if (e.Key == Key.Escape)
            {
                ((TextBox)sender).Text = m_OldText;

                if (m_InlineEditableViewModel != null)
                {
                    // Escape ends editing without an explicit UpdateSource, unlike Enter.
                    m_InlineEditableViewModel.IsInEditMode = false;

                    ResetFocusToPreviousControl();
                }
            }
        }

        private void ResetFocusToPreviousControl()
        {
            if (m_PreviousFocusedElement != null)
            {
                try
                {
                    Keyboard.Focus(m_PreviousFocusedElement);
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                }
            }
        }

        private void InPlaceEditingTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // A box detached from the tree leaves edit mode untouched when it loses focus.
            if (Parent == null)
            {
                return;
            }
            if (m_InlineEditableViewModel != null)
            {
                // Focus loss ends editing; this handler does not push the text itself.
                m_InlineEditableViewModel.IsInEditMode = false;
            }
        }

        private void BindWithTextBlock()
        {
            if (m_AssociatedTextBlock != null)
            {
                // Each call binds a TextBlock property one way onto the matching TextBox property,
                // so later changes to the TextBlock carry over.
                AssignProperty(TextBlock.PaddingProperty, PaddingProperty);
                AssignProperty(TextBlock.FontSizeProperty, FontSizeProperty);
                AssignProperty(TextBlock.FontFamilyProperty, FontFamilyProperty);
                AssignProperty(TextBlock.FontStyleProperty, FontStyleProperty);
                AssignProperty(TextBlock.FontWeightProperty, FontWeightProperty);
                AssignProperty(TextBlock.PaddingProperty, PaddingProperty);
                // Margin and the alignments belong to FrameworkElement, so the same property is
                // used on both sides.
                AssignProperty(MarginProperty, MarginProperty);
                AssignProperty(HorizontalAlignmentProperty, HorizontalAlignmentProperty);
                AssignProperty(VerticalAlignmentProperty, VerticalAlignmentProperty);
                AssignProperty(TextBlock.TextAlignmentProperty, TextAlignmentProperty);
            }
        }

        private void AssignProperty(DependencyProperty sourceProperty, DependencyProperty targetProperty)
        {
            var binding = new Binding
            {
                Source = m_AssociatedTextBlock,
                Mode = BindingMode.OneWay,
                Path = new PropertyPath(sourceProperty)
            };
            SetBinding(targetProperty, binding);
        }

        private void M_AdvisedWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (m_InlineEditableViewModel != null)
            {
                var point = e.GetPosition(this);
                // A null hit test means the press landed outside the box. Presses inside keep
                // editing on.
                var result = VisualTreeHelper.HitTest(this, point);
                if (result == null)
                {
                    m_TextBindingExpression?.UpdateSource();

                    m_InlineEditableViewModel.IsInEditMode = false;
                }
            }
        }
    }
}
