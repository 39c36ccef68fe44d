/*
 * Sets a single appearance property of an item appearance description from a default value given
 * as text, using reflection. SetAppearanceProperty turns the text into a typed value with
 * AppearanceConverter, picks the object that owns the property, which is either the description
 * itself or a sub-description created on demand, looks up the PropertyInfo and assigns the value.
 * GetPropertyOwnerType and GetPropertyInfo are two parallel switches over AppearancePropertyType
 * that must agree: the declaring type of the returned PropertyInfo has to match the object the
 * owner switch leads to, or SetValue fails. A property type missing from either switch throws
 * ArgumentOutOfRangeException.
 */
using System;
using System.Reflection;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    internal static class AppearanceUpgradeHelper
    {
        /// <summary>
        /// Example: StrokeThickness maps to the Border owner, so GetBorder creates Border if it is
        /// null, and the converted value is assigned to BorderAppearanceDescription.StrokeThickness
        /// of that object. The description passed in is changed in place.
        /// </summary>
        public static void SetAppearanceProperty(ItemAppearanceDescription newAppearanceDescription, AppearancePropertyType propertyType, string defaultValueAsString)
        {
            // Conversion runs before the owner lookup, so if it throws, no sub-description has
            // been created yet and the description is left as it was.
            object value = AppearanceConverter.CreateTypedDefaultValue(defaultValueAsString, propertyType);

            object ownerObject = GetAppearancePropertyOwnerObject(newAppearanceDescription, propertyType);
            // Property names are looked up as literal strings; GetProperty returns null for a name
            // the type lacks, and the SetValue call below then throws NullReferenceException.
            PropertyInfo pi = GetPropertyInfo(propertyType);

            // Reflection throws ArgumentException here if the converted value is not assignable to
            // the property's type.
            pi.SetValue(ownerObject, value);
        }

        /// <summary>
        /// Groups each property type by the object that holds it. The three colors have owner types
        /// of their own, but GetAppearancePropertyOwnerObject resolves all three to the description
        /// itself.
        /// </summary>
        public static AppearancePropertyOwnerType GetPropertyOwnerType(AppearancePropertyType propertyType)
        {
            switch (propertyType)
            {
                case AppearancePropertyType.BackgroundColor:
                    return AppearancePropertyOwnerType.BackgroundColor;
                    
                case AppearancePropertyType.BorderColor:
                    return AppearancePropertyOwnerType.BorderColor;
                    
                case AppearancePropertyType.ForegroundColor:
                    return AppearancePropertyOwnerType.ForegroundColor;
                    
                // These properties sit directly on ItemAppearanceDescription.
                case AppearancePropertyType.VerticalAlignment:
                case AppearancePropertyType.HorizontalAlignment:
                case AppearancePropertyType.FontStyleType:
                case AppearancePropertyType.FontSize:
                case AppearancePropertyType.IsUnderlined:
                case AppearancePropertyType.FontFamily:
                    return AppearancePropertyOwnerType.Main;

                // These properties sit on the Border sub-description, which is created on demand.
                case AppearancePropertyType.StrokeThickness:
                case AppearancePropertyType.CornerRadius:
                case AppearancePropertyType.BorderPositionOptions:
                case AppearancePropertyType.IsAutoCornerRadiusEnabled:
                case AppearancePropertyType.Margin:
                    return AppearancePropertyOwnerType.Border;

                // These properties sit on the Image sub-description; their property names there
                // drop the Image prefix, see GetPropertyInfo.
                case AppearancePropertyType.ImageWidth:
                case AppearancePropertyType.IsAutoImageWidthEnabled:
                case AppearancePropertyType.ImageHeight:
                case AppearancePropertyType.ImageDistance:
                case AppearancePropertyType.ImagePosition:
                    return AppearancePropertyOwnerType.Image;

                // These properties sit on the Orientation sub-description.
                case AppearancePropertyType.Orientation:
                case AppearancePropertyType.OrientationItemExtent:
                    return AppearancePropertyOwnerType.Orientation;

                // The effects properties are grouped under Effects here, and GetPropertyInfo reads
                // them from EffectsAppearanceDescription; both methods are used together in
                // SetAppearanceProperty.
                case AppearancePropertyType.Transparency:
                case AppearancePropertyType.DisabledTransparencyOverride:
                case AppearancePropertyType.Shadow:
                case AppearancePropertyType.RestrictedInputMode:
                case AppearancePropertyType.RestrictedInputHatchingColor:
                    return AppearancePropertyOwnerType.Effects;

                // Any new AppearancePropertyType must be added here and in GetPropertyInfo,
                // because SetAppearanceProperty calls both.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns the PropertyInfo of the owner type that GetPropertyOwnerType chooses for the
        /// same property type; the property name is not always the enum name.
        /// </summary>
        public static PropertyInfo GetPropertyInfo(AppearancePropertyType propertyType)
        {
            switch (propertyType)
            {
                // The color properties hold a whole ColorAppearanceDescription, as
                // GetBackgroundColor shows, so setting one replaces that object rather than
                // editing its fields.
                case AppearancePropertyType.BackgroundColor:
                    return typeof(ItemAppearanceDescription).GetProperty("BackgroundColor");

                case AppearancePropertyType.BorderColor:
                    return typeof(ItemAppearanceDescription).GetProperty("BorderColor");

                case AppearancePropertyType.StrokeThickness:
                    return typeof(BorderAppearanceDescription).GetProperty("StrokeThickness");

                case AppearancePropertyType.CornerRadius:
                    return typeof(BorderAppearanceDescription).GetProperty("CornerRadius");

                case AppearancePropertyType.BorderPositionOptions:
                    return typeof(BorderAppearanceDescription).GetProperty("BorderPositionOptions");

                case AppearancePropertyType.IsAutoCornerRadiusEnabled:
                    return typeof(BorderAppearanceDescription).GetProperty("IsAutoCornerRadiusEnabled");

                case AppearancePropertyType.Margin:
                    return typeof(BorderAppearanceDescription).GetProperty("Margin");
                    
                case AppearancePropertyType.VerticalAlignment:
                    return typeof(ItemAppearanceDescription).GetProperty("VerticalAlignment");
                    
                case AppearancePropertyType.HorizontalAlignment:
                    return typeof(ItemAppearanceDescription).GetProperty("HorizontalAlignment");
                    
                case AppearancePropertyType.FontStyleType:
                    return typeof(ItemAppearanceDescription).GetProperty("FontStyleType");
                    
                case AppearancePropertyType.FontSize:
                    return typeof(ItemAppearanceDescription).GetProperty("FontSize");
                    
                case AppearancePropertyType.ForegroundColor:
                    return typeof(ItemAppearanceDescription).GetProperty("ForegroundColor");
                    
                case AppearancePropertyType.IsUnderlined:
                    return typeof(ItemAppearanceDescription).GetProperty("IsUnderlined");
                    
                // On ImageAppearanceDescription the names are shorter: ImageWidth maps to "Width",
                // ImageHeight to "Height", ImageDistance to "Distance" and ImagePosition to
                // "Position".
                case AppearancePropertyType.ImageWidth:
                    return typeof(ImageAppearanceDescription).GetProperty("Width");

                case AppearancePropertyType.IsAutoImageWidthEnabled:
                    return typeof(ImageAppearanceDescription).GetProperty("IsAutoImageWidthEnabled");

                case AppearancePropertyType.ImageHeight:
                    return typeof(ImageAppearanceDescription).GetProperty("Height");

                case AppearancePropertyType.ImageDistance:
                    return typeof(ImageAppearanceDescription).GetProperty("Distance");

                case AppearancePropertyType.ImagePosition:
                    return typeof(ImageAppearanceDescription).GetProperty("Position");

                case AppearancePropertyType.Orientation:
                    return typeof(OrientationAppearanceDescription).GetProperty("Orientation");

                // OrientationItemExtent maps to "ItemExtent" on OrientationAppearanceDescription.
                case AppearancePropertyType.OrientationItemExtent:
                    return typeof(OrientationAppearanceDescription).GetProperty("ItemExtent");
                    
                case AppearancePropertyType.FontFamily:
                    return typeof(ItemAppearanceDescription).GetProperty("FontFamily");
                    
                case AppearancePropertyType.Transparency:
                    return typeof(EffectsAppearanceDescription).GetProperty("Transparency");
                    
                case AppearancePropertyType.DisabledTransparencyOverride:
                    return typeof(EffectsAppearanceDescription).GetProperty("DisabledTransparencyOverride");
                    
                case AppearancePropertyType.Shadow:
                    return typeof(EffectsAppearanceDescription).GetProperty("Shadow");
                    
                case AppearancePropertyType.RestrictedInputMode:
                    return typeof(EffectsAppearanceDescription).GetProperty("RestrictedInputMode");
                    
                case AppearancePropertyType.RestrictedInputHatchingColor:
                    return typeof(EffectsAppearanceDescription).GetProperty("RestrictedInputHatchingColor");
                    
                default:
                    throw new ArgumentOutOfRangeException("propertyType", propertyType, null);
            }
        }

        /// <summary>
        /// Every branch passes createIfMissing as true, so this call can add an empty Border,
        /// Image, Orientation or Effects object to the description, even when the value is never
        /// set afterwards.
        /// </summary>
        public static object GetAppearancePropertyOwnerObject([NotNull] ItemAppearanceDescription appearanceDescription, AppearancePropertyType propertyType)
        {
            if (appearanceDescription == null) throw new ArgumentNullException("appearanceDescription");

            switch (GetPropertyOwnerType(propertyType))
            {
                case AppearancePropertyOwnerType.Main:
                    return appearanceDescription;

                case AppearancePropertyOwnerType.Border:
                    return GetBorder(appearanceDescription, true);

                case AppearancePropertyOwnerType.Image:
                    return GetImage(appearanceDescription, true);

                case AppearancePropertyOwnerType.Orientation:
                    return GetOrientation(appearanceDescription, true);

                case AppearancePropertyOwnerType.Effects:
                    return GetEffects(appearanceDescription, true);
                    
                // The color owner types return the description itself, because the color
                // properties are read from ItemAppearanceDescription in GetPropertyInfo.
                case AppearancePropertyOwnerType.ForegroundColor:
                    return appearanceDescription;
                    
                case AppearancePropertyOwnerType.BackgroundColor:
                    return appearanceDescription;
                    
                case AppearancePropertyOwnerType.BorderColor:
                    return appearanceDescription;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns the existing Border or creates an empty one; with createIfMissing false it can
        /// return null, but every call in this class passes true.
        /// </summary>
        private static BorderAppearanceDescription GetBorder(ItemAppearanceDescription appearanceDescription, bool createIfMissing)
        {
            if (createIfMissing && appearanceDescription.Border == null)
            {
                appearanceDescription.Border = new BorderAppearanceDescription();
            }

            return appearanceDescription.Border;
        }

        private static ImageAppearanceDescription GetImage(ItemAppearanceDescription appearanceDescription, bool createIfMissing)
        {
            if (createIfMissing && appearanceDescription.Image == null)
            {
                appearanceDescription.Image = new ImageAppearanceDescription();
            }

            return appearanceDescription.Image;
        }

        private static OrientationAppearanceDescription GetOrientation(ItemAppearanceDescription appearanceDescription, bool createIfMissing)
        {
            if (createIfMissing && appearanceDescription.Orientation == null)
            {
                appearanceDescription.Orientation = new OrientationAppearanceDescription();
            }

            return appearanceDescription.Orientation;
        }

        /// <summary>
        /// Unlike the background and border color helpers, a newly created foreground color is also
        /// set to Constant mode.
        /// </summary>
        private static ColorAppearanceDescription GetForegroundColor(ItemAppearanceDescription appearanceDescription, bool createIfMissing)
        {
            if (createIfMissing && appearanceDescription.ForegroundColor == null)
            {
                appearanceDescription.ForegroundColor = new ColorAppearanceDescription();
                appearanceDescription.ForegroundColor.Mode = ColorAppearanceMode.Constant;
            }

            return appearanceDescription.ForegroundColor;
        }

        private static ColorAppearanceDescription GetBackgroundColor(ItemAppearanceDescription appearanceDescription, bool createIfMissing)
        {
            if (createIfMissing && appearanceDescription.BackgroundColor == null)
            {
                appearanceDescription.BackgroundColor = new ColorAppearanceDescription();
            }

            return appearanceDescription.BackgroundColor;
        }

        private static ColorAppearanceDescription GetBorderColor(ItemAppearanceDescription appearanceDescription, bool createIfMissing)
        {
            if (createIfMissing && appearanceDescription.BorderColor == null)
            {
                appearanceDescription.BorderColor = new ColorAppearanceDescription();
            }

            return appearanceDescription.BorderColor;
        }

        /// <summary>
        /// Returns the existing Effects object or creates an empty one when createIfMissing is set.
        /// </summary>
        private static EffectsAppearanceDescription GetEffects(ItemAppearanceDescription appearanceDescription, bool createIfMissing)
        {
            if (createIfMissing && appearanceDescription.Effects == null)
            {
                appearanceDescription.Effects = new EffectsAppearanceDescription();
            }

            return appearanceDescription.Effects;
        }
    }
}
