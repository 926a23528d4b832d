/*
 * Describes one signal bit of a device: the caption, device type, hint and time text raise change
 * notifications for bound views, while the address, bit, tag and value fields are plain.
 */
using System;
using KIWIMonitor.Utility;

namespace KIWIMonitor.StationElements
{
    public class Sign:Notifier
    {
        private String caption;
        public String Caption { 
            get => caption;
            set {
                caption = value;
                NotifyPropertyChanged("Caption");
            } 
        }

        public int Addr;
        public int Bit;
        public int Tag;
        public string Ttype;
        public bool Value; 

        public int IdDev; 
        public string devType;
        public string devHint;
        public string datetime;

        public string DevType
        {
            get => devType;
            set
            {
                devType = value;
                NotifyPropertyChanged("DevType");
            }
        }

        public string DevHint
        {
            get => devHint;
            set
            {
                devHint = value;
                NotifyPropertyChanged("DevHint");
            }
        }

        /// <summary>
        /// Holds the time as preformatted text rather than a DateTime value, and raises its
        /// notification under the name "DateTime".
        /// </summary>
        public string DateTime
        {
            get => datetime;
            set
            {
                datetime = value;
                NotifyPropertyChanged("DateTime");
            }
        }
    }
}
