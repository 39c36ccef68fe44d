/*
 * Wraps one installed application as a list row for data binding. Identity fields are forwarded
 * from InstalledApplicationInfo, and an error flag and tooltip are added and set from diagnosis
 * results.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.UI.UserControls;

namespace BrideVik.ApplicationServer.UI.ViewModel
{
    internal sealed class ApplicationListViewItemModel : INotifyPropertyChanged
    {
        [NotNull]
        public InstalledApplicationInfo InstalledApplicationInfo { get; }
        /// <summary>
        /// These pass-through properties read the wrapped info on each access and raise no change
        /// events, since the info object never changes.
        /// </summary>
        public string ApplicationGuid => InstalledApplicationInfo.ApplicationGuid;
        public DateTime InstalledOn => InstalledApplicationInfo.InstalledOn;
        public string InstalledBy => InstalledApplicationInfo.InstalledBy;
        public string UniqueApplicationName => InstalledApplicationInfo.UniqueApplicationName;
        public ApplicationInfoData ApplicationInfo => InstalledApplicationInfo.ApplicationInfo;
        /// <summary>
        /// HasErrors is false until the first UpdateState call with non-null error info.
        /// </summary>
        public bool HasErrors { get; private set; }
        public IMultiLanguageText ToolTipText { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationListViewItemModel" /> class.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">installedApplicationInfo</exception>
        public ApplicationListViewItemModel([NotNull] InstalledApplicationInfo installedApplicationInfo)
        {
            // Null is rejected so that the pass-through properties can never dereference null.
            InstalledApplicationInfo = installedApplicationInfo ?? throw new ArgumentNullException(nameof(installedApplicationInfo));
        }

        /// <summary>
        /// Updates the state.
        /// </summary>
        /// <param name="errorInfo">The error info.</param>
        public void UpdateState(DiagnosisApplicationErrorInfo errorInfo)
        {
            // A null error info leaves the previous flag and tooltip unchanged and raises no
            // events.
            if (errorInfo != null)
            {
                // Either active system errors or an error status marks the row as faulty.
                HasErrors = errorInfo.HasActiveSystemErrors || errorInfo.HasErrorStatus;
                ToolTipText = ApplicationPanelUtilities.GetToolTipTextForActiveSystemErrors(HasErrors);
                // Both events fire on every call, even if the values did not change.
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged(nameof(ToolTipText));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional invoke skips raising when nobody is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
