/*
 * Builds a form at runtime inside a grid from a list of InputDescription objects, with one
 * auto-height row per description. A row is either a header label spanning all columns, or a label
 * in column 0 with an input control in column 2 that reads and writes a property of the model
 * object by name. Initialize clears the grid, stores the model object and header style, and then
 * calls CreateRow for each description in order. Every input control keeps its description in Tag,
 * which FindInputControl and Validate use to match controls to properties and to check required
 * fields. Validate stops at the first required field that is empty, shows a message and moves
 * focus there.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace BrideVik
{

  /// <summary>
  /// Interaction logic for InputPanel.xaml
  /// </summary>
  public partial class InputPanel : UserControl
  {
    /// <summary>
    /// Background shared by every read-only text box in the panel.
    /// </summary>
    public static System.Windows.Media.Brush ReadOnlyBrush
    {
      get
      {
        return System.Windows.Media.Brushes.LightGray;
      }
    }

    public InputPanel()
    {
      InitializeComponent();
    }

    private object m_ModelObject;
    private bool m_UseThinHeaders;

    public double? InputWidth
    {
      get
      {
        // Setting null makes the column a star column with factor 1, so the getter then returns 1
        // rather than null.
        return inputColumn.Width.Value;
      }
      set
      {
        if (value != null)
          inputColumn.Width = new GridLength((double)value);
        else
          inputColumn.Width = new GridLength(1, GridUnitType.Star);
      }
    }

    public string SharedSizeGroupLabel
    {
      get
      {
        return labelColumn.SharedSizeGroup;
      }
      set
      {
        labelColumn.SharedSizeGroup = value;
      }
    }

    public string SharedSizeGroup
    {
      get
      {
        return inputColumn.SharedSizeGroup;
      }
      set
      {
        inputColumn.SharedSizeGroup = value;
      }
    }

    /// <summary>
    /// Can be called again to rebuild the panel, because the grid's children and rows are cleared
    /// first. A null description list throws, while a null model object is allowed.
    /// </summary>
    public void Initialize(object modelObject, IEnumerable<InputDescription> textBoxDescriptions, bool isReadOnly, bool useThinHeaders=false)
    {
      if (textBoxDescriptions == null)
        throw new ArgumentNullException("textBoxDescriptions");

      rootGrid.Children.Clear();
      rootGrid.RowDefinitions.Clear();

      m_ModelObject = modelObject;
      m_UseThinHeaders = useThinHeaders;

      foreach (var textBoxDescription in textBoxDescriptions)
      {
        CreateRow(textBoxDescription, isReadOnly);
      }
    }

    private void CreateRow(InputDescription description, bool isReadOnly)
    {
      // An AlternativeSource replaces the panel's model object for this row only.
      object modelObject = m_ModelObject;
      if (description.AlternativeSource != null)
        modelObject = description.AlternativeSource;

      if (description.DataInputType != DataInputType.Label)
      {
        //  Input control.
        FrameworkElement control;
        if (description.CustomInputControlType != null)
        {
          // The type needs a parameterless constructor and must derive from FrameworkElement and
          // implement IInputControl, or the casts throw. It receives the panel's model object, not
          // the alternative source.
          control = (FrameworkElement)Activator.CreateInstance(description.CustomInputControlType);
          var inputControl = ((IInputControl)control);
          inputControl.Initialize(m_ModelObject, description, isReadOnly);
        }
        else if (description.DataInputType == DataInputType.Password)
        {
          var passwordBox = new PasswordBox();
          control = passwordBox;
          // PasswordBox.Password is not a dependency property and cannot be bound, so each change
          // is written to the model property through reflection.
          passwordBox.PasswordChanged += (sender, args) =>
            {
              modelObject.GetType().GetProperty(description.PropertyName).SetValue(modelObject, passwordBox.Password);
            };
          // The cast requires the model property to be a string.
          passwordBox.Password = (string)modelObject.GetType().GetProperty(description.PropertyName).GetValue(modelObject);
        }
        else if (description.EnumType != null)
        {
          // Combobox with enumeration.
          var comboBox = new ComboBox();
          control = comboBox;
          // Each item exposes Text for display, plus Value and EnumValue for selection.
          comboBox.ItemsSource = EnumValueItem.GetItems(description.EnumType);
          comboBox.DisplayMemberPath = "Text";
          comboBox.SelectedValuePath = "Value";

          if (modelObject != null)
          {
            var valueBinding = new Binding
            {
              Source = modelObject,
              Path = new PropertyPath(description.PropertyName),
            };

            var bindingPropertyType = modelObject.GetType().GetProperty(description.PropertyName).PropertyType;

            // Bind to the EnumValue property of EnumValueItem when the property type is not an integer. Otherwise bind to the Value.
            if (bindingPropertyType != typeof(Int32))
            {
              // Int32 properties keep matching on Value. Any other property type, such as the enum
              // itself, matches on EnumValue. For example, an int property holding 2 selects the
              // item whose Value is 2.
              comboBox.SelectedValuePath = "EnumValue";
            }
            comboBox.SetBinding(Selector.SelectedValueProperty, valueBinding);
          }

          // Setting IsEnabled to false also blocks changes, and it makes Validate skip this combo
          // box.
          comboBox.IsReadOnly = isReadOnly;
          comboBox.IsEnabled = !isReadOnly;
        }
        else if (modelObject != null && description.DataInputType == DataInputType.Text
          && modelObject.GetType().GetProperty(description.PropertyName).PropertyType == typeof(bool))
        {
          var checkBox = new CheckBox();
          control = checkBox;

          var binding = new Binding
          {
            Source = modelObject,
            Path = new PropertyPath(description.PropertyName),
            ConverterCulture = CultureInfo.CurrentCulture,
          };

          checkBox.SetBinding(CheckBox.IsCheckedProperty, binding);
          checkBox.IsEnabled = !isReadOnly;
        }
        else 
        {
          //  Default. Text box control.
          var textBox = new TextBox();
          control = textBox;

          // A binding is made only when a model object exists and the row is not ConstantText.
          // ConstantText shows the PropertyName string itself as fixed text.
          if (modelObject != null && description.DataInputType != DataInputType.ConstantText)
          { 
            // Textbox with data binding to model object property.
            var binding = new Binding()
            {
              Source = modelObject,
              Path = new PropertyPath(description.PropertyName),
              ConverterCulture = CultureInfo.CurrentCulture,
            };

            if (!string.IsNullOrEmpty(description.Format))
            {
              // For example, Format "N2" becomes "{0:N2}".
              binding.StringFormat = "{0:" + description.Format + "}";
            }

            // A null source shows as empty text. Clearing the box writes null back to a nullable
            // property.
            binding.TargetNullValue = string.Empty;

            textBox.SetBinding(TextBox.TextProperty, binding);
            textBox.IsReadOnly = isReadOnly;

            if (!isReadOnly)
            {
              // Selecting all text on focus means typing replaces the current value.
              textBox.GotFocus += (sender, args) =>
              {
                ((TextBox)sender).SelectAll();
              };
            }
            else
            {
              textBox.Background = InputPanel.ReadOnlyBrush;
            }

            if (description.DataInputType == DataInputType.MultiLineTextBox)
            {
              textBox.Height = 100;
              textBox.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
              textBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
              textBox.AcceptsReturn = true;
              textBox.TextWrapping = TextWrapping.Wrap;
            }
          }
          else if (description.DataInputType == DataInputType.ConstantText)
          { 
            //  Constant text. Shows just the text.
            textBox.Text = description.PropertyName;
            textBox.IsReadOnly = true;
            textBox.Background = InputPanel.ReadOnlyBrush;
          }
          else
          {
            //  Show empty textbox for binding target. It will be something 
            //  that the code behind will assign to.
            textBox.Text = "";
            textBox.IsReadOnly = true;
            textBox.Background = InputPanel.ReadOnlyBrush;
          }
        }

        control.VerticalAlignment = VerticalAlignment.Top;
        // The description in Tag is how FindInputControl and Validate find and check this control.
        control.Tag = description;

        control.Margin = new Thickness(0, 5, 0, 0);
        Grid.SetColumn(control, 2);
        // The row index is the current row count, because this row's RowDefinition is only added
        // at the end of CreateRow. For example, the third description goes into row 2.
        Grid.SetRow(control, rootGrid.RowDefinitions.Count);
        rootGrid.Children.Add(control);

        // Label control.
        var requiredSuffix = description.IsRequired ? " *" : "";
        // Read-only forms never mark fields as required.
        if (isReadOnly)
          requiredSuffix = "";
        var label = new Label()
        {
          Content = description.LabelText + requiredSuffix, 
          HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
          VerticalAlignment = System.Windows.VerticalAlignment.Top,
          VerticalContentAlignment = System.Windows.VerticalAlignment.Top,
          Padding = new Thickness(0),
          Margin = new Thickness(0, 5, 0, 0),
        };

        Grid.SetColumn(label, 0);
        Grid.SetRow(label, rootGrid.RowDefinitions.Count);
        rootGrid.Children.Add(label);
      }
      else
      {
        // Separator.
        var headerLabel = new Label()
        {
          Margin = new Thickness(0, 10, 0, 0),
          Content = description.LabelText,
        };

        // Thin headers keep normal weight and get a colon appended unless the text is empty.
        // Otherwise the header is bold with no colon.
        if (m_UseThinHeaders)
        {
          if (!string.IsNullOrEmpty(description.LabelText))
          {
            headerLabel.Content = description.LabelText + ":";
          }
        }
        else
        {
          headerLabel.FontWeight = FontWeights.Bold;
        }

        headerLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        headerLabel.VerticalAlignment = System.Windows.VerticalAlignment.Top;
        headerLabel.Padding = new Thickness(0);
        Grid.SetColumn(headerLabel, 0);
        // Spans the label, spacer and input columns.
        Grid.SetColumnSpan(headerLabel, 3);
        Grid.SetRow(headerLabel, rootGrid.RowDefinitions.Count);
        rootGrid.Children.Add(headerLabel);
      }

      // Added last, after the row index has been taken from the count.
      rootGrid.RowDefinitions.Add(new RowDefinition
      {
        Height = new GridLength(1, GridUnitType.Auto)
      });
    }

    /// <summary>
    /// Searches in two passes: first by PropertyName across all children, then by LabelText. Labels
    /// and headers have no description in Tag, so they are skipped. The first match in creation
    /// order wins, and the method returns null if nothing matches.
    /// </summary>
    public FrameworkElement FindInputControl(string propertyName)
    {
      foreach (FrameworkElement element in rootGrid.Children)
      {
        var description = element.Tag as InputDescription;
        if (description != null && description.PropertyName == propertyName)
          return element;
      }

      // Alternative search criteria
      
      foreach (FrameworkElement element in rootGrid.Children)
      {
        var description = element.Tag as InputDescription;
        if (description != null && description.LabelText == propertyName)
          return element;
      }

      return null;
    }

    /// <summary>
    /// Children are visited in creation order, so the first invalid field in form order gets the
    /// message. Custom controls are checked even when disabled, but built-in controls only when
    /// enabled. A read-only text box is still enabled, so it is checked. Check boxes are never
    /// checked.
    /// </summary>
    public bool Validate()
    {
      foreach (FrameworkElement element in rootGrid.Children)
      {
        // Iterate child controls to find out invalid views.

        var inputControl = element as IInputControl;

        if (inputControl != null)
        {
          // Every IInputControl child was created in CreateRow with its description in Tag, so
          // this cast finds one.
          var description = (InputDescription)element.Tag;
          if (!inputControl.IsValid() && description.IsRequired)
          {
            MessageBox.Show(Window.GetWindow(this), "Input required on field '" + description.LabelText + "'");
            element.Focus();
            return false;
          }
        }
        else
        {
          if (element.IsEnabled)
          {
            //  Check if there's any input required.
            var passwordBox = element as PasswordBox;
            if (passwordBox != null)
            {
              var description = (InputDescription)passwordBox.Tag;
              //  Show error if required but no input.
              if (string.IsNullOrEmpty(passwordBox.Password) && description.IsRequired)
              {
                MessageBox.Show(Window.GetWindow(this), "Input required on field '" + description.LabelText + "'");
                passwordBox.Focus();
                passwordBox.SelectAll();
                return false;
              }
            }

            // These type checks are separate, but an element matches at most one of them.
            var comboBox = element as ComboBox;
            if (comboBox != null)
            {
              var description = (InputDescription)comboBox.Tag;
              //  Show error if required but no input.
              if (comboBox.SelectedIndex < 0 && description.IsRequired)
              {
                MessageBox.Show(Window.GetWindow(this), "Input required on field '" + description.LabelText + "'");
                comboBox.Focus();
                return false;
              }
            }

            var textBox = element as TextBox;
            if (textBox != null)
            {
              var description = (InputDescription)textBox.Tag;
              //  Show error if required but no input.
              if (string.IsNullOrEmpty(textBox.Text) && description.IsRequired)
              {
                MessageBox.Show(Window.GetWindow(this), "Input required on field '" + description.LabelText + "'");
                textBox.Focus();
                textBox.SelectAll();
                return false;
              }
            }
          }
        }
      }

      // Reached only when no required field failed.
      return true;
    }
  }
}
