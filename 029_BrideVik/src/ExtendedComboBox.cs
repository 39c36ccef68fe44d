/*
 * Extends the combo box with two string paths that, when set, replace the item template with a
 * TextBlock built in code for each item: one path binds the text and the other optionally binds
 * the font family. Both property callbacks run the same rebuild, which reads the current value of
 * both paths, so the paths can be set in either order. While the list is closed, mouse wheel input
 * is passed on to the parent.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrideVik
{
    public class ExtendedComboBox : ComboBox
    {
        public static readonly DependencyProperty FontFamilyMemberPathProperty =
            DependencyProperty.Register(
                "FontFamilyMemberPath",
                typeof(string),
                typeof(ExtendedComboBox),
                new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty ExtendedDisplayMemberPathProperty =
            DependencyProperty.Register(
                "ExtendedDisplayMemberPath",
                typeof(string),
                typeof(ExtendedComboBox),
                new PropertyMetadata(null, OnExtendedDisplayMemberPathChanged));

        public string FontFamilyMemberPath
        {
            get => (string)GetValue(FontFamilyMemberPathProperty);
            set => SetValue(FontFamilyMemberPathProperty, value);
        }

        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ExtendedComboBox)d).UpdateDataTemplate();
        }

        public string ExtendedDisplayMemberPath
        {
            get
            {
                return (string)GetValue(ExtendedDisplayMemberPathProperty);
            }
            set
            {
                SetValue(ExtendedDisplayMemberPathProperty, value);
            }
        }

        /// <summary>
        /// With the drop-down closed, the preview wheel event is marked handled so the combo box
        /// does not act on it. A new MouseWheel event with the same device, timestamp and delta is
        /// then raised on the logical parent, so it bubbles up to enclosing scroll areas. If Parent
        /// is not a FrameworkElement, the wheel is simply swallowed. With the drop-down open, the
        /// event continues unchanged.
        /// </summary>
        protected override void OnPreviewMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
        {
            if (!this.IsDropDownOpen)
            {
                e.Handled = true;

                var eventArg = new System.Windows.Input.MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = UIElement.MouseWheelEvent;
                eventArg.Source = this;
                (this.Parent as FrameworkElement)?.RaiseEvent(eventArg);
            }
        }

        private static void OnExtendedDisplayMemberPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ExtendedComboBox)d).UpdateDataTemplate();
        }

        /// <summary>
        /// Builds one template from the current values of both paths. The bindings have no explicit
        /// source, so each resolves against the item that a container displays. For example, with
        /// ExtendedDisplayMemberPath "Name" and FontFamilyMemberPath "Font", each entry shows
        /// item.Name in item.Font, cut off with an ellipsis. A font path alone does nothing,
        /// because an empty display path resets ItemTemplate to null.
        /// </summary>
        private void UpdateDataTemplate()
        {
            if (!string.IsNullOrEmpty(this.ExtendedDisplayMemberPath))
            {
                var template = new DataTemplate();

                var factory = new FrameworkElementFactory(typeof(System.Windows.Controls.TextBlock));
                factory.SetValue(System.Windows.Controls.TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);

                var binding = new System.Windows.Data.Binding
                {
                    Path = new PropertyPath(this.ExtendedDisplayMemberPath)
                };
                factory.SetBinding(System.Windows.Controls.TextBlock.TextProperty, binding);

                // The font binding is optional; without it, the TextBlock inherits the combo box's
                // font family.
                if (!string.IsNullOrEmpty(this.FontFamilyMemberPath))
                {
                    var font = new System.Windows.Data.Binding
                    {
                        Path = new PropertyPath(this.FontFamilyMemberPath)
                    };
                    factory.SetBinding(System.Windows.Controls.TextBlock.FontFamilyProperty, font);
                }

                template.VisualTree = factory;
                template.Seal();
                this.ItemTemplate = template;
            }
            else
            {
                this.ItemTemplate = null;
            }
        }
    }
}
