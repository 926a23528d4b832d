/*
 * Holds the main window's project, fixed at construction, and five view flags that each raise
 * PropertyChanged through one shared setter, so bindings refresh only when a flag's value really
 * changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace KIWIMonitor.ViewModels
{
    /// <summary>
    /// DataContext of the main window: the loaded project and the view flags its layout binds to.
    /// </summary>
    internal sealed class MainWindowViewModel : INotifyPropertyChanged
    {
        private bool hasByteCode, isEditorModeVM, isFullScreen, isHideTabs, isHideLibrary;

        public MainWindowViewModel(ProjectViewModel project)
        {
            CurrentProject = project;
        }

        public ProjectViewModel CurrentProject { get; }
        public bool HasByteCode { get => hasByteCode; set => Set(ref hasByteCode, value); }
        public bool IsEditorModeVM { get => isEditorModeVM; set => Set(ref isEditorModeVM, value); }
        public bool IsFullScreen { get => isFullScreen; set => Set(ref isFullScreen, value); }
        public bool IsHideTabs { get => isHideTabs; set => Set(ref isHideTabs, value); }
        public bool IsHideLibrary { get => isHideLibrary; set => Set(ref isHideLibrary, value); }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propName with the calling property's name, so IsFullScreen's
        /// setter raises "IsFullScreen"; the early return means setting IsFullScreen = true twice
        /// raises just one event.
        /// </summary>
        private void Set(ref bool field, bool value, [CallerMemberName] string propName = null)
        {
            if (field == value) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
