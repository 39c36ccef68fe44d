/*
 * Gives the charting code a color type that adds no behavior of its own and passes each
 * constructor's arguments straight to the portable base color.
 */
using PclColor = BrideVik.Shared.Portable.Color;

namespace BrideVik.App.Charting
{
    public class DrawableColor : PclColor
    {
        #region Delegated Methods

        /// <summary>
        /// Callers that leave out the alpha byte get 255.
        /// </summary>
        public DrawableColor(byte r, byte g, byte b, byte a = 255) : base(r, g, b, a) { }

        public DrawableColor(string htmlColorString) : base(htmlColorString, false) { }

        public DrawableColor(PclColor color, byte a) : base(color, a) { }

        #endregion Delegated Methods
    }
}
