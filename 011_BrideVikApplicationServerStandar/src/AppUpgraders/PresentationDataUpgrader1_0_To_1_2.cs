/*
 * Moves each status button's border color from its old BorderColorDescription into the newer
 * ItemAppearances list, as one step in a chain of presentation data upgrade steps. Execute walks
 * the views, their status button panels and each panel's buttons, skipping any null collection on
 * the way. It hands every button to UpgradeButtonBorder, which builds the new appearance and then
 * clears the old description.
 */
namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    using System;
    using BrideVik.ApplicationServer.Interfaces;

    public class PresentationDataUpgrader1_0_To_1_2 : PresentationDataUpgraderStep
    {
        public PresentationDataUpgrader1_0_To_1_2() : base(new Version(1, 2, 0, 0))
        {
        }

        public override void Execute(PresentationData data)
        {
            if (data.Views != null)
            {
                // iterate through all views
                foreach (var view in data.Views)
                {
                    // iterate through all button panels
                    if (view.StatusButtonPanels != null)
                    {
                        foreach (var panel in view.StatusButtonPanels)
                        {
                            if (panel.StatusButtonElements != null)
                            {
                                // iterate through all buttons
                                foreach (var button in panel.StatusButtonElements)
                                {
                                    // upgrade button border color style
                                    UpgradeButtonBorder(button);
                                }
                            }
                        }
                    }
                }
            }
        }

        private static void UpgradeButtonBorder(StatusButtonElementDescription button)
        {
            // A button with a null BorderColorDescription is left untouched. Otherwise the old
            // description is always cleared at the end, so an Empty color mode is dropped without
            // adding any appearance.
            if (button.BorderColorDescription != null)
            {
                // if border color was configured, apply it to new approach
                if (button.BorderColorDescription.ColorMode != ColorMode.Empty)
                {
                    ColorAppearanceDescription colorAppearanceDescription = new ColorAppearanceDescription();

                    ItemAppearanceDescription itemAppearanceDescription = new ItemAppearanceDescription()
                    {
                        ItemAppearanceType = ItemAppearanceType.BorderColor,
                        BorderColor = colorAppearanceDescription
                    };

                    // Overwrites any existing ItemAppearances with a one-entry array, so
                    // appearances the button had before are not kept.
                    button.ItemAppearances = new[] { itemAppearanceDescription };

                    // configure static color variant
                    if (button.BorderColorDescription.ColorMode == ColorMode.Static)
                    {
                        colorAppearanceDescription.Mode = ColorAppearanceMode.Constant;
                        colorAppearanceDescription.Color = button.BorderColorDescription.StaticColor;
                    }
                    // configure dynamic color variant
                    else
                    {
                        // Any mode other than Empty or Static takes this branch. The data point
                        // and color type are copied over, and StaticColor is not.
                        colorAppearanceDescription.Mode = ColorAppearanceMode.Dynamic;
                        colorAppearanceDescription.DataPoint = button.BorderColorDescription.DataPoint;
                        colorAppearanceDescription.ColorType = button.BorderColorDescription.ColorType;
                    }
                }                

                // clear old color approach
                button.BorderColorDescription = null;
            }
        }
    }
}
