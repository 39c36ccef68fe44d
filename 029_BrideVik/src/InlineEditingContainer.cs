/*
 * Switches a Grid between an InlineEditingTextBlock child and an InlineEditingTextBox it creates
 * on demand, driven by a view model's IsInEditMode. Reset attaches the view model through a weak
 * PropertyChanged subscription, and setting up the text block is postponed until the control is
 * loaded. Losing either selection or active selection ends edit mode, and edit-mode changes are
 * applied through the Dispatcher, with a 30 ms pause before the editor is hidden.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace BrideVik
{
    public class InlineEditingContainer : Grid
    {
        public InlineEditingContainer()
        {
            Loaded += InlineEditingContainer_Loaded;
        }

        public const int HideDelayInMilliseconds = 30;
        private IInlineEditableViewModel m_InlineEditableViewModel;

        /// <summary>
        /// Does nothing for the view model already held; otherwise it detaches the old one first,
        /// and a null argument leaves the container with no view model at all.
        /// </summary>
        public void Reset(IInlineEditableViewModel viewModel)
        {
            if (viewModel != m_InlineEditableViewModel)
            {
                Unload();

                m_InlineEditableViewModel = viewModel;

                if (m_InlineEditableViewModel == null)
                {
                    return;
                }

                // The weak event manager keeps the view model from holding the container alive;
                // string.Empty subscribes to every property name.
                PropertyChangedEventManager.AddHandler(m_InlineEditableViewModel, m_InlineEditableViewModel_PropertyChanged, string.Empty);

                TryInitializeTextBlock();
            }
        }

        public void Unload()
        {
            if (m_InlineEditableViewModel != null)
            {
                PropertyChangedEventManager.RemoveHandler(m_InlineEditableViewModel, m_InlineEditableViewModel_PropertyChanged, string.Empty);
                m_InlineEditableViewModel = null;
            }

            // Runs even when no view model was attached, so the text block is always cleared.
            InlineEditingTextBlock?.InitializeInternal(null);
        }

        private void TryInitializeTextBlock()
        {
            // Removing before adding ensures the Loaded handler is subscribed once, however often
            // this runs before loading.
            if (IsLoaded == false)
            {
                Loaded -= InlineEditingContainer_Loaded;
                Loaded += InlineEditingContainer_Loaded;
                return;
            }

            InlineEditingTextBlock?.InitializeInternal(m_InlineEditableViewModel);
            ManageVisibility();
        }

        private void InlineEditingContainer_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes so reloading the control, such as when it is moved in the tree, does
            // not initialize it again unless a view model was set while it was unloaded.
            Loaded -= InlineEditingContainer_Loaded;
            TryInitializeTextBlock();
        }

        private InlineEditingTextBox InlineEditingTextBoxOrNull => Children.OfType<InlineEditingTextBox>().FirstOrDefault();

        private InlineEditingTextBlock InlineEditingTextBlock => Children.OfType<InlineEditingTextBlock>().FirstOrDefault();

        private void m_InlineEditableViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IInlineEditableViewModel viewModel = (IInlineEditableViewModel) sender;
            // Setting IsInEditMode to false raises the IsInEditMode change that is handled below.
            if (e.PropertyName == "IsSelected" || e.PropertyName == "IsSelectionActive")
            {
                if (viewModel.IsSelected == false || viewModel.IsSelectionActive == false)
                {
                    viewModel.IsInEditMode = false;
                }

                if (e.PropertyName == "IsSelectionActive")
                {
                    InlineEditingTextBlock?.SetLastSelectionActiveTickCount(SharedUtilities.GetTickCount64());
                }
            }

            if (e.PropertyName == "IsInEditMode")
            {
                // viewModel comes from the sender, but ManageVisibility reads the current
                // m_InlineEditableViewModel, which a Reset may have replaced during the delay.
                Dispatcher?.BeginInvoke(new Action(async () =>
                {
                    if (viewModel.IsInEditMode == false)
                    {
                        await Task.Delay(HideDelayInMilliseconds);
                    }

                    ManageVisibility();
                }));
            }
        }

        private void ManageVisibility()
        {
            if (m_InlineEditableViewModel != null)
            {
                // Requires an InlineEditingTextBlock child; it becomes Hidden, keeping its layout
                // space, while the text box is shown.
                InlineEditingTextBlock.Visibility = m_InlineEditableViewModel.IsInEditMode ? Visibility.Hidden : Visibility.Visible;

                var inlineEditingTextBox = InlineEditingTextBoxOrNull;
                var requestedVisibility = m_InlineEditableViewModel.IsInEditMode ? Visibility.Visible : Visibility.Collapsed;

                // The text box is created only when edit mode starts and removed when it ends, so
                // each edit session gets a new box.
                if (inlineEditingTextBox == null && requestedVisibility == Visibility.Visible)
                {
                    var newOne = new InlineEditingTextBox(InlineEditingTextBlock, m_InlineEditableViewModel);
                    Children.Add(newOne);
                    newOne.Visibility = Visibility.Visible;
                }
                else if (inlineEditingTextBox != null && requestedVisibility != Visibility.Visible)
                {
                    Children.Remove(InlineEditingTextBoxOrNull);
                }
            }
        }
    }
}
