/*
 * Upgrades a PresentationData tree in place by running nine fixed passes in order from Execute.
 * Legacy image, status display and status button panels are rebuilt as
 * StatusControlPanelDescription objects. Each panel and element the helpers find gets new border,
 * layout-container and layout-element descriptions built from its old grid fields. Later passes
 * depend on earlier ones: the standard-panel conversion copies containers made by the border pass,
 * and the view-reference pass edits borders and layout elements that pass created. GetAllPanels
 * and GetAllElements flatten the view arrays into fresh lists, and AddArrayElement grows arrays by
 * returning a new one that callers assign back.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BrideVik.App.PresentationDataServices;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
  /// <summary>
  /// Keeps no fields, so each pass re-reads the views from the data it is given; everything is
  /// changed in place and nothing is returned.
  /// </summary>
  public class PresentationDataUpgrader1_16_To_1_17 : PresentationDataUpgraderStep
  {
    #region Constructors

    public PresentationDataUpgrader1_16_To_1_17() : base(new Version(1, 17, 0, 0))
    {
    }

    #endregion

    /// <summary>
    /// The call order matters, because several passes read objects that earlier passes create or
    /// remove.
    /// </summary>
    public override void Execute(PresentationData data)
    {
      // Runs first so that the control panels it creates from image panels go through the border
      // and layout pass. It also sets ImagePanels to null, so no later pass sees an image panel.
      this.UpgradeToImageElement(data);
      this.UpgradeToBordersAndEnhancedLayout(data);
      // Must follow the border pass: CopyLayoutPanelProperties copies the BorderDescription and
      // LayoutContainerDescription that pass created onto the replacement panels.
      this.UpgradeToStandardPanel(data);
      // Reads BorderDescription and LayoutElementDescription on view references, and these exist
      // only after the border pass has run.
      this.UpgradeToEmbeddedViewReference(data);
      // Placed after the panel conversions so the fixed margins also reach the control panels
      // built from image, display and button panels.
      this.UpgradeToSendButtonLockPanelMargins(data);
      this.UpgradeToScreenGroupSpecificRootView(data);
      this.UpgradeToButtonHorizontalAlignments(data);
      this.UpgradeToCustomImageSizes(data);
      this.UpgradeToEnhancedViewReference(data);
    }

    /// <summary>
    /// Turns each image panel into a control panel that holds one static image element. The element
    /// keeps the panel's image id, width percentage and horizontal alignment.
    /// </summary>
    private void UpgradeToImageElement(PresentationData data)
    {
      if (data.Views != null)
      {
        foreach (var viewDesc in data.Views)
        {
          if (viewDesc.ImagePanels != null)
          {
            foreach (var imageDesc in viewDesc.ImagePanels)
            {
              StatusControlPanelDescription statusControlPanelDesc = new StatusControlPanelDescription();
              // The new panel takes over the base properties, such as Id, PositionIndex,
              // appearances and view references, so it fills the old panel's slot in the view.
              this.CopyBasePanelProperties(imageDesc, statusControlPanelDesc);
              statusControlPanelDesc.AreInputValuesSentDirectly = true;
              statusControlPanelDesc.IsButtonInputAlwaysUnlocked = true;
              viewDesc.StatusControlPanels = AddArrayElement(viewDesc.StatusControlPanels, statusControlPanelDesc);

              StatusImageElementDescription statusImageDesc = new StatusImageElementDescription();
              statusImageDesc.RelativeImageWidthInPercentage = imageDesc.RelativeImageWidthInPercentage;
              statusImageDesc.HorizontalImageAlignment = imageDesc.HorizontalImageAlignment;
              statusImageDesc.ImageDescription = new StatusImageLabelImageDescription();
              statusImageDesc.ImageDescription.ImageMode = StatusImageLabelImageMode.Static;
              statusImageDesc.ImageDescription.StaticImageId = imageDesc.StaticImageId;
              // Permanent visibility with no data point means the image is always shown.
              statusImageDesc.VisibilityDescription = new VisibilityDescription()
              {
                Condition = ConditionType.Permanent,
                DataPoint = null
              };
              // The element array is built from an empty array, so the new panel ends up with
              // exactly one image element.
              statusControlPanelDesc.StatusImageElements = AddArrayElement(new StatusImageElementDescription[] { }, statusImageDesc);
            }
          }

          // Cleared for every view, including views that had no image panels.
          viewDesc.ImagePanels = null;
        }
      }
    }

    /// <summary>
    /// Builds the new border and layout model for the whole tree. It sets data-level appearances,
    /// panel and element borders, screen-group containers and screen-group element cells.
    /// </summary>
    private void UpgradeToBordersAndEnhancedLayout(PresentationData data)
    {
      // Get the borderColor that was previously used as separator rectangles
      var panelAppearanceDescription = data.DefaultItemAppearances?.FirstOrDefault(a => a.ItemAppearanceType == ItemAppearanceType.MessageListSeparator);
      // If there is no DefaultItemAppearances array, or it has no separator entry, no PanelBorder
      // default is added.
      if (panelAppearanceDescription != null)
      {
        var borderPanelAppearanceDescription = new ItemAppearanceDescription();
        borderPanelAppearanceDescription.ItemAppearanceType = ItemAppearanceType.PanelBorder;
        // The entry is added first and coloured afterwards. This works because the array holds a
        // reference to the same object.
        data.DefaultItemAppearances = this.AddArrayElement(data.DefaultItemAppearances, borderPanelAppearanceDescription);
        borderPanelAppearanceDescription.BorderColor = panelAppearanceDescription.BorderColor;
        borderPanelAppearanceDescription.BackgroundColor = panelAppearanceDescription.BackgroundColor;
      }

      // This list is taken once and reused for the element pass and the screen-group element loop
      // below.
      var allPanels = this.GetAllPanels(data);

      allPanels.ForEach(a =>
      {
        this.ApplyPanelDefaultBorderAndSpacingAndLayout(a);
      });

      this.GetAllElements(allPanels).ForEach(a =>
      {
        this.ApplyElementDefaultBorderAndLayout(a);
      });

      if (data.Views != null)
      {
        foreach (var viewDesc in data.Views)
        {
          if (viewDesc.ScreenGroupContainers != null)
          {
            foreach (var screenGroupContDesc in viewDesc.ScreenGroupContainers)
            {
              // Replaces any existing container. Spacing is fixed at 10 between rows and 1 between
              // columns, while the counts and panel type come from the container's old fields.
              screenGroupContDesc.LayoutContainerDescription = new LayoutContainerDescription();
              screenGroupContDesc.LayoutContainerDescription.RowSpacing = 10;
              screenGroupContDesc.LayoutContainerDescription.ColumnSpacing = 1;
              screenGroupContDesc.LayoutContainerDescription.ColumnCount = screenGroupContDesc.ColumnCount;
              screenGroupContDesc.LayoutContainerDescription.RowCount = screenGroupContDesc.RowCount;
              screenGroupContDesc.LayoutContainerDescription.LayoutPanelType = screenGroupContDesc.LayoutPanelType;
            }
          }
        }
      }

      foreach (var panelDesc in allPanels)
      {
        if (panelDesc.ScreenGroupElements != null)
        {
          foreach (var screenGroupElemDesc in panelDesc.ScreenGroupElements)
          {
            // RowSpan is always 1, and ColumnSpan comes from the old ColumnWidth, with 0 raised to
            // 1. Example: ColumnIndex 2, RowIndex 0, ColumnWidth 0 gives a one-cell slot at column
            // 2, row 0.
            screenGroupElemDesc.LayoutElementDescription = new LayoutElementDescription();
            screenGroupElemDesc.LayoutElementDescription.RowSpan = 1;
            screenGroupElemDesc.LayoutElementDescription.ColumnIndex = screenGroupElemDesc.ColumnIndex;
            screenGroupElemDesc.LayoutElementDescription.RowIndex = screenGroupElemDesc.RowIndex;
            screenGroupElemDesc.LayoutElementDescription.ColumnSpan = screenGroupElemDesc.ColumnWidth;
            if (screenGroupElemDesc.LayoutElementDescription.ColumnSpan == 0)
            {
              screenGroupElemDesc.LayoutElementDescription.ColumnSpan = 1;
            }
          }
        }
      }
    }

    /// <summary>
    /// Replaces display and button panels with control panels, and makes existing control panels
    /// accept button input at all times.
    /// </summary>
    private void UpgradeToStandardPanel(PresentationData data)
    {
      if (data.Views != null)
      {
        foreach (var viewDesc in data.Views)
        {
          // The list is taken before any panel is added. AddArrayElement swaps in a new
          // StatusControlPanels array, so the panels created below are not in this list, and the
          // first loop leaves them alone.
          var panelDescs = this.GetAllPanelsOfView(viewDesc);

          foreach (var panelDesc in panelDescs.OfType<StatusControlPanelDescription>())
          {
            panelDesc.IsButtonInputAlwaysUnlocked = true;
          }

          foreach (var panelDesc in panelDescs.OfType<StatusDisplayPanelDescription>())
          {
            StatusControlPanelDescription statusControlPanelDesc = new StatusControlPanelDescription();
            this.CopyLayoutPanelProperties(panelDesc, statusControlPanelDesc);
            viewDesc.StatusControlPanels = this.AddArrayElement(viewDesc.StatusControlPanels, statusControlPanelDesc);
            // Element arrays are handed over by reference, so the elements keep the borders and
            // layouts from the previous pass.
            statusControlPanelDesc.StatusDisplayElements = panelDesc.StatusDisplayElements;
            statusControlPanelDesc.IsButtonInputAlwaysUnlocked = true;
            statusControlPanelDesc.AreInputValuesSentDirectly = true;
          }

          foreach (var panelDesc in panelDescs.OfType<StatusButtonPanelDescription>())
          {
            StatusControlPanelDescription statusControlPanelDesc = new StatusControlPanelDescription();
            this.CopyLayoutPanelProperties(panelDesc, statusControlPanelDesc);
            viewDesc.StatusControlPanels = this.AddArrayElement(viewDesc.StatusControlPanels, statusControlPanelDesc);
            statusControlPanelDesc.StatusDisplayElements = panelDesc.StatusDisplayElements;
            statusControlPanelDesc.StatusButtonElements = panelDesc.StatusButtonElements;
            // Button panels keep their own unlock flag, while converted display panels are always
            // unlocked.
            statusControlPanelDesc.IsButtonInputAlwaysUnlocked = panelDesc.IsInputAlwaysUnlocked;
            statusControlPanelDesc.AreInputValuesSentDirectly = true;
          }

          // Removing these arrays leaves only message-list, control and chart panels for the
          // passes that follow.
          viewDesc.StatusDisplayPanels = null;
          viewDesc.StatusButtonPanels = null;
        }
      }
    }

    /// <summary>
    /// Moves each panel's view references after all its other elements and gives them top margins.
    /// In grid panels, each view reference gets a full-width row of its own at the bottom.
    /// </summary>
    private void UpgradeToEmbeddedViewReference(PresentationData data)
    {
      foreach (var panelDesc in this.GetAllPanels(data))
      {
        // Wrapping a single panel in a list limits the element search to that panel.
        var elementDescs = this.GetAllElements(new List<PanelBaseDescription>() { panelDesc });
        var viewReferenceDescs = elementDescs.OfType<ViewReferenceDescription>().ToList();

        if (viewReferenceDescs.Count != 0)
        {
          // The offset is computed over every element, view references included, so they all land
          // past the largest index and keep their order. Example: indices 0, 1 and 2 with
          // references at 0 and 2 give an offset of 3, so the references become 3 and 5.
          var positionIndexIncrement = elementDescs.Max(a => a.PositionIndex) + 1;

          foreach (var referenceDesc in viewReferenceDescs)
          {
            referenceDesc.PositionIndex += positionIndexIncrement;
          }

          if (viewReferenceDescs.Count > 0)
          {
            // Only the first reference in the panel's ViewReferences order gets the outer gap that
            // separates the block from the content above.
            viewReferenceDescs[0].BorderDescription.OuterTopMargin = 5;
          }

          foreach (var referenceDesc in viewReferenceDescs)
          {
            referenceDesc.BorderDescription.InnerTopMargin = 5;
          }

          if (panelDesc is LayoutPanelDescription)
          {
            var layoutPanelDesc = (LayoutPanelDescription)panelDesc;

            // Example: with RowCount 3 and ColumnCount 2, two references take rows 3 and 4, each
            // spanning 2 columns, and RowCount ends at 5. A ColumnCount of 0 still gives a span of
            // 1.
            if (layoutPanelDesc.LayoutContainerDescription.LayoutPanelType == LayoutPanelType.GridLayout)
            {
              foreach (var referenceDesc in viewReferenceDescs)
              {
                layoutPanelDesc.LayoutContainerDescription.RowCount += 1;
                referenceDesc.LayoutElementDescription.RowIndex = layoutPanelDesc.LayoutContainerDescription.RowCount - 1;
                referenceDesc.LayoutElementDescription.ColumnIndex = 0;
                referenceDesc.LayoutElementDescription.ColumnSpan = Math.Max(1, layoutPanelDesc.LayoutContainerDescription.ColumnCount);
              }
            }
          }
        }
      }
    }

    #region Support methods

    /// <summary>
    /// Gathers each panel's element arrays according to its type, and adds its ViewReferences
    /// whatever the type. Null arrays add nothing. The first matching type in the else-if chain
    /// decides which arrays are read.
    /// </summary>
    private List<ILayoutPanelElementDescription> GetAllElements(List<PanelBaseDescription> allPanels)
    {
      var allElements = new List<ILayoutPanelElementDescription>();

      foreach (var panelDesc in allPanels)
      {
        if (panelDesc is MessageListPanelDescription)
        {
          allElements.AddRange((panelDesc as MessageListPanelDescription).StatusDisplayElements ?? Enumerable.Empty<ILayoutPanelElementDescription>());
        }
        else if (panelDesc is StatusDisplayPanelDescription)
        {
          allElements.AddRange((panelDesc as StatusDisplayPanelDescription).StatusDisplayElements ?? Enumerable.Empty<ILayoutPanelElementDescription>());
        }
        else if (panelDesc is StatusControlPanelDescription)
        {
          allElements.AddRange((panelDesc as StatusControlPanelDescription).StatusDisplayElements ?? Enumerable.Empty<ILayoutPanelElementDescription>());
          allElements.AddRange((panelDesc as StatusControlPanelDescription).StatusControlElements ?? Enumerable.Empty<ILayoutPanelElementDescription>());
          allElements.AddRange((panelDesc as StatusControlPanelDescription).StatusButtonElements ?? Enumerable.Empty<ILayoutPanelElementDescription>());
          allElements.AddRange((panelDesc as StatusControlPanelDescription).StatusImageElements ?? Enumerable.Empty<ILayoutPanelElementDescription>());
        }
        else if (panelDesc is StatusButtonPanelDescription)
        {
          allElements.AddRange((panelDesc as StatusButtonPanelDescription).StatusDisplayElements ?? Enumerable.Empty<ILayoutPanelElementDescription>());
          allElements.AddRange((panelDesc as StatusButtonPanelDescription).StatusButtonElements ?? Enumerable.Empty<ILayoutPanelElementDescription>());
        }

        // A panel that matches none of the types above, such as an image or chart panel,
        // contributes only its view references.
        allElements.AddRange(panelDesc.ViewReferences ?? Enumerable.Empty<ILayoutPanelElementDescription>());
      }

      return allElements;
    }

    /// <summary>
    /// Returns a new list, so swapping a view's arrays later does not change a list already
    /// returned.
    /// </summary>
    private List<PanelBaseDescription> GetAllPanels(PresentationData data)
    {
      var allPanels = new List<PanelBaseDescription>();

      if (data.Views != null)
      {
        foreach (var viewDesc in data.Views)
        {
          allPanels.AddRange(this.GetAllPanelsOfView(viewDesc));
        }
      }

      return allPanels;
    }

    /// <summary>
    /// Panels come in a fixed order: message list, control, display, button, image, then chart.
    /// Null arrays are skipped.
    /// </summary>
    private List<PanelBaseDescription> GetAllPanelsOfView(ViewDescription view)
    {
      var allPanels = new List<PanelBaseDescription>();

      if (view.MessageListPanels != null)
      {
        allPanels.AddRange(view.MessageListPanels);
      }

      if (view.StatusControlPanels != null)
      {
        allPanels.AddRange(view.StatusControlPanels);
      }

      if (view.StatusDisplayPanels != null)
      {
        allPanels.AddRange(view.StatusDisplayPanels);
      }

      if (view.StatusButtonPanels != null)
      {
        allPanels.AddRange(view.StatusButtonPanels);
      }

      if (view.ImagePanels != null)
      {
        allPanels.AddRange(view.ImagePanels);
      }

      if (view.ChartPanels != null)
      {
        allPanels.AddRange(view.ChartPanels);
      }

      return allPanels;
    }

    /// <summary>
    /// Always returns a new array, so the caller must assign the result back. A null input gives a
    /// one-element array. Example: [a, b] plus c gives [a, b, c].
    /// </summary>
    private T[] AddArrayElement<T>(T[] elements, T newElement)
    {
      var list = new List<T>();
      if (elements != null)
      {
        list.AddRange(elements);
      }
      list.Add(newElement);
      return list.ToArray();
    }

    /// <summary>
    /// Replaces the panel's border, and for layout panels also the container, whatever was set
    /// before.
    /// </summary>
    private void ApplyPanelDefaultBorderAndSpacingAndLayout(PanelBaseDescription panelBaseDescription)
    {
      var borderDescription = new BorderDescription();
      panelBaseDescription.BorderDescription = borderDescription;
      borderDescription.BorderStrokeWidth = 1;
      borderDescription.IsTitleBorderVisible = true;
      borderDescription.OuterLeftMargin = 5;
      borderDescription.InnerTopMargin = 2;
      borderDescription.InnerBottomMargin = 2;
      borderDescription.VerticalBorderContentAlignment = VerticalAlignmentType.Top;

      // The container copies the old grid counts and panel type, with row spacing 5. Screen-group
      // containers use 10 instead.
      if (panelBaseDescription is LayoutPanelDescription)
      {
        var layoutPanelDesc = (LayoutPanelDescription)panelBaseDescription;

        layoutPanelDesc.LayoutContainerDescription = new LayoutContainerDescription();
        layoutPanelDesc.LayoutContainerDescription.RowSpacing = 5;
        layoutPanelDesc.LayoutContainerDescription.ColumnSpacing = 1;
        layoutPanelDesc.LayoutContainerDescription.ColumnCount = layoutPanelDesc.GridColumnCount;
        layoutPanelDesc.LayoutContainerDescription.RowCount = layoutPanelDesc.GridRowCount;
        layoutPanelDesc.LayoutContainerDescription.LayoutPanelType = layoutPanelDesc.LayoutPanelType;
      }

      // Works like the data-level step in UpgradeToBordersAndEnhancedLayout, but on the panel's
      // own appearances, so a per-panel separator also yields a per-panel PanelBorder entry with
      // the same colours.
      var itemAppearanceDescription = panelBaseDescription.ItemAppearances?.FirstOrDefault(a => a.ItemAppearanceType == ItemAppearanceType.MessageListSeparator);

      if (itemAppearanceDescription != null)
      {
        var borderPanelAppearanceDescription = new ItemAppearanceDescription();
        borderPanelAppearanceDescription.ItemAppearanceType = ItemAppearanceType.PanelBorder;
        panelBaseDescription.ItemAppearances = this.AddArrayElement(panelBaseDescription.ItemAppearances, borderPanelAppearanceDescription);
        borderPanelAppearanceDescription.BorderColor = itemAppearanceDescription.BorderColor;
        borderPanelAppearanceDescription.BackgroundColor = itemAppearanceDescription.BackgroundColor;
      }
    }

    /// <summary>
    /// Gives an element a thin border and a one-cell layout. Old grid positions are copied where
    /// the element has them, and buttons and paragraph-marked elements get extra styling.
    /// </summary>
    private void ApplyElementDefaultBorderAndLayout(ILayoutPanelElementDescription elementDescription)
    {
      var borderDescription = new BorderDescription();
      // borderDescription and elementDescription.BorderDescription are the same object, so the
      // later writes through either name affect the same border.
      elementDescription.BorderDescription = borderDescription;
      borderDescription.BorderStrokeWidth = 1;
      borderDescription.VerticalBorderContentAlignment = VerticalAlignmentType.Center;
      borderDescription.OuterLeftMargin = 2;
      borderDescription.OuterRightMargin = 2;

      var layoutElementDescription = new LayoutElementDescription();
      layoutElementDescription.ColumnSpan = 1;
      layoutElementDescription.RowSpan = 1;
      elementDescription.LayoutElementDescription = layoutElementDescription;

      if (elementDescription is LayoutPanelElementDescription)
      {
        var oldLayoutElementDescription = (LayoutPanelElementDescription)elementDescription;
        layoutElementDescription.ColumnIndex = oldLayoutElementDescription.GridColumnIndex;
        layoutElementDescription.RowIndex = oldLayoutElementDescription.GridRowIndex;
        // A GridColumnWidth of 0 would give a zero-width cell, so it is raised to 1 below.
        layoutElementDescription.ColumnSpan = oldLayoutElementDescription.GridColumnWidth;

        if (layoutElementDescription.ColumnSpan == 0)
        {
          layoutElementDescription.ColumnSpan = 1;
        }
      }

      // Buttons get a full 4-wide square frame with larger inner margins, which overrides the thin
      // defaults set above.
      if (elementDescription is StatusButtonElementDescription)
      {
        elementDescription.BorderDescription.IsRightBorderVisible = true;
        elementDescription.BorderDescription.IsLeftBorderVisible = true;
        elementDescription.BorderDescription.IsTopBorderVisible = true;
        elementDescription.BorderDescription.IsBottomBorderVisible = true;
        elementDescription.BorderDescription.BorderStrokeWidth = 4;
        elementDescription.BorderDescription.BorderCornerRadius = 0;
        elementDescription.BorderDescription.InnerTopMargin = 6;
        elementDescription.BorderDescription.InnerBottomMargin = 6;
        elementDescription.BorderDescription.InnerLeftMargin = 4;
        elementDescription.BorderDescription.InnerRightMargin = 4;
      }

      // Only display and control elements carry the paragraph flags read here. Other elements keep
      // the default margins.
      VisibilityDescription visibilityDescription = null;
      if (elementDescription is StatusDisplayElementDescription)
      {
        visibilityDescription = ((StatusDisplayElementDescription)elementDescription).VisibilityDescription;
      }
      else if (elementDescription is StatusControlElementDescription)
      {
        visibilityDescription = ((StatusControlElementDescription)elementDescription).VisibilityDescription;
      }

      if (visibilityDescription != null)
      {
        if (visibilityDescription.HasParagraphBefore)
        {
          // A paragraph before adds outer space above the element. A paragraph after adds inner
          // space below it, replacing the earlier InnerBottomMargin value.
          borderDescription.OuterTopMargin = 8;
        }

        if (visibilityDescription.HasParagraphAfter)
        {
          borderDescription.InnerBottomMargin = 8;
        }
      }
    }

    /// <summary>
    /// The arrays (ItemAppearances, ViewReferences, ScreenGroupElements) are shared with the source
    /// panel, not copied.
    /// </summary>
    private void CopyBasePanelProperties(PanelBaseDescription from, PanelBaseDescription to)
    {
      to.Id = from.Id;
      to.ItemAppearances = from.ItemAppearances;
      to.PositionIndex = from.PositionIndex;
      to.ViewReferences = from.ViewReferences;
      to.VisibilityDescription = from.VisibilityDescription;
      to.TextDescription = from.TextDescription;
      to.BorderDescription = from.BorderDescription;
      to.ScreenGroupElements = from.ScreenGroupElements;
    }

    /// <summary>
    /// Copies the grid fields and the current LayoutContainerDescription as well, which is why this
    /// must run after the container has been created.
    /// </summary>
    private void CopyLayoutPanelProperties(LayoutPanelDescription from, LayoutPanelDescription to)
    {
      this.CopyBasePanelProperties(from, to);
      to.GridColumnCount = from.GridColumnCount;
      to.GridRowCount = from.GridRowCount;
      to.LayoutPanelType = from.LayoutPanelType;
      to.LayoutContainerDescription = from.LayoutContainerDescription;
    }

    /// <summary>
    /// Sets fixed margins around the send button and the button-input indicator on every control
    /// panel present at this point.
    /// </summary>
    private void UpgradeToSendButtonLockPanelMargins(PresentationData data)
    {
      var allPanels = this.GetAllPanels(data);

      foreach (var panelDesc in allPanels.OfType<StatusControlPanelDescription>())
      {
        panelDesc.SendButtonLeftMargin = 2;
        panelDesc.SendButtonRightMargin = 2;
        panelDesc.SendButtonTopMargin = 5;
        panelDesc.SendButtonBottomMargin = 0;
        panelDesc.ButtonInputAllowedLeftMargin = 2;
        panelDesc.ButtonInputAllowedRightMargin = 2;
        panelDesc.ButtonInputAllowedTopMargin = 5;
        panelDesc.ButtonInputAllowedBottomMargin = 0;
      }
    }

    /// <summary>
    /// Links every screen group to the first view flagged IsRootView. If no view is flagged,
    /// nothing changes, and ScreenGroups is not created.
    /// </summary>
    private void UpgradeToScreenGroupSpecificRootView(PresentationData data)
    {
      var rootViewDesc = data?.Views?.FirstOrDefault(a => a.IsRootView);

      if (rootViewDesc != null)
      {
        // A null or empty ScreenGroups is replaced by a single default mobile group, so the root
        // view always ends up linked to at least one group.
        if (data.ScreenGroups == null || !data.ScreenGroups.Any())
        {
          data.ScreenGroups = new ScreenGroupDescription[] { this.CreateDefaultScreenGroupDescription() };
        }

        foreach (var screenGroupDesc in data.ScreenGroups)
        {
          screenGroupDesc.RootViewId = rootViewDesc.Id;
        }
      }
    }

    /// <summary>
    /// Builds the default mobile group. Its type is stored as the enum member's name, and its
    /// minimum width is taken from the designer screen width.
    /// </summary>
    private ScreenGroupDescription CreateDefaultScreenGroupDescription()
    {
      var screenGroup = DefaultScreenGroup.GetScreenGroup(DefaultScreenGroup.DefaultScreenGroupType.Mobile);
      return new ScreenGroupDescription()
      {
        MinScreenWidth = screenGroup.DesignerScreenWidth,
        ScreenGroupType = DefaultScreenGroup.DefaultScreenGroupType.Mobile.ToString(),
        ZoomFactor = screenGroup.ZoomFactor
      };
    }

    private void UpgradeToButtonHorizontalAlignments(PresentationData data)
    {
      var allPanels = this.GetAllPanels(data);

      foreach (var elementDesc in this.GetAllElements(allPanels))
      {
        var buttonElementDesc = elementDesc as StatusButtonElementDescription;
        if (buttonElementDesc != null)
        {
          // A button that shows both an image and text gets left-aligned text. Text only, image
          // only, or neither gives centred text.
          var hasImageDesc = buttonElementDesc.ImageDescription.ImageMode != StatusImageLabelImageMode.None;
          var hasTextDesc = buttonElementDesc.TextDescription.TextMode != StatusImageLabelTextMode.None;
          if (hasImageDesc && hasTextDesc)
          {
            buttonElementDesc.TextDescription.HorizontalAlignment = HorizontalAlignmentType.Left;
          }
          else
          {
            buttonElementDesc.TextDescription.HorizontalAlignment = HorizontalAlignmentType.Center;
          }
        }
      }
    }

    /// <summary>
    /// Sets a fixed 32 by 32 image size with a spacing of 5 on button and display elements; other
    /// element types keep their image settings.
    /// </summary>
    private void UpgradeToCustomImageSizes(PresentationData data)
    {
      var allPanels = this.GetAllPanels(data);

      foreach (var elementDesc in this.GetAllElements(allPanels))
      {
        var buttonElementDesc = elementDesc as StatusButtonElementDescription;
        if (buttonElementDesc != null)
        {
          buttonElementDesc.ImageDescription.Width = 32;
          buttonElementDesc.ImageDescription.Height = 32;
          buttonElementDesc.ImageDescription.DistanceBetweenTextAndImage = 5;
        }
        else
        {
          var displayElementDesc = elementDesc as StatusDisplayElementDescription;
          if (displayElementDesc != null)
          {
            displayElementDesc.ImageDescription.Width = 32;
            displayElementDesc.ImageDescription.Height = 32;
            displayElementDesc.ImageDescription.DistanceBetweenTextAndImage = 5;
          }
        }
      }
    }

    /// <summary>
    /// Replaces the text and image descriptions of every view reference with new objects, so any
    /// previous text or image settings on them are discarded.
    /// </summary>
    private void UpgradeToEnhancedViewReference(PresentationData data)
    {
      var allPanels = this.GetAllPanels(data);

      foreach (var elementDesc in this.GetAllElements(allPanels))
      {
        var viewReferenceDesc = elementDesc as ViewReferenceDescription;
        if (viewReferenceDesc != null)
        {
          viewReferenceDesc.IsContentUnderlined = true;
          viewReferenceDesc.TextDescription = new StatusImageLabelTextDescription()
          {
            TextMode = StatusImageLabelTextMode.Content,
            HorizontalAlignment = HorizontalAlignmentType.Left
          };
          // The icon is a dynamic 24 by 24 image placed to the right of the underlined,
          // left-aligned content text, with a gap of 5 between them.
          viewReferenceDesc.ImageDescription = new StatusImageLabelImageDescription()
          {
            ImageMode = StatusImageLabelImageMode.DynamicIcon,
            Width = 24,
            Height = 24,
            DistanceBetweenTextAndImage = 5,
            ImagePosition = ImagePositionType.Right
          };
        }
      }
    }

    #endregion
  }
}
