using System.Windows;

namespace BrideVik;

public static class AutoScrollExtensions
{
    #region Dependency Property

    public static readonly DependencyProperty IsEnabledOnDragOverProperty =
        DependencyProperty.RegisterAttached("IsEnabledOnDragOver", typeof(bool), typeof(AutoScrollExtensions),
        new PropertyMetadata(false, IsEnabledOnDragOverPropertyChangedCallback));

    #endregion

    #region Property accessors

    /// <summary>
    /// Gets the is enabled on drag over.
    /// </summary>
    /// <param name="obj">The obj.</param>
    /// <returns></returns>
    public static bool GetIsEnabledOnDragOver(DependencyObject obj)
    {
        return (bool)obj.GetValue(IsEnabledOnDragOverProperty);
    }

    /// <summary>
    /// Sets the is enabled on drag over.
    /// </summary>
    /// <param name="obj">The obj.</param>
    /// <param name="value">if set to <c>true</c> is enabling.</param>
    public static void SetIsEnabledOnDragOver(DependencyObject obj, bool value)
    {
        obj.SetValue(IsEnabledOnDragOverProperty, value);
    }

    #endregion

    #region Property changed
    /// <summary>
    /// Is enabled propery changed callback.
    /// </summary>
    /// <param name="d">The target object.</param>
    /// <param name="e">The event args.</param>
    private static void IsEnabledOnDragOverPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // A handler is created on every change, including a reset to false, and it stays alive
        // through its event subscription; repeated changes add more handlers. The target must be a
        // FrameworkElement or the cast throws.
        _ = new AutoScrollDragOverHandler((FrameworkElement)d);
    }
    #endregion
}
