/*
 * A fixed set of three designer screen presets for mobile, tablet and desktop, built once and
 * looked up by type, with mobile as the default. The mobile height comes from a 16:9 ratio applied
 * to its 360 width. Convert.ToInt32 rounds to the nearest integer, giving 640.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrideVik.App.PresentationDataServices
{
    public class DefaultScreenGroup
    {
        public enum DefaultScreenGroupType
        {
            Mobile,
            Tablet,
            Desktop
        }

        /// <summary>
        /// Assigned only in the static constructor. All three presets use a zoom factor of 1.
        /// </summary>
        public static IEnumerable<DefaultScreenGroup> ScreenGroups { get; } 

        public int DesignerScreenWidth { get; }
        public int DesignerScreenHeight { get; }
        public DefaultScreenGroupType ScreenGroupType { get; }
        public double ZoomFactor { get; }

        /// <summary>
        /// The width argument is stored as DesignerScreenWidth.
        /// </summary>
        private DefaultScreenGroup(DefaultScreenGroupType screenGroupType, int minScreenWidth, int designerScreenHeight, double zoomFactor)
        {
            DesignerScreenWidth = minScreenWidth;
            DesignerScreenHeight = designerScreenHeight;
            ScreenGroupType = screenGroupType;
            ZoomFactor = zoomFactor;
        }

        static DefaultScreenGroup()
        {
            double aspectRatio = 16d / 9d;

            ScreenGroups = new[] {
                new DefaultScreenGroup(DefaultScreenGroupType.Mobile,  360,  Convert.ToInt32(360d * aspectRatio),  1d),
                new DefaultScreenGroup(DefaultScreenGroupType.Tablet,  1024,  768,  1d),
                new DefaultScreenGroup(DefaultScreenGroupType.Desktop, 1280, 800, 1d),
            };
        }

        public static DefaultScreenGroup GetDefaultScreenGroup()
        {
            return GetScreenGroup(DefaultScreenGroupType.Mobile);
        }

        /// <summary>
        /// First throws InvalidOperationException when no preset matches. That cannot happen for
        /// the three defined enum values, but can for an undefined value cast to the enum.
        /// </summary>
        public static DefaultScreenGroup GetScreenGroup(DefaultScreenGroupType screenGroupType)
        {
            return ScreenGroups.First(a => a.ScreenGroupType == screenGroupType);
        }
    }
}
