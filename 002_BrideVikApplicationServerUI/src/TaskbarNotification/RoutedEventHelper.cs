/*
 * Routes routed-event raising and handler registration to whichever WPF element kind the given
 * DependencyObject is, because DependencyObject itself has no routed-event methods. A UIElement is
 * tried first, then a ContentElement; for any other object all three methods do nothing.
 */
using System;
using System.Windows;

namespace BrideVik.ApplicationServer.UI.TaskbarNotification
{
    static class RoutedEventHelper
    {
        /// <summary>
        /// A null or unsupported target matches neither check, so no exception is thrown and the
        /// event is simply not raised.
        /// </summary>
        internal static void RaiseEvent(DependencyObject target, RoutedEventArgs args)
        {
            if (target is UIElement)
                (target as UIElement).RaiseEvent(args);
            else if (target is ContentElement)
                (target as ContentElement).RaiseEvent(args);
        }

        internal static void AddHandler(
            DependencyObject element,
            RoutedEvent routedEvent,
            Delegate handler)
        {
            UIElement uiElement = element as UIElement;
            if (uiElement != null)
                uiElement.AddHandler(routedEvent, handler);
            else
            {
                ContentElement ce = element as ContentElement;
                if (ce != null)
                    ce.AddHandler(routedEvent, handler);
            }
        }

        /// <summary>
        /// This mirrors AddHandler, so the same element kind resolves here; pass the same delegate
        /// instance that was added.
        /// </summary>
        internal static void RemoveHandler(
            DependencyObject element,
            RoutedEvent routedEvent,
            Delegate handler)
        {
            UIElement uiElement = element as UIElement;
            if (uiElement != null)
                uiElement.RemoveHandler(routedEvent, handler);
            else
            {
                ContentElement ce = element as ContentElement;
                if (ce != null)
                    ce.RemoveHandler(routedEvent, handler);
            }
        }
    }
}
