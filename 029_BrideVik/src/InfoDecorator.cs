/*
 * A WPF content control that wraps its content and exposes tooltip text, info-icon visibility and
 * a maximum tooltip width as dependency properties that a style or template can bind to. Its
 * static constructor makes WPF look up a default style keyed to this type instead of the one for
 * ContentControl.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrideVik
{
    public class InfoDecorator : ContentControl
    {
        /// <summary>
        /// Defaults to null, so no tooltip text exists until it is set.
        /// </summary>
        public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register(
            "ToolTipText", typeof(string), typeof(InfoDecorator), new PropertyMetadata(null));

        public string ToolTipText
        {
            get { return (string)GetValue(ToolTipTextProperty); }
            set { SetValue(ToolTipTextProperty, value); }
        }

        /// <summary>
        /// Defaults to Visible, so the icon shows unless set to Hidden or Collapsed.
        /// </summary>
        public static readonly DependencyProperty InfoIconVisibilityProperty = DependencyProperty.Register(
            "InfoIconVisibility", typeof(Visibility), typeof(InfoDecorator), new PropertyMetadata(Visibility.Visible));

        public Visibility InfoIconVisibility
        {
            get { return (Visibility)GetValue(InfoIconVisibilityProperty); }
            set { SetValue(InfoIconVisibilityProperty, value); }
        }

        /// <summary>
        /// The default of 300.0 device-independent units is written as a double because an int
        /// default would fail the type check at registration.
        /// </summary>
        public static readonly DependencyProperty MaxToolTipWidthProperty = DependencyProperty.Register(
            "MaxToolTipWidth", typeof(double), typeof(InfoDecorator), new PropertyMetadata(300.0));

        public double MaxToolTipWidth
        {
            get { return (double)GetValue(MaxToolTipWidthProperty); }
            set { SetValue(MaxToolTipWidthProperty, value); }
        }

        static InfoDecorator()
        {
            // Without this override the control would take the ContentControl style and ignore any
            // style keyed to InfoDecorator.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InfoDecorator), new FrameworkPropertyMetadata(typeof(InfoDecorator)));
        }
    }

}
