/*
 * Resolves the effective appearance of one element by layering an element-specific
 * ItemAppearanceDescription over a default one, once, in the constructor. Each setting comes from
 * the element description when it supplies one and from the default otherwise. The result is
 * immutable and exposed through read-only properties, with fixed fallbacks where neither source
 * has a value. The default description is mandatory and also supplies the item appearance type and
 * element name.
 */
using System;
using System.Diagnostics;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.App
{
    [DebuggerDisplay("{ToString()}")]
    public sealed class CustomItemAppearance
    {
        private static bool m_IsSingleDebugAssertHandled;
        private readonly ColorAppearanceDescription m_ForegroundColor;
        private readonly ColorAppearanceDescription m_BackgroundColor;
        private readonly ColorAppearanceDescription m_BorderColor;
        private readonly BorderAppearanceDescription m_Border;
        private readonly ImageAppearanceDescription m_Image;
        private readonly OrientationAppearanceDescription m_Orientation;
        private readonly EffectsAppearanceDescription m_Effects;
        private readonly FontStyleType? m_FontStyleType;
        private readonly bool? m_IsUnderlined;
        private readonly double? m_FontSize;
        private readonly string m_FontFamily;
        private readonly HorizontalAlignmentType? m_HorizontalAlignment;
        private readonly VerticalAlignmentType? m_VerticalAlignment;

        /// <summary>
        /// Kept whole so ItemAppearanceType and ElementName always come from the default, never
        /// from the element description.
        /// </summary>
        public ItemAppearanceDescription DefaultItemAppearance { get; }

        public ItemAppearanceType ItemAppearanceType
        {
            get { return DefaultItemAppearance.ItemAppearanceType; }
        }

        public string ElementName
        {
            get { return DefaultItemAppearance.ElementName; }
        }

        /// <summary>
        /// elementAppearance may be null, in which case every setting comes from
        /// defaultItemAppearance.
        /// </summary>
        public CustomItemAppearance(ItemAppearanceDescription defaultItemAppearance, ItemAppearanceDescription elementAppearance)
        {
            if (defaultItemAppearance == null)
            {
                throw new ArgumentNullException(nameof(defaultItemAppearance));
            }

            DefaultItemAppearance = defaultItemAppearance;
            // A color counts as set only when it exists and its Mode is not Default, so an element
            // color with Mode Default falls back to the default color rather than overriding it.
            m_ForegroundColor = (elementAppearance?.ForegroundColor != null && elementAppearance.ForegroundColor.Mode != ColorAppearanceMode.Default)
                                    ? elementAppearance.ForegroundColor
                                    : defaultItemAppearance.ForegroundColor;
            m_BackgroundColor = (elementAppearance?.BackgroundColor != null && elementAppearance.BackgroundColor.Mode != ColorAppearanceMode.Default)
                                    ? elementAppearance.BackgroundColor
                                    : defaultItemAppearance.BackgroundColor;
            m_BorderColor = (elementAppearance?.BorderColor != null && elementAppearance.BorderColor.Mode != ColorAppearanceMode.Default)
                                    ? elementAppearance.BorderColor
                                    : defaultItemAppearance.BorderColor;
            // Object and nullable settings use ??, so any non-null element value wins, even one
            // equal to the type's default such as false or zero.
            m_Border = elementAppearance?.Border ?? defaultItemAppearance.Border;
            m_Image = elementAppearance?.Image ?? defaultItemAppearance.Image;
            m_Orientation = elementAppearance?.Orientation ?? defaultItemAppearance.Orientation;
            m_Effects = elementAppearance?.Effects ?? defaultItemAppearance.Effects;
            m_FontStyleType = elementAppearance?.FontStyleType ?? defaultItemAppearance.FontStyleType;
            m_FontSize = elementAppearance?.FontSize ?? defaultItemAppearance.FontSize;
            m_FontSize = elementAppearance?.FontSize ?? defaultItemAppearance.FontSize;
            // The font family is overridden only by a non-empty string; an empty element value
            // keeps the default family.
            m_FontFamily = (string.IsNullOrEmpty(elementAppearance?.FontFamily)) ? defaultItemAppearance.FontFamily : elementAppearance.FontFamily;
            m_IsUnderlined = elementAppearance?.IsUnderlined ?? defaultItemAppearance.IsUnderlined;
            // Same rule as the nullable settings above: a non-null element alignment wins.
            m_HorizontalAlignment = (elementAppearance?.HorizontalAlignment != null) ? elementAppearance.HorizontalAlignment : defaultItemAppearance.HorizontalAlignment;
            m_VerticalAlignment = (elementAppearance?.VerticalAlignment != null) ? elementAppearance.VerticalAlignment : defaultItemAppearance.VerticalAlignment;
        }

        public ColorAppearanceDescription ForegroundColor
        {
            get { return m_ForegroundColor; }
        }

        /// <summary>
        /// The resolved color may carry Mode Default when it came from the default description, and
        /// it still counts as present here.
        /// </summary>
        public bool HasForegroundColor
        {
            get { return m_ForegroundColor != null; }
        }

        public ColorAppearanceDescription BackgroundColor
        {
            get { return m_BackgroundColor; }
        }

        public bool HasBackgroundColor
        {
            get { return m_BackgroundColor != null; }
        }

        public ColorAppearanceDescription BorderColor
        {
            get { return m_BorderColor; }
        }

        public bool HasBorderColor
        {
            get { return m_BorderColor != null; }
        }

        public BorderAppearanceDescription Border
        {
            get { return m_Border; }
        }

        public ImageAppearanceDescription Image
        {
            get { return m_Image; }
        }

        public OrientationAppearanceDescription Orientation
        {
            get { return m_Orientation; }
        }

        public EffectsAppearanceDescription Effects
        {
            get { return m_Effects; }
        }

        /// <summary>
        /// Falls back to the enum's zero value when neither source sets a style. IsUnderlined and
        /// HorizontalAlignment fall back the same way, to false and zero.
        /// </summary>
        public FontStyleType FontStyleType
        {
            get { return m_FontStyleType.GetValueOrDefault(); }
        }

        /// <summary>
        /// Requires that one of the two descriptions supplied a font size; if both are null, Value
        /// throws InvalidOperationException.
        /// </summary>
        public double FontSize
        {
            get { return m_FontSize.Value; }
        }

        public string FontFamily
        {
            get { return m_FontFamily; }
        }

        public bool IsUnderlined
        {
            get { return m_IsUnderlined.GetValueOrDefault(); }
        }

        public HorizontalAlignmentType HorizontalAlignment
        {
            get { return m_HorizontalAlignment.GetValueOrDefault(); }
        }

        /// <summary>
        /// Unlike the horizontal alignment, the fallback here is Center, not the enum's zero value.
        /// </summary>
        public VerticalAlignmentType VerticalAlignment
        {
            get { return m_VerticalAlignment.GetValueOrDefault(VerticalAlignmentType.Center); }
        }

        /// <summary>
        /// Calls are compiled away unless DEBUG is defined. The flag is static and so shared by all
        /// instances; once a true condition is seen, every later call returns at once.
        /// </summary>
        [Conditional("DEBUG")]
        private static void SingleDebugAssert(bool condition)
        {
            if (m_IsSingleDebugAssertHandled)
            {
                return;
            }

            if (condition)
            {
                m_IsSingleDebugAssertHandled = true;
            }

        }
    }
}
