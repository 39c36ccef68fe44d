using System;

namespace BrideVik.App.Charting
{
    /// <summary>
    /// One legend entry. Index is copied into the legend drawables' Data and returned by
    /// hit-testing, so it must identify the item for the caller.
    /// </summary>
    public class LegendItemData
    {
        /// <summary>
        /// This is for example series display name
        /// </summary>
        public string HeaderText { get; }

        /// <summary>
        /// This used for pie chart segment percentage.
        /// </summary>
        public string DescriptionText { get; }

        /// <summary>
        /// Colored box of header text
        /// </summary>
        public DrawableColor Color { get; }

        /// <summary>
        /// Bold text?
        /// </summary>
        public bool IsHeaderBold { get; }

        /// <summary>
        /// Index of for example series.
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="index">Example series index</param>
        /// <param name="displayName">Text to be drawn</param>
        /// <param name="isSelected">Is this legend item selected</param>
        /// <param name="boxColor">Color box color</param>
        /// <param name="description">Use this to draw pie chart segment percentage for example</param>
        public LegendItemData(int index, string displayName, bool isSelected, DrawableColor boxColor, string description = null)
        {
            // Only the color is required. Header and description texts may be null and are stored
            // as given.
            if (boxColor == null)
            {
                throw new ArgumentNullException(nameof(boxColor));
            }
            Index = index;
            HeaderText = displayName;
            IsHeaderBold = isSelected;
            Color = boxColor;
            DescriptionText = description;
        }
    }
}
