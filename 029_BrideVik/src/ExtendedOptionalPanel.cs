/*
 * Content control that carries a relevance flag, defaulting to true, and a text for the
 * not-relevant case. It has no logic of its own; what those values change on screen comes from the
 * default style that the static constructor ties to this type.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrideVik
{
    public class ExtendedOptionalPanel : ContentControl
    {
        static ExtendedOptionalPanel()
        {
            NotRelevantTextProperty = DependencyProperty.Register(
                "NotRelevantText", typeof(string), typeof(ExtendedOptionalPanel),
                new PropertyMetadata((PropertyChangedCallback) null));

            IsRelevantProperty =
                DependencyProperty.Register("IsRelevant", typeof(bool), typeof(ExtendedOptionalPanel),
                    new PropertyMetadata(true));

            // Makes WPF look up this control's default template under this type's key instead of
            // ContentControl's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ExtendedOptionalPanel),
                new FrameworkPropertyMetadata(typeof(ExtendedOptionalPanel)));
        }


        public ExtendedOptionalPanel()
        {
        }





        public string NotRelevantText
        {
            get { return (string) GetValue(NotRelevantTextProperty); }
            set { SetValue(NotRelevantTextProperty, value); }
        }


        public bool IsRelevant
        {
            get { return (bool) GetValue(IsRelevantProperty); }
            set { SetValue(IsRelevantProperty, value); }
        }

        public static readonly DependencyProperty NotRelevantTextProperty;

        public static readonly DependencyProperty IsRelevantProperty;
    }
}
