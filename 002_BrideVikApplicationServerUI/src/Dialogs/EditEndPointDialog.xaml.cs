/*
 * Lets the user edit one configured endpoint's address and named parameters, and hands the results
 * back through NewAddress and NewParameters. The constructor caches the adapter and its address
 * support, then Reset fills the address field and the parameter panel from the endpoint and the
 * adapter's parameter descriptions. On load, the address text box is bound to EndpointAddress with
 * a validation rule. When the dialog closes with an accepted result, the address is checked again
 * and the outputs are built. The reset button restores the endpoint's parameters on the server and
 * runs Reset again with the reloaded endpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.EndPointAccessAdapter.Interfaces;
using System.ComponentModel;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
	public partial class EditEndPointDialog : AppManagerDialogWindow
	{
		#region Dependency Properties

		/// <summary>
		/// Backs the address text box, which is bound to this property in AddAddressValidation;
		/// Reset writes the endpoint's address into it.
		/// </summary>
		public static readonly DependencyProperty EndpointAddressProperty = DependencyProperty.Register("EndpointAddress", typeof(string), typeof(EditEndPointDialog));

		#endregion

		#region Properties

		/// <summary>
		/// Set only when the dialog closes with an accepted result and the address panel is
		/// visible; otherwise it stays null.
		/// </summary>
		public string NewAddress
		{
			get;
			private set;
		}

		/// <summary>
		/// Built at accepted close from m_ModelParameters as name/value pairs; stays null if no
		/// model parameter list exists.
		/// </summary>
		public NamedParameterData[] NewParameters
		{
			get;
			private set;
		}

		public string EndpointAddress
		{
			get
			{
				return (string)GetValue(EditEndPointDialog.EndpointAddressProperty);
			}
			set
			{
				SetValue(EditEndPointDialog.EndpointAddressProperty, value);
			}
		}

		#endregion

		#region Construction

		public EditEndPointDialog(ApplicationServer.Configuration.Interfaces.ConfigurationEndPoint endPoint, EndPointAdapter.LoadedEndPointAdapter endPointAdapter, [NotNull] string applicationGuid)
		{
			if(endPoint == null)
			{
				throw new ArgumentNullException("endPoint");
			}

			if(endPointAdapter == null)
			{
				throw new ArgumentNullException("endPointAdapter");
			}

			m_AddressSupport = endPointAdapter.AddressSupport;
			m_EndPointAdapter = endPointAdapter;
			m_ApplicationGuid = applicationGuid ?? throw new System.ArgumentNullException("applicationGuid");

			// Reset below uses addressPanel and namedParametersPanel, which exist only after
			// InitializeComponent, so it must follow this call.
			InitializeComponent();

			Title = string.Format(TextService.UiInstance.GetText("EditEndPoint.EditEndPoint").Text, endPoint.Name);

			Reset(endPoint);

			Loaded += EditEndPointDialog_Loaded;
			
			Closing += EditEndPointDialog_Closing;
		}

		void Reset(BrideVik.ApplicationServer.Configuration.Interfaces.ConfigurationEndPoint endPoint)
		{
			m_ConfigurationEndPoint = endPoint;

			#region Reset address textbox

			// An adapter without an IEndPointAddressUsage service keeps the address panel visible.
			// Only one whose IsAddressSupported is false collapses the panel, and then
			// EndpointAddress is left untouched.
			var endPointAdapterAddressUsage = m_EndPointAdapter.EndPointAccessSupport.GetServiceOfObjectOrNull<IEndPointAddressUsage>();

			bool showAddressPanel = true;

			if(endPointAdapterAddressUsage != null)
			{
				showAddressPanel = endPointAdapterAddressUsage.IsAddressSupported;
			}

			if(showAddressPanel)
			{
				EndpointAddress = endPoint.Address;
			}
			else
			{
				addressPanel.Visibility = Visibility.Collapsed;
			}
			#endregion

			#region Reset NamedParametersPanel

			var currentParameters = new List<NamedParameterData>();

			if(endPoint.Parameters.AnyAllowNull())
			{
				currentParameters = endPoint.Parameters.ToList();
			}
			
			IEnumerable<OnlineNamedParameterDescription> endpointAdapterDescriptions = null;

			// A failure while fetching descriptions is only traced; the resulting null then yields
			// an empty description list below.
			try
			{
				endpointAdapterDescriptions = m_EndPointAdapter.EndPointAccessSupport.GetParameterDescriptions(new EndPointAdapterFeedbackContextDialog());
			}
			catch(Exception ex)
			{
				AppTracer.WriteLine(ex);
			}

			var endpoints = new List<OnlineNamedParameterDescription>();

			if(endpointAdapterDescriptions.AnyAllowNull())
			{
				endpoints = endpointAdapterDescriptions.ToList();
			}

            var namedParametersContext = new EndPointNamedParameterContext(endpoints, currentParameters, m_EndPointAdapter, TextService.UiInstance.CurrentLanguage.Id);

			// Snapshot of the context's parameters, read later by the Closing handler; a second
			// Reset replaces it, so the outputs come from the latest context.
			m_ModelParameters = namedParametersContext.NamedParameters.ToList();

            namedParametersPanel.Reset(namedParametersContext);
			#endregion
		}
		#endregion

		#region Event handling

		void EditEndPointDialog_Loaded(object sender, RoutedEventArgs e)
		{
			Loaded -= EditEndPointDialog_Loaded;

			//////  make sure that you can't resize this window by maximizing and minimizing it

			WindowExtensions.HideMinimizeAndMaximizeButtons(window: this);

			AddAddressValidation();
		}

		private void AddAddressValidation()
		{
			BindingOperations.ClearBinding(addressTextBox, TextBox.TextProperty);

			if(m_AddressSupport != null)
			{
				var binding = new Binding();

				binding.Source = this;
				binding.Path = new PropertyPath("EndpointAddress");

				// With address support, the binding carries a validation rule over
				// EndpointAddress; UpdateTarget then pushes the current address into the box.
				binding.ValidationRules.Add(new EndPointAdapter.EndPointAddressValidationRule(m_AddressSupport));

				addressTextBox.SetBinding(TextBox.TextProperty, binding).UpdateTarget();
			}
			else
			{
				addressTextBox.SetBinding(TextBox.TextProperty, new Binding("EndpointAddress") { Source = this });
			}
		}

		void CancelButton_OnClick(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		void EditEndPointDialog_Closing(object sender, CancelEventArgs e)
		{
			if(DialogResult == true)
			{
				if(addressPanel.Visibility == Visibility.Visible)
				{
					// The text is checked again here because a binding validation rule does not
					// stop the window from closing; setting e.Cancel keeps the dialog open with
					// the entered text.
					if(m_AddressSupport != null && !m_AddressSupport.IsAddressOkay(new EndPointAdapter.EndPointAdapterFeedbackContext(), addressTextBox.Text))
					{
						var caption = Title;
						
						var text = TextService.UiInstance.GetText("EditEndPoint.Feedback.InvalidAddress").Text;

						FeedbackDialog.ShowCriticalErrorMessage(title: caption, text: text, owner: this);

						e.Cancel = true;
						
						return;
					}

					// Taken from the text box directly rather than from EndpointAddress, so the
					// text shown is the value returned.
					this.NewAddress = this.addressTextBox.Text;
				}

				if(m_ModelParameters != null)
				{
					this.NewParameters = m_ModelParameters.Select(a => new NamedParameterData()
																		{
																			Name = a.Description.Name,
																			Value = a.Value
																		}).ToArray();
				}
			}

		}

		void ApplyButton_OnClick(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		private void ResetEndPointButton_OnClick(object sender, RoutedEventArgs e)
		{
			var resetCaption = TextService.UiInstance.GetString("EditEndPoint.Feedback.ResetEndPointTitle");

			var resetMessage = TextService.UiInstance.GetString("EditEndPoint.Feedback.ResetEndPointMessage", m_ConfigurationEndPoint.Name);

			var questionResult = FeedbackDialog.ShowQuestionMessage(
				resetCaption,
				resetMessage,
				true,
				FeedbackType.Question);

			if(questionResult != QuestionResult.Yes)
			{
				return;
			}

			BrideVik.ApplicationServer.Configuration.Interfaces.ConfigurationEndPoint newEndpoint = null;

			try
			{
				// The parameters are reset on the server, then the endpoint is reloaded by name.
				// On any exception, or if no endpoint matches, the dialog keeps its current
				// contents.
				App.ApplicationConfigurationService.ResetEndPointParameters(m_ApplicationGuid, m_ConfigurationEndPoint.Name);

				var allEnpoints = App.ApplicationConfigurationService.GetAllEndPoints(m_ApplicationGuid).ToArray();

				newEndpoint = allEnpoints.FirstOrDefault(a => a.Name == m_ConfigurationEndPoint.Name);
			}
			catch(Exception ex)
			{
				AppTracer.WriteLine(ex);
			}

			if(newEndpoint != null)
			{
				Reset(endPoint: newEndpoint);
			}
		}
		#endregion

		#region Data
		private readonly IAddressSupport m_AddressSupport;

		private List<NamedParameters.INamedParameter> m_ModelParameters;

		private readonly EndPointAdapter.LoadedEndPointAdapter m_EndPointAdapter;

		private readonly string m_ApplicationGuid;

		private ApplicationServer.Configuration.Interfaces.ConfigurationEndPoint m_ConfigurationEndPoint;
		#endregion
	}
}
