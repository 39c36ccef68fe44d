/*
 * Shows a 16-pixel icon whose image follows the IconType dependency property and whose tooltip
 * text is found when it is asked for. The constructor sets the Info image at once, and RefreshIcon
 * picks the real image on the first Loaded event and again whenever IconType changes after that.
 * When the base class raises ToolTipContentRequested, the icon first asks ToolTipTextRequest
 * subscribers for text and otherwise uses its own ToolTipText property.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;

namespace BrideVik
{
    public class SectionInfoIcon : InfoIcon
    {
        public class PropertyInfoIconToolTipRequestEventArgs:System.EventArgs
        {
            /// <summary>
            /// Backing field, so the setter can also record that a handler supplied text.
            /// </summary>
            private string m_ToolTipText;

            public bool IsToolTipTextProvided
            {
                get;
                private set;
            }

            public string ToolTipText
            {
                get
                {
                    return m_ToolTipText;
                }
                // Any assignment, even null or empty, counts as provided, so a handler that sets
                // null suppresses the ToolTipText fallback.
                set
                {
                    m_ToolTipText = value;
                    IsToolTipTextProvided = true;
                }
            }

        }

        public const string InfoImagePath = "/_Resources/_SectionInfoIcons\\DarkInfoHintToolTip.png";
        public const string WarningImagePath = "/_Resources/_SectionInfoIcons\\WarningHint.png";
        public const string StrongInfoImagePath = "/_Resources/_SectionInfoIcons\\StrongInfoHintToolTip.png";


        public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register("ToolTipText", typeof(string), typeof(SectionInfoIcon), new PropertyMetadata(null));
        /// <summary>
        /// The Info default matches the image the constructor loads, so an icon left at the default
        /// looks right before loading.
        /// </summary>
        public static readonly DependencyProperty IconTypeProperty = DependencyProperty.Register("IconType", typeof(SectionInfoIconType), typeof(SectionInfoIcon), new PropertyMetadata(SectionInfoIconType.Info, IconTypePropertyChangedCallback));
        public event System.EventHandler<PropertyInfoIconToolTipRequestEventArgs> ToolTipTextRequest;


        public string ToolTipText
        {
            get
            {
                return (string) GetValue(ToolTipTextProperty);

            }
            set
            {
                SetValue(ToolTipTextProperty,value);
            }
        }

        public SectionInfoIconType IconType
        {
            get
            {
                return (SectionInfoIconType)GetValue(IconTypeProperty);

            }
            set
            {
                SetValue(IconTypeProperty, value);
            }
        }

        /// <summary>
        /// Changes made before loading are dropped by RefreshIcon's IsLoaded check and applied
        /// later by the Loaded handler.
        /// </summary>
        private static void IconTypePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SectionInfoIcon)d).RefreshIcon();
        }

        public SectionInfoIcon()
        {
            Width = 16;
            Height = 16;
            BitmapImage img = UIUtilities.GetImageFromResource(Assembly.GetExecutingAssembly(), InfoImagePath);
            Source = img;
            ToolTipContentRequested += PropertyInfoIcon_ToolTipContentRequested;
            Loaded += PropertyInfoIcon_Loaded;
        }

        private void PropertyInfoIcon_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshIcon();

            // Removing the handler makes the refresh a one-time step; after that, image changes
            // arrive only through the IconType callback.
            Loaded -= PropertyInfoIcon_Loaded;
        }

        private void RefreshIcon()
        {
            // Before loading, the image set in the constructor stays in place.
            if (!IsLoaded)
            {
                return;
            }

            string imagePath = null;
            switch (IconType)
            {
                case SectionInfoIconType.Info:
                    imagePath = InfoImagePath;
                    break;

                case SectionInfoIconType.StrongInfo:
                    imagePath = StrongInfoImagePath;
                    break;

                case SectionInfoIconType.Warning:
                    imagePath = WarningImagePath;
                    break;
            }
            // An IconType value that matches no case leaves imagePath null, so Source becomes null
            // and no image is shown.
            BitmapImage img = string.IsNullOrEmpty(imagePath)?null: UIUtilities.GetImageFromResource(Assembly.GetExecutingAssembly(), imagePath);
            Source = img;
        }

        private void PropertyInfoIcon_ToolTipContentRequested(object sender, System.EventArgs e)
        {
            // New args on each request, so text a handler gave earlier never carries over.
            PropertyInfoIconToolTipRequestEventArgs eventArgs=new PropertyInfoIconToolTipRequestEventArgs();
            ToolTipTextRequest?.Invoke(this,eventArgs);
            // Example: with no handler setting text, the ToolTipText property is used; if handlers
            // set "A" then "B" on the shared args, "B" wins over the property.
            string toolTipText = eventArgs.IsToolTipTextProvided ? eventArgs.ToolTipText : ToolTipText;
           
            SetToolTipTextContent(toolTipText);
        }
    }
}
