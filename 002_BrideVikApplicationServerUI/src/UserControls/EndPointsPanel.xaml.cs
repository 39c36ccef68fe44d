/*
 * Shows the end points configured for one application in a data grid, loaded from the application
 * configuration service. From the grid the user can edit, connection-test or open diagnosis
 * details for the selected end point. Initialize must run first: it stores the application guid
 * and the dialog close support, binds the grid and loads it. Before that,
 * UpdateEndPointsCollection returns without doing anything. The list is rebuilt when the name sets
 * differ and updated in place otherwise, and it reloads when the UI language changes.
 * UpdateOnlineStates fetches diagnosis data for all listed names in one service call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;

using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.UI.Dialogs;
using BrideVik.ApplicationServer.UI.ViewModel;
using BrideVik.DiagnosisInfo;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.EndPointAdapter;
using BrideVik.TaskExecution;

namespace BrideVik.ApplicationServer.UI.UserControls
{
	/// <summary>
	/// Interaction logic for EndPointsPanel.xaml
	/// </summary>
	public partial class EndPointsPanel
	{
		/// <summary>
		/// Set only in Initialize and passed on to every diagnosis dialog this panel opens.
		/// </summary>
		private IDiagnosisInfoDialogCloseSupport m_DialogCloseSupport;
		/// <summary>
		/// Created in the constructor, before InitializeComponent, so the object exists by the time
		/// Initialize binds the grid to it.
		/// </summary>
		private readonly ObservableCollection<ConfigurationEndPointViewModel> m_ConfigurationEndPoints;
		/// <summary>
		/// Stays null until Initialize; UpdateEndPointsCollection treats null or empty as "not
		/// initialized yet".
		/// </summary>
		private string ApplicationGuid { get; set; }

		public EndPointsPanel()
		{
			m_ConfigurationEndPoints = new ObservableCollection<ConfigurationEndPointViewModel>();
			InitializeComponent();

			endPointsDataGrid.SelectionChanged += endPointsDataGrid_SelectionChanged;
			endPointsDataGrid.MouseDoubleClick += endPointsDataGrid_MouseDoubleClick;

			// The weak event manager lets the shared text service hold this panel without keeping
			// it alive; any CurrentLanguage change reloads the end point list.
			PropertyChangedEventManager.AddHandler(TextService.UiInstance, TextServiceCurrentLanguageChanged, "CurrentLanguage");
		}

		private void TextServiceCurrentLanguageChanged(object sender, PropertyChangedEventArgs e)
		{
			UpdateEndPointsCollection();
		}

		public void Initialize([NotNull] string applicationGuid, [NotNull] IDiagnosisInfoDialogCloseSupport closeSupport)
		{
			ApplicationGuid = applicationGuid ?? throw new ArgumentNullException(nameof(applicationGuid));
			m_DialogCloseSupport = closeSupport ?? throw new ArgumentNullException(nameof(closeSupport));

			// The grid is bound here rather than in the constructor, so nothing is shown before an
			// application guid exists.
			endPointsDataGrid.ItemsSource = m_ConfigurationEndPoints;
			UpdateButtonsState();
			UpdateEndPointsCollection();
		}

		public void UpdateOnlineStates()
		{
			// Names are collected up front so diagnosis data for every row comes from a single
			// service call.
			var endPointNames = m_ConfigurationEndPoints.Select(a => a.Name).ToArray();
			var diagnosisDatas = GetEndPointDiagnosisDatas(endPointNames);
			foreach (var endPointModel in m_ConfigurationEndPoints)
			{
				// If the service call failed (null array) or returned no entry for a name, that
				// row gets the None state.
				UpdateEndPointOnlineState(endPointModel, diagnosisDatas?.FirstOrDefault(a => a.Name == endPointModel.Name));
			}
		}

		public void UpdateEndPointsCollection()
		{
			if (string.IsNullOrEmpty(ApplicationGuid))
			{
				return;
			}

			List<ConfigurationEndPoint> endPoints = null;
			try
			{
				// Any failure reading the configuration leaves the displayed rows untouched and is
				// not reported.
				endPoints = App.ApplicationConfigurationService.GetAllEndPoints(ApplicationGuid).ToList();
			}
			catch (Exception)
			{
				return;
			}

			// For example, with configured names {A, B} and shown {A, B}, the existing view models
			// are updated in place. With configured {A, C}, the collection is cleared and rebuilt
			// from scratch.
			if (ApplicationPanelUtilities.IsRefreshRequired(endPoints.Select(a => a.Name), m_ConfigurationEndPoints.Select(a => a.Name)))
			{
				m_ConfigurationEndPoints.Clear();
				foreach (var configurationEndPoint in endPoints)
				{
					var endPointAdapter = App.EndPointAdapterService.GetLoadedEndPointAdapter(configurationEndPoint.PackageDescription, null);
					m_ConfigurationEndPoints.Add(new ConfigurationEndPointViewModel(configurationEndPoint, endPointAdapter));
				}
			}
			else
			{
				foreach (var model in m_ConfigurationEndPoints)
				{
					var endPointAdapter = App.EndPointAdapterService.GetLoadedEndPointAdapter(model.ConfigurationEndPoint.PackageDescription, null);
					// First assumes each displayed name is still among the configured end points;
					// this branch runs only when IsRefreshRequired returned false.
					model.UpdateConfigurationEndPoint(endPoints.First(a => a.Name == model.Name), endPointAdapter);
				}
			}

			// Needed because in-place updates do not change the collection, so the grid would not
			// re-read the rows by itself.
			endPointsDataGrid.Items.Refresh();
		}

		private void endPointsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateButtonsState();
		}

		private void UpdateButtonsState()
		{
			var configurationEndPointViewModel = endPointsDataGrid.SelectedItem as ConfigurationEndPointViewModel;
			// Edit, test and diagnosis all share one state: enabled only when an end point is
			// selected and its adapter is installed.
			editEndPointButton.IsEnabled = (configurationEndPointViewModel != null) && configurationEndPointViewModel.ConfigurationEndPoint.IsAdapterInstalled;
			testEndPointButton.IsEnabled = editEndPointButton.IsEnabled;
			showDiagnosisPointButton.IsEnabled = editEndPointButton.IsEnabled;
		}

		private void EditEndPointButton_OnClick(object sender, RoutedEventArgs e)
		{
			EditEndPoint();
		}

		private void EditEndPoint()
		{
			var configurationEndPointViewModel = endPointsDataGrid.SelectedItem as ConfigurationEndPointViewModel;
			if (configurationEndPointViewModel == null)
			{
				return;
			}

			var loadedAdapter = App.EndPointAdapterService.GetLoadedEndPointAdapter(configurationEndPointViewModel.ConfigurationEndPoint.PackageDescription, null);
			// Without a loaded adapter that offers access support the edit dialog cannot be built,
			// so the request is silently ignored.
			if ((loadedAdapter == null) || (loadedAdapter.EndPointAccessSupport == null))
			{
				return;
			}

			var editEndPointDialog = new EditEndPointDialog(configurationEndPointViewModel.ConfigurationEndPoint, loadedAdapter, ApplicationGuid)
			{
				Owner = Window.GetWindow(this)
			};
			var result = editEndPointDialog.ShowDialog();
			// ShowDialog returns a nullable bool; only an explicit true means the user confirmed.
			if (result.HasValue && result.Value)
			{
				var editedParameters = editEndPointDialog.NewParameters;
				if (editedParameters != null)
				{
					// The parameters are converted to OnlineNamedParameter so
					// ResetInvisibleParameters can act on them, then converted back to
					// NamedParameterData for the service.
					var onlineNamedParameters = editedParameters.Select(a => new OnlineNamedParameter(a.Name, a.Value)).ToArray();
					CommonEndPointAdapterUtilities.ResetInvisibleParameters(onlineNamedParameters, loadedAdapter.EndPointAccessSupport, loadedAdapter.EndPointAccessParametersUiSupport);
					editedParameters = onlineNamedParameters.Select(a => new NamedParameterData { Name = a.Name, Value = a.Value }).ToArray();
				}
				else
				{
					// A confirmed dialog with no parameters saves nothing and skips the reload.
					return;
				}

				try
				{
					App.ApplicationConfigurationService.SetCustomEndPointParameters(ApplicationGuid, configurationEndPointViewModel.Name, editEndPointDialog.NewAddress, editedParameters);
				}
				catch (Exception exception)
				{
					AppTracer.WriteLine(exception);
					FeedbackDialog.ShowCriticalErrorMessage(editEndPointDialog.Title, exception.Message, Window.GetWindow(this));
				}

				// The reload runs even after a failed save, so the grid shows what the service
				// actually holds.
				UpdateEndPointsCollection();
			}
		}

		private void endPointsDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Skips the edit when a control inside the row has already handled the double click.
			if (e.Handled)
			{
				return;
			}

			EditEndPoint();
		}

		private void TestEndPointButton_OnClick(object sender, RoutedEventArgs e)
		{
			if (!(endPointsDataGrid.SelectedItem is ConfigurationEndPointViewModel configurationEndPointViewModel))
			{
				return;
			}
			var endPointName = configurationEndPointViewModel.Name;

			// The flag is raised before the test dialog is shown and cleared once ShowDialog
			// returns.
			App.IsAsyncOperationRunning = true;
			TaskExecutionDialog.ShowDialog(Application.Current.MainWindow, TextService.GetUiText("ServerIdentity.ConnectionTest"), TextService.GetUiText("ServerIdentity.ConnectionTest.Connecting"), () => Task.Run(() =>
			{
				OperationResult operationResult = null;
				if (!string.IsNullOrEmpty(endPointName))
				{
					try
					{
						operationResult = App.ApplicationConfigurationService.CheckConnection(ApplicationGuid, endPointName);
					}
					catch (Exception ex)
					{
						operationResult = new OperationResult { ResultText = ex.Message };
					}
				}
				if (operationResult == null)
				{
					// Covers an empty end point name and a null service result alike.
					operationResult = new OperationResult { ResultText = "Unknown error" };
				}
				return new TaskExecutionResult(operationResult.IsSucceeded ? TaskExecutionResultType.Succeeded : TaskExecutionResultType.Error, TextService.UiInstance.GetInvariantText(operationResult.ResultText));
			}), CloseButtonType.Close);
			App.IsAsyncOperationRunning = false;
		}

		private EndPointDiagnosisData[] GetEndPointDiagnosisDatas(string[] endPoints)
		{
			try
			{
				return App.ApplicationConfigurationService.GetEndPointDiagnosisDatas(ApplicationGuid, endPoints, true);
			}
			catch (Exception exception)
			{
				// Failures are logged and return null; UpdateOnlineStates then shows every row as
				// None.
				AppTracer.WriteLine(exception);
				return null;
			}
		}

		private void UpdateEndPointOnlineState([NotNull] ConfigurationEndPointViewModel endPointViewModel, EndPointDiagnosisData diagnosisData)
		{
			if (endPointViewModel == null)
			{
				throw new ArgumentNullException(nameof(endPointViewModel));
			}
			if (diagnosisData == null)
			{
				// No diagnosis data means the None state with no display text.
				endPointViewModel.UpdateOnlineState(DiagnosisEndPointConnectionState.None, null);
				return;
			}

			var state = ApplicationPanelUtilities.GetPropertyValueOrNull<DiagnosisEndPointConnectionState>(diagnosisData?.Properties, (int)EndPointPropertyIdType.CurrentConnectionState, DiagnosisEndPointConnectionState.None);
			// The state name builds the text key; for a state named X the key becomes
			// "Application.EndPointOnlineState.X".
			var propertyId = $"Application.EndPointOnlineState.{state}";
			endPointViewModel.UpdateOnlineState(state, TextService.GetUiText(propertyId));
		}

		/// <summary>
		/// An async void event handler; ShowEndPointManualAsync catches its own exceptions, so none
		/// escape into the dispatcher.
		/// </summary>
		private async void ManualHyperLink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			await ShowEndPointManualAsync((Hyperlink)sender);
		}

		private static async Task ShowEndPointManualAsync(Hyperlink hyperlink)
		{
			// The link stays disabled while the manual is loading, which blocks repeated clicks;
			// the finally block re-enables it.
			hyperlink.IsEnabled = false;
			try
			{
				var packageDescription = ((ConfigurationEndPointViewModel)hyperlink.DataContext).ConfigurationEndPoint.PackageDescription;
				if (packageDescription != null && !string.IsNullOrEmpty(packageDescription.DocumentationFileUrl))
				{
					// The language id is cut to two letters, for example "en-US" becomes "en". The
					// fetch is cancelled after 10000 ms. The error dialog appears only when the
					// fetch returns false and the link is still loaded. Exceptions from a
					// malformed AdapterGuid or a too-short language id are caught and logged
					// below.
					if (!await OnlineDocumentationAccess.ShowDocumentationFileAsync(App.DataPath, new Guid(packageDescription.AdapterGuid), packageDescription.ShortName, packageDescription.AdapterVersion, packageDescription.DocumentationFileUrl, TextService.UiInstance.CurrentLanguage.Id.Substring(0, 2), new System.Threading.CancellationTokenSource(10000).Token) && hyperlink.IsLoaded)
					{
						OnlineDocumentationAccess.ShowOnlineDocumentationErrorDialog(packageDescription.Name);
					}
				}
			}
			catch (Exception exception)
			{
				AppTracer.WriteLine(exception);
			}
			finally
			{
				hyperlink.IsEnabled = true;
			}
		}

		private void OnlineStateIcon_OnShowDetailsRequest(object sender, EventArgs e)
		{
			// The icon's DataContext is the view model of the row it sits in.
			var model = (ConfigurationEndPointViewModel)((OnlineStatusIcon)sender).DataContext;
			if (model != null)
			{
				ShowDignosisDetailsDialog(model.Name);
			}
		}

		private void ShowDiagnosisPointButton_OnClick(object sender, RoutedEventArgs e)
		{
			if (!(endPointsDataGrid.SelectedItem is ConfigurationEndPointViewModel configurationEndPointViewModel))
			{
				return;
			}
			var endPointName = configurationEndPointViewModel.Name;
			ShowDignosisDetailsDialog(endPointName);
		}

		private void ShowDignosisDetailsDialog(string endPointName)
		{
			// The context supplies the display name that is inserted into the dialog title.
			var context = new EndPointDiagnosisInfoDialogContext(ApplicationGuid, endPointName);

			var title = TextService.UiInstance.GetParametrizedText("SharedControls.EndPointDiagnosisInfoPanel.Title", context.DisplayObjectName.Text);
			var diagnosisDialog = new DiagnosisInfoDialog(context, m_DialogCloseSupport, title, true) { Owner = Window.GetWindow(this) };
			// The dialog is modal and owned by the window that hosts this panel.
			diagnosisDialog.ShowDialog();
		}
	}
}
