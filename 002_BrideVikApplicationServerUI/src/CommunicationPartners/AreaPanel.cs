/*
 * Builds a canvas diagram of a communication area. Reset replaces all children with one UnitPanel
 * per unit, an optional NotesPanel and one ConnectionLine per connection, then runs a layout pass.
 * Each unit or notes panel's SizeChanged starts another pass, so positions are recomputed once WPF
 * has measured the panels. A pass hands the unit, line, notes and debugging-rectangle collections
 * to Layouter and reports the resulting size through the Layouted event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;


namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    public class AreaPanel : Canvas
    {
        private CommunicationArea m_CommunicationArea;

        private readonly List<UnitPanel> m_Units;
        private readonly List<ConnectionLine> m_ConnectionLines;
        private readonly List<Rectangle> m_DebuggingRectangles;
        private NotesPanel m_NotesPanel;

        /// <summary>
        /// Re-entrancy guard: set while a pass runs, so size changes raised during that pass return
        /// early instead of starting a nested one.
        /// </summary>
        private bool m_LayoutJobQueued;

        public AreaPanel()
        {
            m_Units = new List<UnitPanel>();
            m_ConnectionLines = new List<ConnectionLine>();
            m_DebuggingRectangles = new List<Rectangle>();
        }

        public event EventHandler<LayoutedEventArgs> Layouted;

        /// <summary>
        /// Units are built before connections because each connection looks up its end panels by
        /// unit id.
        /// </summary>
        public void Reset(CommunicationArea communicationArea)
        {
            if (communicationArea == null)
            {
                throw new ArgumentNullException("communicationArea");
            }

            m_CommunicationArea = communicationArea;

            m_Units.Clear();
            m_ConnectionLines.Clear();
            m_DebuggingRectangles.Clear();
            m_NotesPanel = null;

            Children.Clear();

            foreach (var communicationUnit in communicationArea.Units)
            {
                var unitPanel = AddUnitPanel(communicationUnit);
                m_Units.Add(unitPanel);
            }

            if (communicationArea.Notes.Any())
            {
                m_NotesPanel = AddNotesPanel(communicationArea.Notes);
            }

            // Connections are added to Children after the units, so with equal ZIndex their lines
            // and labels render above the unit panels.
            foreach (var communicationConnection in communicationArea.Connections)
            {
                var connectionLine = AddConnectionLine(communicationConnection);
                m_ConnectionLines.Add(connectionLine);
            }

            Layout();
        }

        private NotesPanel AddNotesPanel(IEnumerable<CommunicationAreaNote> communicationAreaNotes)
        {
            var result = new NotesPanel(communicationAreaNotes);
            Children.Add(result);

            result.SizeChanged += Panel_SizeChanged1;

            return result;
        }

        private void Panel_SizeChanged1(object sender, SizeChangedEventArgs e)
        {
            Layout();
        }

        private ConnectionLine AddConnectionLine(CommunicationConnection communicationConnection)
        {
            // GetUnitPanelById uses First, so a connection whose From or To id matches no unit
            // throws InvalidOperationException and aborts Reset.
            var result = new ConnectionLine(GetUnitPanelById(communicationConnection.From.Id), GetUnitPanelById(communicationConnection.To.Id), communicationConnection);
            if (result.Line != null)
            {
                Children.Add(result.Line);
            }
            if (result.TextBlock!=null)
            {
                Children.Add(result.TextBlock);
            }
            return result;
        }

        private UnitPanel GetUnitPanelById(long id)
        {
            return m_Units.First(a => a.Id == id);
        }

        private UnitPanel AddUnitPanel(CommunicationUnit communicationUnit)
        {
            var unitPanel = new UnitPanel(communicationUnit);
            unitPanel.SizeChanged += Panel_SizeChanged;

            Children.Add(unitPanel);

            return unitPanel;
        }


        private void Panel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Layout();
        }

        private void Layout()
        {
            if (m_LayoutJobQueued)
            {
                return;
            }

            m_LayoutJobQueued = true;

            LayoutDirectly();

            m_LayoutJobQueued = false;
        }

        private void LayoutDirectly()
        {
            // No layout is done until every unit panel has a measured, non-zero width and height;
            // the SizeChanged handlers call back once the sizes arrive. The notes panel's size is
            // not checked.
            foreach (var unitPanel in m_Units)
            {
                if (Math.Abs(unitPanel.ActualHeight) < 0.001)
                {
                    return;
                }
                if (Math.Abs(unitPanel.ActualWidth) < 0.001)
                {
                    return;
                }
            }

            // With no units nothing is positioned and Layouted is not raised.
            if (m_Units.Any())
            {
                var layouter = new Layouter(m_Units, m_ConnectionLines, m_NotesPanel, m_DebuggingRectangles);
                var desiredSize = layouter.Layout();

                // Copying the handler to a local keeps the null check and the call on the same
                // delegate even if a subscriber detaches in between.
                var wasLayouted = Layouted;
                if (wasLayouted != null)
                {
                    var eventArgs = new LayoutedEventArgs(desiredSize);
                    wasLayouted(this, eventArgs);
                }
            }
        }
    }
}
