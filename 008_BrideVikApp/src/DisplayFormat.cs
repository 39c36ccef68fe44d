/*
 * Holds either a number format or a date/time format and sorts a raw format string into one of
 * them. An empty string means no formatting, "G" is the general number format, a string accepted
 * by DateTimeFormat's strict parser becomes a date/time format, and anything else is parsed as a
 * number format. The typed accessors throw NotSupportedException when FormatType does not match.
 */
using System;

namespace BrideVik.App
{
    public class DisplayFormat
    {
        private readonly NumberFormat m_NumberFormat;
        private readonly DateTimeFormat m_DateTimeFormat;

        /// <summary>
        /// Decides which typed accessor may be read. With WithoutFormatting, both accessors throw.
        /// </summary>
        public DisplayFormatType FormatType { get; }

        public NumberFormat NumberFormat
        {
            get
            {
                if (FormatType != DisplayFormatType.NumberFormat)
                {
                    throw new NotSupportedException();
                }

                return m_NumberFormat;
            }
        }

        public DateTimeFormat DateTimeFormat
        {
            get
            {
                if (FormatType != DisplayFormatType.DateTimeFormat)
                {
                    throw new NotSupportedException();
                }

                return m_DateTimeFormat;
            }
        }

        /// <summary>
        /// The number branch returns a rebuilt invariant string, while the date/time branch returns
        /// the stored Format, which for a parsed string is the original text.
        /// </summary>
        public string Format
        {
            get
            {
                if (FormatType == DisplayFormatType.WithoutFormatting)
                {
                    return null;
                }

                if (m_NumberFormat != null)
                {
                    return m_NumberFormat.ToInvariantFormatString();
                }

                return m_DateTimeFormat.Format;
            }
        }

        public DisplayFormat(NumberFormat numberFormat)
        {
            if (numberFormat == null)
            {
                throw new ArgumentNullException("numberFormat");
            }

            m_NumberFormat = numberFormat;
            FormatType = DisplayFormatType.NumberFormat;
        }

        public DisplayFormat(DateTimeFormat dateTimeFormat)
        {
            if (dateTimeFormat == null)
            {
                throw new ArgumentNullException("dateTimeFormat");
            }

            m_DateTimeFormat = dateTimeFormat;
            FormatType = DisplayFormatType.DateTimeFormat;
        }

        /// <summary>
        /// The empty case still creates a NumberFormat, but Format returns null before that object
        /// is consulted.
        /// </summary>
        public DisplayFormat(string displayFormat)
        {
            if (string.IsNullOrEmpty(displayFormat))
            {
                // No Formatting
                m_NumberFormat = new NumberFormat(displayFormat);
                FormatType = DisplayFormatType.WithoutFormatting;
            }
            else if (displayFormat == "G")
            {
                // General Number Format
                m_NumberFormat = new NumberFormat(displayFormat);
                FormatType = DisplayFormatType.NumberFormat;
            }
            else
            {
                // Try to parse it as a DateTime Format
                var dtFormat = new DateTimeFormat(displayFormat, false);
                // Passing false keeps an invalid date string invalid, so it falls through to
                // number parsing. For example, "0.00 kg" splits into two parts, the first is not
                // the date pattern, and it becomes a number format.
                if (dtFormat.IsValid)
                {
                    m_DateTimeFormat = dtFormat;
                    FormatType = DisplayFormatType.DateTimeFormat;
                }
                else
                {
                    // Otherwise it must be a Number Format
                    m_NumberFormat = new NumberFormat(displayFormat);
                    FormatType = DisplayFormatType.NumberFormat;
                }
            }
        }
    }
}
