using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;

namespace BrideVik
{
    /// <summary>
    /// Binding extension for numeric input with a min value, max value and maximum decimal places
    /// </summary>
    /// <remarks>
    /// Example usage:
    /// 
    ///  <TextBox.Text>
    ///      <local:NumericValueBindingExtension MinValue="-1000" MaxValue="1000" MaxDecimals="2" Path="Value" UpdateSourceTrigger="Explicit"/>
    ///  </TextBox.Text>
    ///  <TextBox.Style>
    ///      <Style TargetType="TextBox">
    ///          <Style.Triggers>
    ///              <Trigger Property="Validation.HasError" Value="True">
    ///                  <Setter Property="ToolTip">
    ///                      <Setter.Value>
    ///                          <ToolTip Content="{Binding RelativeSource={x:Static RelativeSource.Self}, Path=(Validation.Errors)[0].ErrorContent}"/>
    ///                      </Setter.Value>
    ///                  </Setter>
    ///              </Trigger>
    ///          </Style.Triggers>
    ///      </Style>
    ///  </TextBox.Style>
    /// 
    /// </remarks>
    public class NumericValueBindingExtension : Binding
    {
        private float? m_MinValue;

        /// <summary>
        /// Gets or sets the min value, for setting a min range width MaxValue and MazDecimals must also be given
        /// </summary>
        public float MinValue
        {
            // When no value is set, the min and max fall back to the full float range, but no rule
            // is created until all three values are set.
            get { return m_MinValue.HasValue ? m_MinValue.Value : float.MinValue; }
            set
            {
                m_MinValue = value;
                TryInitialize();
            }
        }

        private float? m_MaxValue;

        /// <summary>
        /// Gets or sets the max value, for setting a max range width MinValue and MaxDecimals must also be given
        /// </summary>
        public float MaxValue
        {
            get { return m_MaxValue.HasValue ? m_MaxValue.Value : float.MaxValue; }
            set
            {
                m_MaxValue = value;
                TryInitialize();
            }
        }

        private int? m_MaxDecimals;

        /// <summary>
        /// Gets or sets the max decimals value, for setting a max decimals range width MinValue and MaxDecimals must also be given
        /// </summary>
        /// 
        public int MaxDecimals
        {
            // When MaxDecimals is not set, it reads as 0.
            get { return m_MaxDecimals.HasValue ? m_MaxDecimals.Value : 0; }
            set
            {
                m_MaxDecimals = value;
                TryInitialize();
            }
        }

        public NumericValueBindingExtension() : base()
        {

        }

        /// <summary>
        /// This runs on every property set and rebuilds the rules from scratch, so the order the
        /// XAML attributes are set in does not matter.
        /// </summary>
        private void TryInitialize()
        {
            ConverterCulture = CultureInfo.CurrentCulture;
            // Clearing the list first stops a second rule from being added when several properties
            // are set.
            ValidationRules.Clear();

            // Only when all three values are set is a range rule added; a partial setup gives no
            // validation at all.
            if (m_MinValue.HasValue && m_MaxValue.HasValue && m_MaxDecimals.HasValue)
            {
                // The values are passed as nullables; the meaning of the final false lies in
                // NumericRangeValidationRule.
                ValidationRules.Add(new NumericRangeValidationRule(m_MinValue, m_MaxValue, m_MaxDecimals, false));
            }
        }
    }
}
