/*
 * Couples one connection with its two end UnitPanels and the elements that draw it: an ArrowLine,
 * plus a label TextBlock only when the connection has a first title. Endpoints are not set here;
 * AreaPanel adds both elements to its canvas and passes the object to the layout.
 */
using System;
using System.Linq;
using System.Windows.Media;
using BrideVik.Styles;


namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    public class ConnectionLine
    {
        private readonly CommunicationConnection m_CommunicationConnection;

        public ArrowLine Line { get; }

        public System.Windows.Controls.TextBlock TextBlock { get; }

        public UnitPanel From { get; }

        public UnitPanel To { get; }

        public CommunicationConnectionType Type
        {
            get
            {
                return m_CommunicationConnection.Type;
            }
        }

        public ConnectionLine(UnitPanel from, UnitPanel to, CommunicationConnection connection)
        {
            From = from;
            To = to;
            m_CommunicationConnection = connection;

            Brush color = Theme.SelectedInactiveBackgroundBrush;
            // A missing state counts as normal; any state other than Up draws the line red.
            if (connection.State != null && connection.State.Type != CommunicationStateType.Up)
            {
                color = Brushes.Red;
            }

            Line = new ArrowLine
            {
                Stroke = color,
                StrokeThickness = 1,
                StrokeEndLineCap = PenLineCap.Triangle
            };

            if (!string.IsNullOrEmpty(connection.Title1))
            {
                // The opaque white background keeps the line from showing through the label text.
                TextBlock = new System.Windows.Controls.TextBlock
                {
                    Text = connection.Title1,
                    Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255))
                };
                // Title2 is only appended under Title1, so a connection with only Title2 gets no
                // label.
                if (!string.IsNullOrEmpty(connection.Title2))
                {
                    TextBlock.Text += Environment.NewLine + connection.Title2;
                }
            }
        }
    }
}
