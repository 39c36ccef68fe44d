using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;

namespace BrideVik
{
    /// <summary>
    /// Controller for a textbox error adorner that holds an error message over textbox.
    /// The Adorner is displayed in case the text box IsVisible is true and Validation.GetHasError
    /// of the text box is true.
    /// </summary>
    internal class TextBoxErrorAdornerController
    {
        private TextBox m_TextBox;
        private TextBoxErrorAdorner m_Adorner;
        private DependencyPropertyDescriptor m_HasErrorsDescriptor;
        private bool m_IsVisibleChangedTriggered;
        private Rect m_LayoutRect = new Rect();
        private AdornerLayer m_UsedAdornerLayer;

        /// <summary>
        /// Occurs when the adorner display changes (visible or not)
        /// </summary>
        public event EventHandler IsAdornerVisibleChanged;

        /// <summary>
        /// Occurs when the adorner layout changes (e.g. a new text is entered in 
        /// the monitored textbox)
        /// </summary>
        public event EventHandler AdornerLayoutChanged;

        /// <summary>
        /// Gets a bool value indicating whether the adorner is visible
        /// </summary>
        public bool IsAdornerVisible { get { return m_Adorner != null; } }

        /// <summary>
        /// Gets the Adorner currently hold by the controller
        /// </summary>
        public TextBoxErrorAdorner Adorner { get { return m_Adorner; } }

        /// <summary>
        /// Create a new instance with the given textbox to monitor
        /// </summary>
        /// <param name="textBox">The monitored textbox</param>
        public TextBoxErrorAdornerController(TextBox textBox)
        {
            m_TextBox = textBox;
            m_TextBox.IsVisibleChanged += m_TextBox_IsVisibleChanged;
        }

        /// <summary>
        /// The HasError subscription exists only while the box is visible, so a hidden box neither
        /// shows nor tracks errors.
        /// </summary>
        private void m_TextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (m_TextBox.IsVisible)
            {
                AdviseForDescriptor();
            }
            else
            {
                UnadviseFromDescriptor();
            }

            ManageAdorner();
        }

        private void ManageAdorner()
        {
            // One adorner at most exists at a time; it is created when the box is visible and has
            // an error, and removed otherwise.
            if (m_TextBox.IsVisible && Validation.GetHasError(m_TextBox))
            {
                if (m_Adorner == null)
                {
                    //create a new adorner
                    TextBoxErrorAdornerContent errorContent = new TextBoxErrorAdornerContent(m_TextBox);
                    m_Adorner = new TextBoxErrorAdorner(errorContent, m_TextBox);
                    m_Adorner.IsVisibleChanged += m_Adorner_IsVisibleChanged;
                    m_Adorner.LayoutUpdated += new EventHandler(m_Adorner_LayoutUpdated);
                    // This is reset so that the first layout pass after the adorner appears
                    // reports visibility instead of layout.
                    m_IsVisibleChangedTriggered = false;

                    m_UsedAdornerLayer = AdornerLayer.GetAdornerLayer(m_TextBox);
                    // A layer shorter than 80 is treated as too small, and the adorner goes onto
                    // the layer of the window content instead.
                    if ((m_UsedAdornerLayer != null) && (m_UsedAdornerLayer.ActualHeight < 80d))
                    {
                        //Maybe this is a tabitem adornerlayer - fallback to main element
                      Window window = Window.GetWindow(m_TextBox);
                      if (window != null)
                        m_UsedAdornerLayer = AdornerLayer.GetAdornerLayer(window.Content as UIElement);
                    }

                    // Without any adorner layer, the adorner is kept but never shown until the
                    // error clears.
                    if (m_UsedAdornerLayer != null)
                    {
                        m_UsedAdornerLayer.Add(m_Adorner);
                    }
                }
            }
            else if (m_Adorner != null)
            {
                // The adorner is removed from the same layer it was added to, which may be the
                // window's layer rather than the box's own.
                if (m_UsedAdornerLayer != null)
                {
                    m_UsedAdornerLayer.Remove(m_Adorner);
                }

                m_Adorner.Disconnect();
                m_Adorner.IsVisibleChanged -= m_Adorner_IsVisibleChanged;
                m_Adorner.LayoutUpdated -= m_Adorner_LayoutUpdated;
                m_Adorner = null;
                m_UsedAdornerLayer = null;

                if (IsAdornerVisibleChanged != null)
                {
                    IsAdornerVisibleChanged(this, EventArgs.Empty);

                }
            }
        }

        private void m_Adorner_LayoutUpdated(object sender, EventArgs e)
        {
            if (m_IsVisibleChangedTriggered)
            {
                Rect currRect = LayoutInformation.GetLayoutSlot(m_Adorner);
                if (currRect != m_LayoutRect)
                {
                    m_LayoutRect = currRect;

                    if (AdornerLayoutChanged != null)
                    {
                        AdornerLayoutChanged(this, EventArgs.Empty);
                    }
                }
            }
            else
            {
                // layout updated is called when adorner visibility changed == true
                // so forward this event
                if (m_Adorner.IsVisible)
                {
                    if (IsAdornerVisibleChanged != null)
                    {
                        IsAdornerVisibleChanged(this, EventArgs.Empty);
                    }

                    m_IsVisibleChangedTriggered = true;
                }
            }
        }

        private void m_Adorner_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // just forward the current visible value on first change
            // (this is called by default on first visible true).
            if (m_Adorner.IsVisible && IsAdornerVisibleChanged != null)
            {
                IsAdornerVisibleChanged(this, EventArgs.Empty);
            }

            // This is a one-shot handler that unsubscribes itself after the first change.
            m_Adorner.IsVisibleChanged -= m_Adorner_IsVisibleChanged;
        }

        private void UnadviseFromDescriptor()
        {
            if (m_HasErrorsDescriptor != null)
            {
                m_HasErrorsDescriptor.RemoveValueChanged(m_TextBox, HasErrorChanged);
                m_HasErrorsDescriptor = null;
            }
        }

        private void AdviseForDescriptor()
        {
            // The descriptor is fetched again on every advise; UnadviseFromDescriptor removes it
            // when the box hides, so handlers do not pile up.
            m_HasErrorsDescriptor = DependencyPropertyDescriptor.FromProperty(Validation.HasErrorProperty, typeof(TextBox));
            m_HasErrorsDescriptor.AddValueChanged(m_TextBox, HasErrorChanged);
        }

        private void HasErrorChanged(object sender, EventArgs arsg)
        {
            ManageAdorner();
        }
    }
}
