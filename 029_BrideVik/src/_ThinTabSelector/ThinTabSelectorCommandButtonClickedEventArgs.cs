namespace BrideVik._ThinTabSelector
{
    using System;

    /// <summary>
    /// Provides information about a <see cref="ThinTabSelector.CommandButtonClicked"/> event.
    /// </summary>
    public sealed class ThinTabSelectorCommandButtonClickedEventArgs 
        : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ThinTabSelectorCommandButtonClickedEventArgs"/> class.
        /// </summary>
        /// <param name="info">The command button that was clicked.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public ThinTabSelectorCommandButtonClickedEventArgs(ThinTabSelectorCommandButtonInfo info)
        {
            // A null info is rejected at construction, so handlers can read Info without checking
            // for null.
            Info = info ?? throw new ArgumentNullException("info");
        }

        /// <summary>
        /// Gets the command button that was clicked.
        /// </summary>
        public ThinTabSelectorCommandButtonInfo Info { get; }
    }
}
