/*
 * Lets a window close itself on Escape through an attached bool property whose change callback
 * adds or removes a preview key handler.
 */
using System.Windows;
using System.Windows.Input;

namespace BrideVik
{
    /// <summary>
    /// Attached window behaviours.
    /// </summary>
    public static class WindowService
    {
        public static readonly DependencyProperty EscapeClosesWindowProperty =
            DependencyProperty.RegisterAttached("EscapeClosesWindow", typeof(bool), typeof(WindowService),
                new PropertyMetadata(false, OnEscapeClosesWindowChanged));

        public static bool GetEscapeClosesWindow(Window window)
        {
            return (bool)window.GetValue(EscapeClosesWindowProperty);
        }

        public static void SetEscapeClosesWindow(Window window, bool value)
        {
            window.SetValue(EscapeClosesWindowProperty, value);
        }

        private static void OnEscapeClosesWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (Window)d;
            // Detaching first keeps the handler from being attached twice when true is set again.
            window.PreviewKeyDown -= Window_PreviewKeyDown;
            if ((bool)e.NewValue)
            {
                window.PreviewKeyDown += Window_PreviewKeyDown;
            }
        }

        private static void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // A key already handled by an earlier handler is left alone; marking it handled stops
            // it from going further before the window closes.
            if (e.Key == Key.Escape && !e.Handled)
            {
                e.Handled = true;
                ((Window)sender).Close();
            }
        }
    }
}
