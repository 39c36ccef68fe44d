/*
 * Builds the standard set of appearance defaults, marked in the class summary as taken from
 * release 1.28, as a three-level tree of plain strings. Each AppearanceElement128 is named for a
 * kind of screen element. It holds AppearanceItem128 groups, such as Border, HeaderText or
 * ButtonPressed, and each group holds AppearanceProperty128 name/value pairs. Two trailing strings
 * on each element give an object class name and a dotted creation-parameter reference; either
 * string can be empty. Every value is text, whether a colour such as "#FF252E54", a four-part list
 * such as "6,2,6,2", a number, or "True"/"False", so parsing and validation happen wherever the
 * list is used.
 */
namespace BrideVik.Shared.Upgrade_1_28
{
	//----------------------------------------------------------------------
	/// <summary>
	/// Provider for all standard appearance elements. Values are taken from release 1.28
	/// </summary>
	public static class AppearanceElementsProvider
	{
		//----------------------------------------------------------------------
		public static System.Collections.Generic.List<AppearanceElement128> GetAllAppearanceElements()
		{
			// Each call builds all 34 elements as new objects, so a caller can edit the returned
			// list without changing later results. Groups that look identical across elements,
			// such as the repeated Border groups, are separate instances and must be edited one by
			// one. ChartSeries has an empty item array. View, ViewFrame, ViewPlaceHolder, Template
			// and TemplateElement pass "" for both trailing strings. Image, Hyperlink,
			// MessageListPanel and ChartSeries pass "" only for the creation-parameter string.
			// Within an element, item and property names are not checked for duplicates, and the
			// list keeps this declaration order.
			return new System.Collections.Generic.List<AppearanceElement128>
			{
				   new AppearanceElement128("AbsoluteLayoutPanel",
					new AppearanceItem128[]
					{
						new AppearanceItem128("Border",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF252E54"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("StrokeThickness", "1"),
								new AppearanceProperty128("BorderPositionOptions", "TitleBorder"),
								new AppearanceProperty128("Margin", "0,0,0,0")
							   }),
						new AppearanceItem128("Panel",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "20"),
								new AppearanceProperty128("HorizontalAlignment", "Left")
							   }),
						new AppearanceItem128("TextCommandButton",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#FFD3D6DE"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("CornerRadius", "6,6,6,6"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("StrokeThickness", "2"),
								new AppearanceProperty128("Margin", "6,6,6,6"),
								new AppearanceProperty128("ImageHeight", "32"),
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "16")
							   })
					}, "ControlPanelObject", "ControlPanelObject.CreationParameterType.AbsoluteStyle"),

					new AppearanceElement128("GridLayoutPanel",
					new AppearanceItem128[]
					{
						new AppearanceItem128("Border",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF252E54"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("StrokeThickness", "1"),
								new AppearanceProperty128("BorderPositionOptions", "TitleBorder"),
								new AppearanceProperty128("Margin", "0,0,0,0")
							   }),
						new AppearanceItem128("Panel",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "20"),
								new AppearanceProperty128("HorizontalAlignment", "Left")
							   }),
						new AppearanceItem128("TextCommandButton",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#FFD3D6DE"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("CornerRadius", "6,6,6,6"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("StrokeThickness", "2"),
								new AppearanceProperty128("Margin", "6,6,6,6"),
								new AppearanceProperty128("ImageHeight", "32"),
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "16")
							   })
					}, "ControlPanelObject", "ControlPanelObject.CreationParameterType.GridStyle"),

					new AppearanceElement128("FlowLayoutPanel",
					new AppearanceItem128[]
					{
						new AppearanceItem128("Border",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF252E54"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("StrokeThickness", "1"),
								new AppearanceProperty128("BorderPositionOptions", "TitleBorder"),
								new AppearanceProperty128("Margin", "0,0,0,0")
							   }),
						new AppearanceItem128("Panel",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "20"),
								new AppearanceProperty128("HorizontalAlignment", "Left")
							   }),
						new AppearanceItem128("TextCommandButton",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#FFD3D6DE"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("CornerRadius", "6,6,6,6"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("StrokeThickness", "2"),
								new AppearanceProperty128("Margin", "6,6,6,6"),
								new AppearanceProperty128("ImageHeight", "32"),
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "16")
							   })
					}, "ControlPanelObject", "ControlPanelObject.CreationParameterType.FlowStyle"),

					new AppearanceElement128("Text",
					new AppearanceItem128[]
					{
						new AppearanceItem128("Border",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF252E54"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("StrokeThickness", "0"),
								new AppearanceProperty128("BorderPositionOptions", "All"),
								new AppearanceProperty128("Margin", "0,0,0,0")
							   }),
						new AppearanceItem128("HeaderText",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "14"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center")
							   })
					}, "StatusElementObject", "StatusElementObject.CreationParameterType.TextObject"),

					new AppearanceElement128("Rectangle",
					new AppearanceItem128[]
					{
						new AppearanceItem128("Shape",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#FFD3D6DE"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("CornerRadius", "6,6,6,6"),
								new AppearanceProperty128("StrokeThickness", "2")
							   })
					}, "ShapeElementObject", "ShapeElementObject.CreationParameterType.Rectangle"),

					new AppearanceElement128("Ellipse",
					new AppearanceItem128[]
					{
						new AppearanceItem128("Shape",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#FFD3D6DE"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("StrokeThickness", "2")
							   })
					}, "ShapeElementObject", "ShapeElementObject.CreationParameterType.Ellipse"),

					new AppearanceElement128("Polygon",
					new AppearanceItem128[]
					{
						new AppearanceItem128("Shape",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#FFD3D6DE"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("StrokeThickness", "2")
							   })
					}, "ShapeElementObject", "ShapeElementObject.CreationParameterType.Polygon"),

					new AppearanceElement128("Line",
					new AppearanceItem128[]
					{
						new AppearanceItem128("Shape",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("StrokeThickness", "2")
							   })
					}, "ShapeElementObject", "ShapeElementObject.CreationParameterType.Line"),

					new AppearanceElement128("Image",
					new AppearanceItem128[]
					{
						new AppearanceItem128("Border",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF252E54"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("StrokeThickness", "0"),
								new AppearanceProperty128("BorderPositionOptions", "All"),
								new AppearanceProperty128("Margin", "0,0,0,0")
							   })
					}, "ImageElementObject", ""),

					new AppearanceElement128("NumericDisplay",
					new AppearanceItem128[]
					{
						new AppearanceItem128("Border",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF252E54"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("StrokeThickness", "0"),
								new AppearanceProperty128("BorderPositionOptions", "All"),
								new AppearanceProperty128("Margin", "0,0,0,0")
							   }),
						new AppearanceItem128("HeaderText",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "14"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("Orientation", "Vertical"),
								new AppearanceProperty128("OrientationItemExtent", "50")
							   }),
						new AppearanceItem128("Text",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Normal"),
								new AppearanceProperty128("FontSize", "16"),
								new AppearanceProperty128("BackgroundColor", "#FFF2F4F8"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("StrokeThickness", "1"),
								new AppearanceProperty128("CornerRadius", "3,3,3,3"),
								new AppearanceProperty128("Margin", "6,2,6,2"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("ImageDistance", "2")
							   }),
						new AppearanceItem128("Image",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ImageWidth", "24"),
								new AppearanceProperty128("ImageHeight", "24"),
								new AppearanceProperty128("ImageDistance", "2"),
								new AppearanceProperty128("ImagePosition", "Left"),
								new AppearanceProperty128("HorizontalAlignment", "Center"),
								new AppearanceProperty128("VerticalAlignment", "Center")
							   }),
						new AppearanceItem128("Symbol",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ImageWidth", "16"),
								new AppearanceProperty128("ImageDistance", "2"),
								new AppearanceProperty128("VerticalAlignment", "Center")
							   })
					}, "StatusElementObject", "StatusElementObject.CreationParameterType.NumericDisplay"),

					new AppearanceElement128("TextDisplay",
					new AppearanceItem128[]
					{
						new AppearanceItem128("Border",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF252E54"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("StrokeThickness", "0"),
								new AppearanceProperty128("BorderPositionOptions", "All"),
								new AppearanceProperty128("Margin", "0,0,0,0")
							   }),
						new AppearanceItem128("HeaderText",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "14"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("Orientation", "Vertical"),
								new AppearanceProperty128("OrientationItemExtent", "50")
							   }),
						new AppearanceItem128("Text",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Normal"),
								new AppearanceProperty128("FontSize", "16"),
								new AppearanceProperty128("BackgroundColor", "#FFF2F4F8"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("StrokeThickness", "1"),
								new AppearanceProperty128("CornerRadius", "3,3,3,3"),
								new AppearanceProperty128("Margin", "6,2,6,2"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("ImageDistance", "2")
							   }),
						new AppearanceItem128("Image",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ImageWidth", "24"),
								new AppearanceProperty128("ImageHeight", "24"),
								new AppearanceProperty128("ImageDistance", "2"),
								new AppearanceProperty128("ImagePosition", "Left"),
								new AppearanceProperty128("HorizontalAlignment", "Center"),
								new AppearanceProperty128("VerticalAlignment", "Center")
							   }),
						new AppearanceItem128("Symbol",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ImageWidth", "16"),
								new AppearanceProperty128("ImageDistance", "2"),
								new AppearanceProperty128("VerticalAlignment", "Center")
							   })
					}, "StatusElementObject", "StatusElementObject.CreationParameterType.TextDisplay"),

					new AppearanceElement128("DateTimeDisplay",
					new AppearanceItem128[]
					{
						new AppearanceItem128("Border",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF252E54"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("StrokeThickness", "0"),
								new AppearanceProperty128("BorderPositionOptions", "All"),
								new AppearanceProperty128("Margin", "0,0,0,0")
							   }),
						new AppearanceItem128("HeaderText",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "14"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("Orientation", "Vertical"),
								new AppearanceProperty128("OrientationItemExtent", "50")
							   }),
						new AppearanceItem128("Text",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Normal"),
								new AppearanceProperty128("FontSize", "16"),
								new AppearanceProperty128("BackgroundColor", "#FFF2F4F8"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("StrokeThickness", "1"),
								new AppearanceProperty128("CornerRadius", "3,3,3,3"),
								new AppearanceProperty128("Margin", "6,2,6,2"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("ImageDistance", "2")
							   }),
						new AppearanceItem128("Image",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ImageWidth", "24"),
								new AppearanceProperty128("ImageHeight", "24"),
								new AppearanceProperty128("ImageDistance", "2"),
								new AppearanceProperty128("ImagePosition", "Left"),
								new AppearanceProperty128("HorizontalAlignment", "Center"),
								new AppearanceProperty128("VerticalAlignment", "Center")
							   }),
						new AppearanceItem128("Symbol",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ImageWidth", "16"),
								new AppearanceProperty128("ImageDistance", "2"),
								new AppearanceProperty128("VerticalAlignment", "Center")
							   })
					}, "StatusElementObject", "StatusElementObject.CreationParameterType.DateTimeDisplay"),

					new AppearanceElement128("ColumnBarDisplay",
					new AppearanceItem128[]
					{
						new AppearanceItem128("Border",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF252E54"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("StrokeThickness", "0"),
								new AppearanceProperty128("BorderPositionOptions", "All"),
								new AppearanceProperty128("Margin", "0,0,0,0")
							   }),
						new AppearanceItem128("HeaderText",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "14"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("Orientation", "Vertical"),
								new AppearanceProperty128("OrientationItemExtent", "50")
							   }),
						new AppearanceItem128("SimpleSlider",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#FFF2F4F8"),
								new AppearanceProperty128("ForegroundColor", "#FF0090FF"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("StrokeThickness", "1"),
								new AppearanceProperty128("CornerRadius", "3,3,3,3"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("ImageDistance", "2")
							   }),
						new AppearanceItem128("SimpleSliderValue",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Normal"),
								new AppearanceProperty128("FontSize", "16"),
								new AppearanceProperty128("ImageDistance", "6")
							   }),
						new AppearanceItem128("Image",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ImageWidth", "24"),
								new AppearanceProperty128("ImageHeight", "24"),
								new AppearanceProperty128("ImageDistance", "2"),
								new AppearanceProperty128("ImagePosition", "Left"),
								new AppearanceProperty128("HorizontalAlignment", "Center"),
								new AppearanceProperty128("VerticalAlignment", "Center")
							   }),
						new AppearanceItem128("Symbol",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ImageWidth", "16"),
								new AppearanceProperty128("ImageDistance", "2"),
								new AppearanceProperty128("VerticalAlignment", "Center")
							   })
					}, "StatusElementObject", "StatusElementObject.CreationParameterType.ColumnBarDisplay"),

					new AppearanceElement128("NumericInput",
					new AppearanceItem128[]
					{
						new AppearanceItem128("Border",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF252E54"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("StrokeThickness", "0"),
								new AppearanceProperty128("BorderPositionOptions", "All"),
								new AppearanceProperty128("Margin", "0,0,0,0")
							   }),
						new AppearanceItem128("HeaderText",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "14"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("Orientation", "Vertical"),
								new AppearanceProperty128("OrientationItemExtent", "50")
							   }),
						new AppearanceItem128("Text",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Normal"),
								new AppearanceProperty128("FontSize", "16"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("ImageDistance", "2")
							   }),
						new AppearanceItem128("Entry",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Normal"),
								new AppearanceProperty128("FontSize", "16"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("BackgroundColor", "#FFFFFFFF"),
								new AppearanceProperty128("StrokeThickness", "1"),
								new AppearanceProperty128("CornerRadius", "3,3,3,3"),
								new AppearanceProperty128("Margin", "6,2,6,2"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("ImageDistance", "2")
							   }),
						new AppearanceItem128("ScanButton",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#FFD3D6DE"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("CornerRadius", "3,3,3,3"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("StrokeThickness", "2"),
								new AppearanceProperty128("ImageWidth", "32"),
								new AppearanceProperty128("ImageDistance", "5"),
								new AppearanceProperty128("ForegroundColor", "#FF252E54")
							   })
					}, "ControlElementObject", "ControlElementObject.CreationParameterType.NumericInput"),

					new AppearanceElement128("NumericStepperInput",
					new AppearanceItem128[]
					{
						new AppearanceItem128("Border",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF252E54"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("StrokeThickness", "0"),
								new AppearanceProperty128("BorderPositionOptions", "All"),
								new AppearanceProperty128("Margin", "0,0,0,0")
							   }),
						new AppearanceItem128("HeaderText",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "14"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("Orientation", "Vertical"),
								new AppearanceProperty128("OrientationItemExtent", "50")
							   }),
						new AppearanceItem128("Text",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Normal"),
								new AppearanceProperty128("FontSize", "16"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("ImageDistance", "2")
							   }),
						new AppearanceItem128("Entry",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Normal"),
								new AppearanceProperty128("FontSize", "16"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("BackgroundColor", "#FFFFFFFF"),
								new AppearanceProperty128("StrokeThickness", "1"),
								new AppearanceProperty128("CornerRadius", "3,3,3,3"),
								new AppearanceProperty128("Margin", "6,2,6,2"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("ImageDistance", "2")
							   }),
						new AppearanceItem128("StepperButton",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#FFD3D6DE"),
								new AppearanceProperty128("ImageWidth", "24"),
								new AppearanceProperty128("ForegroundColor", "#FF252E54")
							   })
					}, "ControlElementObject", "ControlElementObject.CreationParameterType.NumericStepperInput"),

					new AppearanceElement128("TextInput",
					new AppearanceItem128[]
					{
						new AppearanceItem128("Border",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF252E54"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("StrokeThickness", "0"),
								new AppearanceProperty128("BorderPositionOptions", "All"),
								new AppearanceProperty128("Margin", "0,0,0,0")
							   }),
						new AppearanceItem128("HeaderText",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "14"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("Orientation", "Vertical"),
								new AppearanceProperty128("OrientationItemExtent", "50")
							   }),
						new AppearanceItem128("Text",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Normal"),
								new AppearanceProperty128("FontSize", "16"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("ImageDistance", "2")
							   }),
						new AppearanceItem128("Entry",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Normal"),
								new AppearanceProperty128("FontSize", "16"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("BackgroundColor", "#FFFFFFFF"),
								new AppearanceProperty128("StrokeThickness", "1"),
								new AppearanceProperty128("CornerRadius", "3,3,3,3"),
								new AppearanceProperty128("Margin", "6,2,6,2"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("ImageDistance", "2")
							   }),
						new AppearanceItem128("ScanButton",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#FFD3D6DE"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("CornerRadius", "3,3,3,3"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("StrokeThickness", "2"),
								new AppearanceProperty128("ImageWidth", "32"),
								new AppearanceProperty128("ImageDistance", "5"),
								new AppearanceProperty128("ForegroundColor", "#FF252E54")
							   })
					}, "ControlElementObject", "ControlElementObject.CreationParameterType.TextInput"),

					new AppearanceElement128("DropDownListInput",
					new AppearanceItem128[]
					{
						new AppearanceItem128("Border",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF252E54"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("StrokeThickness", "0"),
								new AppearanceProperty128("BorderPositionOptions", "All"),
								new AppearanceProperty128("Margin", "0,0,0,0")
							   }),
						new AppearanceItem128("HeaderText",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "14"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("Orientation", "Vertical"),
								new AppearanceProperty128("OrientationItemExtent", "50")
							   }),
						new AppearanceItem128("Text",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Normal"),
								new AppearanceProperty128("FontSize", "16"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("ImageDistance", "2")
							   }),
						new AppearanceItem128("Entry",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Normal"),
								new AppearanceProperty128("FontSize", "16"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("BackgroundColor", "#FFFFFFFF"),
								new AppearanceProperty128("StrokeThickness", "1"),
								new AppearanceProperty128("CornerRadius", "3,3,3,3"),
								new AppearanceProperty128("Margin", "6,2,6,2"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("ImageDistance", "2")
							   }),
						new AppearanceItem128("DropDownButton",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ImageWidth", "24"),
								new AppearanceProperty128("ForegroundColor", "#FF252E54")
							   })
					}, "ControlElementObject", "ControlElementObject.CreationParameterType.DropDownListInput"),

					new AppearanceElement128("DateTimeInput",
					new AppearanceItem128[]
					{
						new AppearanceItem128("Border",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF252E54"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("StrokeThickness", "0"),
								new AppearanceProperty128("BorderPositionOptions", "All"),
								new AppearanceProperty128("Margin", "0,0,0,0")
							   }),
						new AppearanceItem128("HeaderText",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "14"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("Orientation", "Vertical"),
								new AppearanceProperty128("OrientationItemExtent", "50")
							   }),
						new AppearanceItem128("Text",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Normal"),
								new AppearanceProperty128("FontSize", "16"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("ImageDistance", "2")
							   }),
						new AppearanceItem128("Entry",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Normal"),
								new AppearanceProperty128("FontSize", "16"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("BackgroundColor", "#FFFFFFFF"),
								new AppearanceProperty128("StrokeThickness", "1"),
								new AppearanceProperty128("CornerRadius", "3,3,3,3"),
								new AppearanceProperty128("Margin", "6,2,6,2"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("ImageDistance", "2")
							   }),
						new AppearanceItem128("DropDownButton",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ImageWidth", "24"),
								new AppearanceProperty128("ForegroundColor", "#FF252E54")
							   })
					}, "ControlElementObject", "ControlElementObject.CreationParameterType.DateTimeInput"),

					new AppearanceElement128("SimpleSliderInput",
					new AppearanceItem128[]
					{
						new AppearanceItem128("Border",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF252E54"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("StrokeThickness", "0"),
								new AppearanceProperty128("BorderPositionOptions", "All"),
								new AppearanceProperty128("Margin", "0,0,0,0")
							   }),
						new AppearanceItem128("HeaderText",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "14"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("Orientation", "Vertical"),
								new AppearanceProperty128("OrientationItemExtent", "50")
							   }),
						new AppearanceItem128("Text",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Normal"),
								new AppearanceProperty128("FontSize", "16"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("ImageDistance", "2")
							   }),
						new AppearanceItem128("SimpleSlider",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#FFFFFFFF"),
								new AppearanceProperty128("ForegroundColor", "#FF0090FF"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("StrokeThickness", "1"),
								new AppearanceProperty128("CornerRadius", "3,3,3,3"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("ImageDistance", "2")
							   }),
						new AppearanceItem128("SimpleSliderValue",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Normal"),
								new AppearanceProperty128("FontSize", "16"),
								new AppearanceProperty128("ImageDistance", "6")
							   })
					}, "ControlElementObject", "ControlElementObject.CreationParameterType.SimpleSliderInput"),

					new AppearanceElement128("ControlButton",
					new AppearanceItem128[]
					{
						new AppearanceItem128("ButtonCommon",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("Margin", "4,6,4,6")
							   }),
						new AppearanceItem128("HeaderTextCommon",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("HorizontalAlignment", "Center"),
								new AppearanceProperty128("VerticalAlignment", "Center")
							   }),
						new AppearanceItem128("ImageCommon",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ImageWidth", "24"),
								new AppearanceProperty128("ImageHeight", "24"),
								new AppearanceProperty128("ImageDistance", "5"),
								new AppearanceProperty128("ImagePosition", "LeftOfTheText"),
								new AppearanceProperty128("HorizontalAlignment", "Center"),
								new AppearanceProperty128("VerticalAlignment", "Center")
							   }),
						new AppearanceItem128("ButtonDefault",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#FFD3D6DE"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("StrokeThickness", "2"),
								new AppearanceProperty128("CornerRadius", "6,6,6,6"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("BorderPositionOptions", "All")
							   }),
								   new AppearanceItem128("HeaderTextDefault",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "16")
							   }),
						new AppearanceItem128("ButtonPressed",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#FFF2F4F8"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("StrokeThickness", "2"),
								new AppearanceProperty128("CornerRadius", "6,6,6,6"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("BorderPositionOptions", "All")
							   }),
						new AppearanceItem128("HeaderTextPressed",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "16")
							   })
					}, "ButtonElementObject", "ButtonElementObject.CreationParameterType.ControlButton"),

					new AppearanceElement128("StateButton",
					new AppearanceItem128[]
					{
						new AppearanceItem128("ButtonCommon",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("Margin", "4,6,4,6")
							   }),
						new AppearanceItem128("HeaderTextCommon",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("HorizontalAlignment", "Center"),
								new AppearanceProperty128("VerticalAlignment", "Center")
							   }),
						new AppearanceItem128("ImageCommon",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ImageWidth", "24"),
								new AppearanceProperty128("ImageHeight", "24"),
								new AppearanceProperty128("ImageDistance", "5"),
								new AppearanceProperty128("ImagePosition", "LeftOfTheText"),
								new AppearanceProperty128("HorizontalAlignment", "Center"),
								new AppearanceProperty128("VerticalAlignment", "Center")
							   }),
						new AppearanceItem128("ButtonDefault",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#FFF2F4F8"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("StrokeThickness", "2"),
								new AppearanceProperty128("CornerRadius", "6,6,6,6"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("BorderPositionOptions", "All")
							   }),
						new AppearanceItem128("HeaderTextDefault",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "16")
							   }),
						new AppearanceItem128("ButtonPressed",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#FFFFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("StrokeThickness", "2"),
								new AppearanceProperty128("CornerRadius", "6,6,6,6"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("BorderPositionOptions", "All")
							   }),
						new AppearanceItem128("HeaderTextPressed",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "16")
							   })
					}, "ButtonElementObject", "ButtonElementObject.CreationParameterType.StateButton"),

					new AppearanceElement128("Switch",
					new AppearanceItem128[]
					{
						new AppearanceItem128("ImageCommon",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ImageWidth", "24"),
								new AppearanceProperty128("IsAutoImageWidthEnabled", "True"),
								new AppearanceProperty128("Margin", "0,0,0,0")
							   }),
						new AppearanceItem128("ButtonDefault",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#FFF2F4F8"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("StrokeThickness", "2"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "True")
							   }),
						new AppearanceItem128("HeaderTextDefault",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "16")
							   }),
						new AppearanceItem128("ImageDefault",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#FFD3D6DE"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("StrokeThickness", "2"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "True")
							   }),
						new AppearanceItem128("ButtonPressed",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#FFFFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("StrokeThickness", "2"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "True")
							   }),
						new AppearanceItem128("HeaderTextPressed",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "16")
							   }),
						new AppearanceItem128("ImagePressed",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#FFD3D6DE"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("StrokeThickness", "2"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "True")
							   })
					}, "ButtonElementObject", "ButtonElementObject.CreationParameterType.Switch"),

					new AppearanceElement128("CheckBox",
					new AppearanceItem128[]
					{
						new AppearanceItem128("ButtonCommon",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("Margin", "0,0,0,0"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center")
							   }),
						new AppearanceItem128("HeaderTextCommon",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("HorizontalAlignment", "Center"),
								new AppearanceProperty128("VerticalAlignment", "Center")
							   }),
						new AppearanceItem128("ImageCommon",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ImageWidth", "24"),
								new AppearanceProperty128("ImagePosition", "Left"),
								new AppearanceProperty128("ImageDistance", "10")
							   }),
						new AppearanceItem128("ButtonDefault",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF7C8198"),
								new AppearanceProperty128("StrokeThickness", "0"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("BorderPositionOptions", "All")
							   }),
						new AppearanceItem128("HeaderTextDefault",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "14")
							   }),
						new AppearanceItem128("ImageDefault",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("BackgroundColor", "#FFFFFFFF"),
								new AppearanceProperty128("StrokeThickness", "2"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0")
							   }),
						new AppearanceItem128("ButtonPressed",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF252E54"),
								new AppearanceProperty128("StrokeThickness", "0"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("BorderPositionOptions", "All")
							   }),
						new AppearanceItem128("HeaderTextPressed",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "14")
							   }),
						new AppearanceItem128("ImagePressed",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("BackgroundColor", "#FFFFFFFF"),
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("StrokeThickness", "2"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0")
							   })
					}, "ButtonElementObject", "ButtonElementObject.CreationParameterType.CheckBox"),

					new AppearanceElement128("RadioButton",
					new AppearanceItem128[]
					{
						new AppearanceItem128("ButtonCommon",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("Margin", "0,0,0,0"),
								new AppearanceProperty128("HorizontalAlignment", "Left"),
								new AppearanceProperty128("VerticalAlignment", "Center")
							   }),
						new AppearanceItem128("HeaderTextCommon",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("HorizontalAlignment", "Center"),
								new AppearanceProperty128("VerticalAlignment", "Center")
							   }),
						new AppearanceItem128("ImageCommon",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ImageWidth", "24"),
								new AppearanceProperty128("ImagePosition", "Left"),
								new AppearanceProperty128("ImageDistance", "10")
							   }),
						new AppearanceItem128("ButtonDefault",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF7C8198"),
								new AppearanceProperty128("StrokeThickness", "0"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("BorderPositionOptions", "All")
							   }),
						new AppearanceItem128("HeaderTextDefault",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "14")
							   }),
						new AppearanceItem128("ImageDefault",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("BackgroundColor", "#FFFFFFFF"),
								new AppearanceProperty128("StrokeThickness", "2")
							   }),
						new AppearanceItem128("ButtonPressed",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF252E54"),
								new AppearanceProperty128("StrokeThickness", "0"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("BorderPositionOptions", "All")
							   }),
						new AppearanceItem128("HeaderTextPressed",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "14")
							   }),
						new AppearanceItem128("ImagePressed",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("BackgroundColor", "#FFFFFFFF"),
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("StrokeThickness", "2")
							   })
					}, "ButtonElementObject", "ButtonElementObject.CreationParameterType.RadioButton"),

					new AppearanceElement128("ViewReference",
					new AppearanceItem128[]
					{
						new AppearanceItem128("ViewLinkCommon",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("Margin", "4,6,4,6")
							   }),
						new AppearanceItem128("HeaderTextCommon",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("HorizontalAlignment", "Center"),
								new AppearanceProperty128("VerticalAlignment", "Center")
							   }),
						new AppearanceItem128("ImageCommon",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ImageWidth", "24"),
								new AppearanceProperty128("ImageHeight", "24"),
								new AppearanceProperty128("ImageDistance", "5"),
								new AppearanceProperty128("ImagePosition", "LeftOfTheText"),
								new AppearanceProperty128("HorizontalAlignment", "Center"),
								new AppearanceProperty128("VerticalAlignment", "Center")
							   }),
						new AppearanceItem128("ViewLink",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#FFD3D6DE"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("StrokeThickness", "1"),
								new AppearanceProperty128("CornerRadius", "6,6,6,6"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("BorderPositionOptions", "All")
							   }),
						new AppearanceItem128("HeaderTextDefault",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Normal"),
								new AppearanceProperty128("FontSize", "16"),
								new AppearanceProperty128("IsUnderlined", "False")
							   }),
						new AppearanceItem128("ViewLinkSelected",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#FF252E54"),
								new AppearanceProperty128("BorderColor", "#FF252E54"),
								new AppearanceProperty128("StrokeThickness", "0"),
								new AppearanceProperty128("CornerRadius", "6,6,6,6"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("BorderPositionOptions", "All")
							   }),
						new AppearanceItem128("HeaderTextPressed",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FFFFFFFF"),
								new AppearanceProperty128("FontStyleType", "Normal"),
								new AppearanceProperty128("FontSize", "16"),
								new AppearanceProperty128("IsUnderlined", "False")
							   })
					}, "ViewReferenceObject", "ViewReferenceObject.CreationParameterType.ButtonStyle"),

					new AppearanceElement128("Hyperlink",
					new AppearanceItem128[]
					{
						new AppearanceItem128("Border",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF252E54"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("StrokeThickness", "0"),
								new AppearanceProperty128("BorderPositionOptions", "All"),
								new AppearanceProperty128("Margin", "0,0,0,0")
							   }),
						new AppearanceItem128("Text",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Normal"),
								new AppearanceProperty128("FontSize", "16"),
								new AppearanceProperty128("HorizontalAlignment", "Center"),
								new AppearanceProperty128("VerticalAlignment", "Center"),
								new AppearanceProperty128("IsUnderlined", "True")
							   }),
						new AppearanceItem128("Image",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ImageWidth", "24"),
								new AppearanceProperty128("ImageHeight", "24"),
								new AppearanceProperty128("ImageDistance", "5"),
								new AppearanceProperty128("ImagePosition", "LeftOfTheText"),
								new AppearanceProperty128("HorizontalAlignment", "Center"),
								new AppearanceProperty128("VerticalAlignment", "Center")
							   })
					}, "HyperlinkElementObject", ""),

					new AppearanceElement128("MessageListPanel",
					new AppearanceItem128[]
					{
						new AppearanceItem128("Border",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF252E54"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("StrokeThickness", "1"),
								new AppearanceProperty128("BorderPositionOptions", "TitleBorder"),
								new AppearanceProperty128("Margin", "0,0,0,0")
							   }),
						new AppearanceItem128("Panel",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "20"),
								new AppearanceProperty128("HorizontalAlignment", "Left")
							   }),
						new AppearanceItem128("ViewLink",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "14"),
								new AppearanceProperty128("IsUnderlined", "True")
							   })
					}, "MessageListPanelObject", ""),

					new AppearanceElement128("ChartPanel",
					new AppearanceItem128[]
					{
						new AppearanceItem128("Border",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF252E54"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("StrokeThickness", "1"),
								new AppearanceProperty128("BorderPositionOptions", "TitleBorder"),
								new AppearanceProperty128("Margin", "6,0,0,0")
							   }),
						new AppearanceItem128("Panel",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "20"),
								new AppearanceProperty128("HorizontalAlignment", "Left")
							   }),
						new AppearanceItem128("Text",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontSize", "14")
							   }),
						new AppearanceItem128("ImageCommandButton",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#FFD3D6DE"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("CornerRadius", "3,3,3,3"),
								new AppearanceProperty128("StrokeThickness", "2"),
								new AppearanceProperty128("ImageWidth", "32"),
								new AppearanceProperty128("ImageDistance", "4"),
								new AppearanceProperty128("ForegroundColor", "#FF252E54")
							   })
					}, "ChartPanelObject", "ChartPanelObject.CreationParameterType.TimeChart"),

				new AppearanceElement128("ChartSeries",new AppearanceItem128[]{}, "ChartSeriesObject", ""),
				new AppearanceElement128("View",
				new AppearanceItem128[]
				{
					new AppearanceItem128("View",
						   new AppearanceProperty128[]
						   {
								new AppearanceProperty128("BackgroundColor", "#FFFFFFFF")
						   }),
					new AppearanceItem128("ViewTitle",
						   new AppearanceProperty128[]
						   {
								new AppearanceProperty128("ForegroundColor", "#FFFFFFFF"),
								new AppearanceProperty128("BackgroundColor", "#FFA7ABBB"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "24")
						   }),
					new AppearanceItem128("ControlInputLock",
						   new AppearanceProperty128[]
						   {
								new AppearanceProperty128("BackgroundColor", "#FFD3D6DE"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("CornerRadius", "3,3,3,3"),
								new AppearanceProperty128("StrokeThickness", "2"),
								new AppearanceProperty128("ImageWidth", "48"),
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("ImageDistance", "8")
						   })
				}, "", ""),

				new AppearanceElement128("ViewFrame",
				new AppearanceItem128[]
				{
					new AppearanceItem128("ViewFrame",
						   new AppearanceProperty128[]
						   {
								new AppearanceProperty128("BackgroundColor", "#FFFFFFFF")
						   })
				}, "", ""),

				new AppearanceElement128("ViewPlaceHolder",
				new AppearanceItem128[]
				{
					new AppearanceItem128("Border",
						   new AppearanceProperty128[]
						   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF252E54"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("StrokeThickness", "0"),
								new AppearanceProperty128("BorderPositionOptions", "All"),
								new AppearanceProperty128("Margin", "0,0,0,0")
						   })
				}, "", ""),

				new AppearanceElement128("Template",
				new AppearanceItem128[]
				{
					new AppearanceItem128("Border",
						   new AppearanceProperty128[]
						   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF252E54"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("StrokeThickness", "0"),
								new AppearanceProperty128("BorderPositionOptions", "All"),
								new AppearanceProperty128("Margin", "0,0,0,0"),
							   }),
					new AppearanceItem128("Panel",
						   new AppearanceProperty128[]
						   {
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "20"),
								new AppearanceProperty128("HorizontalAlignment", "Left")
						   }),
					new AppearanceItem128("TextCommandButton",
						   new AppearanceProperty128[]
						   {
								new AppearanceProperty128("BackgroundColor", "#FFD3D6DE"),
								new AppearanceProperty128("BorderColor", "#FF7B8299"),
								new AppearanceProperty128("CornerRadius", "6,6,6,6"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("StrokeThickness", "2"),
								new AppearanceProperty128("Margin", "6,6,6,6"),
								new AppearanceProperty128("ImageHeight", "32"),
								new AppearanceProperty128("ForegroundColor", "#FF252E54"),
								new AppearanceProperty128("FontStyleType", "Bold"),
								new AppearanceProperty128("FontSize", "16")
						   })
				}, "", ""),

					new AppearanceElement128("TemplateElement",
					new AppearanceItem128[]
					{
						new AppearanceItem128("Border",
							   new AppearanceProperty128[]
							   {
								new AppearanceProperty128("BackgroundColor", "#00FFFFFF"),
								new AppearanceProperty128("BorderColor", "#FF252E54"),
								new AppearanceProperty128("CornerRadius", "0,0,0,0"),
								new AppearanceProperty128("IsAutoCornerRadiusEnabled", "False"),
								new AppearanceProperty128("StrokeThickness", "0"),
								new AppearanceProperty128("BorderPositionOptions", "All"),
								new AppearanceProperty128("Margin", "0,0,0,0"),
							   }),
					}, "", "")
				};
		}
	}
}
