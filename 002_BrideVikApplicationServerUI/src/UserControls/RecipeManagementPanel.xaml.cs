/*
 * Lets the user open the application's recipe folder in a file browser. Initialize stores the
 * application id, and the button asks the configuration service for that application's recipe
 * directory and opens it when a path comes back.
 */
using System;
using System.Windows;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.UI.Dialogs;
using BrideVik.DiagnosisInfo;

namespace BrideVik.ApplicationServer.UI.UserControls
{
    /// <summary>Interaction logic for RecipeManagementPanel.xaml</summary>
    public partial class RecipeManagementPanel
    {
        private string ApplicationGuid { get; set; }

        public RecipeManagementPanel()
        {
            InitializeComponent();
        }

        public void Initialize([NotNull] string applicationGuid, [NotNull] IDiagnosisInfoDialogCloseSupport closeSupport)
        {
            if (closeSupport == null) throw new ArgumentNullException(nameof(closeSupport));

            ApplicationGuid = applicationGuid ?? throw new ArgumentNullException(nameof(applicationGuid));
        }

        private void RecipeStorageButton_OnClick(object sender, RoutedEventArgs e)
        {
            string recipeDirectory = null;

            // A failed lookup is traced and leaves the directory null.
            try
            {
                recipeDirectory = App.ApplicationConfigurationService.GetRecipesDirectory(ApplicationGuid);
            }
            catch (Exception exception)
            {
                AppTracer.WriteLine(exception);
            }

            // A null or empty path means no folder is opened and the user sees no message.
            if (!string.IsNullOrEmpty(recipeDirectory))
            {
                ArchiveFolderUtilities.OpenFolder(recipeDirectory);
            }
        }
    }
}
