/*
 * Extends the group box with a header made of a TextBlock that is rebuilt in code whenever the
 * header text, foreground or background changes. The font weight is reached through a binding to
 * the control, so it needs no rebuild. The header text can be set directly or derived from
 * MultiLanguageText, which binds HeaderText at runtime and shows the key itself in the designer.
 * Two static properties supply fixed margins of 10 above and 6 to the left.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrideVik
{
    public class ExtendedGroupBox : GroupBox
    {
        /// <summary>
        /// Defaults to Styles.Theme.UnifiedEBrush. Change callbacks fire only on an actual change,
        /// so a group box that never has HeaderText, HeaderForeground or HeaderBackground changed
        /// never gets the TextBlock header.
        /// </summary>
        public static readonly DependencyProperty HeaderForegroundProperty =
            DependencyProperty.Register(
                "HeaderForeground",
                typeof(Brush),
                typeof(ExtendedGroupBox),
                new PropertyMetadata(Styles.Theme.UnifiedEBrush, HeaderForegroundPropertyChangedCallback));

        public static readonly DependencyProperty HeaderBackgroundProperty =
            DependencyProperty.Register(
                "HeaderBackground",
                typeof(Brush),
                typeof(ExtendedGroupBox),
                new PropertyMetadata(null, HeaderBackgroundPropertyChangedCallback));

        /// <summary>
        /// Has no change callback because the header TextBlock binds to this property, so weight
        /// changes apply without a rebuild.
        /// </summary>
        public static readonly DependencyProperty HeaderFontWeightProperty =
            DependencyProperty.Register(
                "HeaderFontWeight",
                typeof(FontWeight),
                typeof(ExtendedGroupBox),
                new PropertyMetadata(FontWeights.Normal));

        public static readonly DependencyProperty MultiLanguageTextProperty =
            DependencyProperty.Register("MultiLanguageText",
                typeof(string),
                typeof(ExtendedGroupBox),
                new UIPropertyMetadata(null, OnMultiLanguageTextChanged));

        public static readonly DependencyProperty HeaderTextProperty =
            DependencyProperty.Register(
                "HeaderText",
                typeof(string),
                typeof(ExtendedGroupBox),
                new PropertyMetadata(null, OnHeaderTextChanged));

        public static Thickness MarginToTopGroupBox => new Thickness(0, 10, 0, 0);

        public static Thickness MarginToLeftGroupBox => new Thickness(6, 0, 0, 0);

        public Brush HeaderForeground
        {
            get => (Brush)GetValue(HeaderForegroundProperty);
            set => SetValue(HeaderForegroundProperty, value);
        }

        private static void HeaderForegroundPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ExtendedGroupBox)d).ResetTextBox();
        }

        public Brush HeaderBackground
        {
            get => (Brush)GetValue(HeaderBackgroundProperty);
            set => SetValue(HeaderBackgroundProperty, value);
        }

        private static void HeaderBackgroundPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ExtendedGroupBox)d).ResetTextBox();
        }

        public FontWeight HeaderFontWeight
        {
            get => (FontWeight)GetValue(HeaderFontWeightProperty);
            set => SetValue(HeaderFontWeightProperty, value);
        }

        public string MultiLanguageText
        {
            get => (string)GetValue(MultiLanguageTextProperty);
            set => SetValue(MultiLanguageTextProperty, value);
        }

        public string HeaderText
        {
            get => (string)GetValue(HeaderTextProperty);
            set => SetValue(HeaderTextProperty, value);
        }

        /// <summary>
        /// An empty or null key first clears any binding an earlier key placed on HeaderText, so
        /// the text stops following the old entry, and then resets HeaderText to null.
        /// </summary>
        private static void OnMultiLanguageTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var groupBox = (ExtendedGroupBox)d; 
            var key = e.NewValue as string;

            if (string.IsNullOrEmpty(key))
            {
                // キーが空の場合はバインディングを解除
                System.Windows.Data.BindingOperations.ClearBinding(groupBox, HeaderTextProperty);
                groupBox.HeaderText = null; // デフォルト値
                return;
            }

            // Outside the designer, the object returned by TextService.UiInstance.GetText for the
            // key is passed to MultiLanguageTextExtensions.BindToProperty, together with this
            // control and HeaderTextProperty.
            if (!DesignerProperties.GetIsInDesignMode(groupBox))
            {
                // ランタイム：バインディングを設定
                MultiLanguageTextExtensions.BindToProperty(
                    TextService.UiInstance.GetText(key),
                    groupBox,
                    HeaderTextProperty);
            }
            else
            {
                // デザイン時：静的テキストを使用
                groupBox.HeaderText = key; // デザイナーではキーのみ表示
            }
        }

        private static void OnHeaderTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ExtendedGroupBox)d).ResetTextBox();
        }

        /// <summary>
        /// Replaces Header with a fresh TextBlock on each call. HeaderText is copied in as a plain
        /// value, while weight, foreground and background are bound back to this control with the
        /// control as explicit Source, so those three follow later changes on their own. The
        /// foreground binding below replaces the Foreground set in the initializer. Trimming makes
        /// a long header end in an ellipsis instead of overflowing.
        /// </summary>
        private void ResetTextBox()
        {
            var header = new TextBlock
            {
                Text = HeaderText,
                Foreground = Styles.Theme.UnifiedEBrush,
                TextTrimming = TextTrimming.CharacterEllipsis
            };

            var fontBinding = new System.Windows.Data.Binding("HeaderFontWeight")
            {
                Source = this
            };
            header.SetBinding(TextBlock.FontWeightProperty, fontBinding);

            var foregroundBinding = new System.Windows.Data.Binding("HeaderForeground")
            {
                Source = this
            };
            header.SetBinding(TextBlock.ForegroundProperty, foregroundBinding);

            var backgroundBinding = new System.Windows.Data.Binding("HeaderBackground")
            {
                Source = this
            };
            header.SetBinding(TextBlock.BackgroundProperty, backgroundBinding);

            header.TextTrimming = TextTrimming.CharacterEllipsis;
            // Assigning to the GroupBox Header replaces the TextBlock built by the previous call.
            base.Header = header;
        }
    }
}
