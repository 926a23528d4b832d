/*
 * Holds background height, width and X and Y offsets for the main window's current diagram, with
 * change notification for bindings. Each setter stores the value and calls NotifyPropertyChanged.
 * That call raises PropertyChanged and then, on the UI thread, marks the main window's current
 * data as unsaved.
 */
using System;
using System.ComponentModel;
using System.Windows;
using KIWIMonitor.ViewModels;

namespace KIWIMonitor.Dialogs
{
    public class ViewModel : INotifyPropertyChanged
    {
        public DiagramViewModel diagram;

        /// <summary>
        /// Size defaults to 100 by 100 with zero offsets.
        /// </summary>
        private int bgHeight = 100;

        private int bgWidth = 100;

        private int bgXOffset = 0;

        private int bgYOffset = 0;

        public string BgUri = "";

        public ViewModel()
        {
            // The diagram is captured once here, so a later switch of the current diagram is not
            // seen by this instance.
            diagram = ((MainWindow)Application.Current.MainWindow).CurrentDiagram;

            BgUri = "123123123";
        }

        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            
        }

        public int BgHeight
        {
            get { return bgHeight; }
            // Notifies even when the value is unchanged, so setting 100 again still marks data as
            // unsaved.
            set
            {
                bgHeight = value;
                NotifyPropertyChanged("BgHeight");
            }
        }

        public int BgWidth
        {
            get { return bgWidth; }
            set
            {
                bgWidth = value;
                NotifyPropertyChanged("BgWidth");
            }
        }

        public int BgXOffset
        {
            get { return bgXOffset; }
            set
            {
                bgXOffset = value;
                NotifyPropertyChanged("BgXOffset");
            }
        }

        public int BgYOffset
        {
            get { return bgYOffset; }
            set
            {
                bgYOffset = value;
                NotifyPropertyChanged("BgYOffset");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The unsaved flag is set only when PropertyChanged has at least one subscriber.
        /// Dispatcher.Invoke runs the update on the UI thread, and any exception there is
        /// swallowed, so the setter itself does not fail if the main window or its data is missing.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                try
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (Application.Current.MainWindow != null)
                            if (((MainWindow)Application.Current.MainWindow).currdata != null)
                                ((MainWindow)Application.Current.MainWindow).currdata.HasUnsavedData = true;
                    });
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
