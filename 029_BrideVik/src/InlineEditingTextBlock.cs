/*
 * A TextBlock that switches a linked view model into edit mode in response to left clicks. With
 * StartOnDoubleClick set, a double click starts editing at once. Otherwise a plain click starts a
 * delayed attempt that waits one system double-click interval, then gives up if a newer click, a
 * drag, a Cancel call or a changed view model state intervened. The owner must link the view model
 * through InitializeInternal and keep the selection tick current via
 * SetLastSelectionActiveTickCount. The mouse handlers and the pending attempt coordinate through
 * m_LastMouseDown, m_IsInlineEditingCanceled and an instance stamp.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;

namespace BrideVik
{
    public class InlineEditingTextBlock: TextBlock
    {
        public bool StartOnDoubleClick
        {
            get { return (bool)GetValue(StartOnDoubleClickProperty); }
            set { SetValue(StartOnDoubleClickProperty, value); }
        }

        public static readonly DependencyProperty StartOnDoubleClickProperty =
            DependencyProperty.Register(nameof(StartOnDoubleClick), typeof(bool), typeof(InlineEditingTextBlock), new PropertyMetadata(default(bool)));


        /// <summary>
        /// Returns the system double-click interval in milliseconds. It serves as the delay before
        /// editing starts and as the window for rejecting rapid or just-selecting clicks.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern uint GetDoubleClickTime();

        
        /// <summary>
        ///  Storing the last Mouse-down tick
        /// </summary>
        private long m_LastMouseDown;

        /// <summary>
        ///  Storing the tick when selection was last on for this item
        /// </summary>
        private long m_LastSelectionActiveTickCount;

        /// <summary>
        /// Linked inline editable view model
        /// </summary>
        private IInlineEditableViewModel m_InlineEditableViewModel;

        /// <summary>
        /// Member flag for canceling inline editing
        /// </summary>
        bool m_IsInlineEditingCanceled;
        /// <summary>
        /// Stamp from Environment.TickCount of the latest attempt or drag. A pending attempt
        /// compares its saved copy after the delay and quits if the stamp has changed.
        /// </summary>
        int m_CurrentTryStartInlineEditingAsyncInstance;

        public InlineEditingTextBlock()
        {
            this.MouseLeftButtonDown += InlineEditingTextBlock_MouseLeftButtonDown;
            this.MouseLeftButtonUp += InlineEditingTextBlock_MouseLeftButtonUp;
            this.MouseMove += InlineEditingTextBlock_MouseMove;
        }

        void InlineEditingTextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        internal void InitializeInternal(IInlineEditableViewModel viewModel)
        {
            m_InlineEditableViewModel = viewModel;
        }

        /// <summary>
        /// Cancels inline editing
        /// </summary>
        public void Cancel()
        {
            // The pending attempt checks this flag after its delay, so a cancel during the wait
            // stops editing from starting.
            m_IsInlineEditingCanceled = true;
            if (m_InlineEditableViewModel != null)
            {
                if (m_InlineEditableViewModel.IsInEditMode)
                {
                    m_InlineEditableViewModel.IsInEditMode = false;
                }
            }
        }

        private void InlineEditingTextBlock_MouseMove(object sender, MouseEventArgs e)
        {
            // Moving with any button held counts as a drag. Restamping invalidates a pending
            // attempt, and the flag blocks it as well.
            if(Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed || Mouse.RightButton == MouseButtonState.Pressed || Mouse.MiddleButton == MouseButtonState.Pressed)
            {
                m_CurrentTryStartInlineEditingAsyncInstance = Environment.TickCount;
                m_IsInlineEditingCanceled = true;
            }
        }

        /// <summary>
        /// Called from OwnerView to sync last selection active tick count
        /// </summary>
        internal void SetLastSelectionActiveTickCount(long lastSelectionActiveTickCount)
        {
            m_LastSelectionActiveTickCount = lastSelectionActiveTickCount;
        }

        private async void InlineEditingTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks with Ctrl or Shift held never start editing and are left unhandled.
            if(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                return;
            }

            // Each plain click clears an earlier cancel so that this click's attempt can proceed.
            m_IsInlineEditingCanceled = false;

            if (StartOnDoubleClick)
            {
                if (e.ClickCount == 2)
                {
                    if(!CanStartInlineEditing())
                    {
                        return;
                    }

                    m_InlineEditableViewModel.IsInEditMode = true;
                    e.Handled = true;
                    // Updates the last-click time that TryStartInlineEditingAsync uses for its
                    // rapid-click check.
                    m_LastMouseDown = SharedUtilities.GetTickCount64();
                } 
            } else if (await TryStartInlineEditingAsync())
            {
                // Reached only when the attempt actually switched the view model to edit mode.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns true only if it set edit mode. With a 500 ms interval, a click 300 ms after the
        /// last recorded click returns false at once. A click 600 ms later records its time, waits
        /// 500 ms, and succeeds only if nothing intervened.
        /// </summary>
        private async Task<bool> TryStartInlineEditingAsync()
        {
            uint doubleClickTime = GetDoubleClickTime();
            m_CurrentTryStartInlineEditingAsyncInstance = Environment.TickCount;

            // A click inside one interval of the previous recorded click is treated as part of a
            // double click and ignored, and m_LastMouseDown is left unchanged.
            if (m_LastMouseDown + doubleClickTime > SharedUtilities.GetTickCount64())
            {
                return false;
            }
            m_LastMouseDown = SharedUtilities.GetTickCount64();
            // Refuses if the item became selected within the last interval, so a click that has
            // just selected the item does not also open the editor.
            if (SharedUtilities.GetTickCount64() - doubleClickTime < m_LastSelectionActiveTickCount)
            {
                return false;
            }

            if (!CanStartInlineEditing())
            {
                return false;
            }


            // Local copy of the stamp set above. MouseMove or a later click overwrites the field,
            // and that mismatch ends this attempt.
            int myInstance = m_CurrentTryStartInlineEditingAsyncInstance;

            await Task.Delay((int)doubleClickTime);

            if (myInstance != m_CurrentTryStartInlineEditingAsyncInstance)
            {
                return false;
            }

            // A button still held after the delay stops the attempt.
            if (Mouse.LeftButton == MouseButtonState.Pressed || Mouse.RightButton == MouseButtonState.Pressed)
            {
                return false;
            }
            // Rechecked because selection, editability or edit mode may have changed during the
            // wait.
            if (m_IsInlineEditingCanceled || !CanStartInlineEditing())
            {
                return false;
            }

            m_InlineEditableViewModel.IsInEditMode = true;
            return true;
        }

        private bool CanStartInlineEditing()
        {
            if(m_InlineEditableViewModel == null)
            {
                return false;
            }
            // Editing requires the item to be selected, its name editable and edit mode not
            // already on.
            if (!m_InlineEditableViewModel.IsSelected || !m_InlineEditableViewModel.IsDisplayNameEditable || m_InlineEditableViewModel.IsInEditMode)
            {
                return false;
            }
            return true;
        }
    }
}
