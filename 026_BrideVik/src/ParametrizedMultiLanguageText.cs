using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace BrideVik
{
	/// <summary>
	/// Wraps up an IMultiLanguageText with a set of runtime values to be substituted into the text format.
	/// The client can use this object in the same way as a plain IMultiLanguageText.
	/// TextService.GetFormattedString will be used to combine the format and the arguments each time the
	/// value of this object is queried, so each language will be rendered correctly.
	/// </summary>
	[DebuggerDisplay("{ToString()}")]
	internal sealed class ParametrizedMultiLanguageText : IMultiLanguageText, INotifyPropertyChanged, IWeakEventListener
	{
		/// <summary>
		/// Each constructor sets only one of these two formats.
		/// </summary>
		private readonly IMultiLanguageText m_MltFormat;
		private readonly string m_Format;
		private readonly object[] m_Arguments;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="format">Format MLT.</param>
		/// <param name="arguments">Array containing substituion values.</param>
		public ParametrizedMultiLanguageText(IMultiLanguageText format, object[] arguments)
		{
			m_MltFormat = format;
			m_Arguments = arguments;

			// The weak subscription lets the format text object be collected without this wrapper
			// keeping it alive, and the other way round; the string constructor subscribes to
			// nothing here because its format cannot change.
			PropertyChangedEventManager.AddListener(m_MltFormat, this, "Text");

			this.AdviseAtMltArguments();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="format">Format.</param>
		/// <param name="arguments">Array containing substituion values.</param>
		public ParametrizedMultiLanguageText(string format, object[] arguments)
		{
			m_Format = format;
			m_Arguments = arguments;
			this.AdviseAtMltArguments();
		}

		#region IMultiLanguageText implementation
		/// <summary>
		/// Text associated with the current display language. The formatted version of this text object.
		/// </summary>
		public string Text
		{
			get
			{
				return this.GetTextInternal();
			}
		}

		/// <summary>
		/// The unformatted version of this object.
		/// </summary>
		public IMultiLanguageText BaseMultiLanguageText
		{
			get
			{
				return m_MltFormat;
			}
		}

		/// <summary>
		/// The internal invariant format.
		/// Use only for serialization.
		/// </summary>
		internal string InvariantFormat { get { return m_Format; } }

		/// <summary>
		/// The internal array of formatting objects.
		/// Use only for serialization.
		/// </summary>
		internal object[] Arguments { get { return m_Arguments; } }

		/// <summary>
		/// Gets the simple (if any) argument.
		/// </summary>
		/// <value>The simple argument or <c>null</c> if there was none.</value>
		public object SimpleArgument
		{
			get
			{
				if (m_Arguments == null)
					return null;
				if (m_Arguments.Length == 0)
					return null;
				var arg = m_Arguments[0];

				// Only the first argument counts, and only when it is an int, float, double or
				// string.
				if (arg is Int32 || arg is float || arg is Double || arg is string)
					return arg;
				else
					return null;
			}
		}


		/// <summary>
		/// Event raised if the Text property changes value
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion



		#region Private Methods
		bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			if(managerType == typeof(PropertyChangedEventManager))
			{
				// Every change, whether in the format or in any translatable argument, is reported
				// as a "Text" change, since any of them alters the formatted result.
				if (this.PropertyChanged != null)
					this.PropertyChanged(this, new PropertyChangedEventArgs("Text"));

				return true;
			}

			return false;
		}

		private void AdviseAtMltArguments()
		{
			if (m_Arguments != null)
			{
				// Only translatable arguments are watched; other values are fixed for the life of
				// this object.
				foreach (var mlt in m_Arguments.Select(a => a as IMultiLanguageText))
				{
					if (mlt != null)
					{
						PropertyChangedEventManager.AddListener(mlt, this, "Text");
					}
				}
			}
		}

		private string GetTextInternal()
		{
			// Works on a copy so replacing a translatable argument with its current Text never
			// overwrites the stored object, and each query re-reads the current language, e.g.
			// arguments [mlt, 5] become ["<current text>", 5] only in the copy.
			var argumentValues = new object[0];
			if (m_Arguments != null)
				argumentValues = new List<object>(m_Arguments).ToArray();
			if (argumentValues.Length > 0)
			{
				for (int i = 0; i < argumentValues.Length; ++i)
				{
					var mlt = argumentValues[i] as IMultiLanguageText;
					if (mlt != null)
						argumentValues[i] = mlt.Text;
				}
				return TextService.GetFormattedString( m_MltFormat != null ? m_MltFormat.Text : m_Format, argumentValues);
			}

			// no arguments, just return the format string
			if (String.IsNullOrEmpty(m_Format) && m_MltFormat != null)
				return m_MltFormat.Text;
			return m_Format;
		}
		#endregion

		public override string ToString()
		{
			return "ParametrizedMultiLanguageText: Text=" + this.Text;
		}
	}
}
