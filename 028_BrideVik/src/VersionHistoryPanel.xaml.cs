/*
 * User control that exposes a release date, a description and a version as string dependency
 * properties, so its XAML can bind to them. It shows its version text in bold for major versions.
 * It has no parameterless constructor, so it must be created in code with the major-version flag
 * rather than declared in XAML.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BrideVik.Web.Interfaces;

namespace BrideVik
{
    /// <summary>
    /// Interaction logic for VersionHistoryPanel.xaml
    /// </summary>
    public partial class VersionHistoryPanel : UserControl
    {
        /// <summary>
        /// Registered without metadata, so each property defaults to null and a change runs no
        /// callback.
        /// </summary>
        public static readonly DependencyProperty ReleaseDateProperty = DependencyProperty.Register(nameof(ReleaseDate), typeof(string), typeof(VersionHistoryPanel));
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(nameof(Description), typeof(string), typeof(VersionHistoryPanel));
        public static readonly DependencyProperty VersionProperty = DependencyProperty.Register(nameof(Version), typeof(string), typeof(VersionHistoryPanel));

        public string ReleaseDate
        {
            get { return (string)GetValue(ReleaseDateProperty); }
            set { SetValue(ReleaseDateProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public string Version
        {
            get { return (string)GetValue(VersionProperty); }
            set { SetValue(VersionProperty, value); }
        }
        /// <summary>
        /// isMajorVersion chooses a Bold or Regular weight for VersionTextBlock.
        /// </summary>
        public VersionHistoryPanel(bool isMajorVersion)
        {
            InitializeComponent();
            VersionTextBlock.FontWeight = isMajorVersion ? FontWeights.Bold : FontWeights.Regular;
        }
    }
}
