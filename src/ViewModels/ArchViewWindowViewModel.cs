/*
 * Loads the metric list and a journal of archived values through the main window's DBHelper. It
 * arranges the metrics into a scheme, device and metric tree, and plots one OxyPlot line per
 * metric for the window between MinTimestamp and MaxTimestamp. UpdateData drives the cycle: it
 * fetches dsM and ds, then RefreshList merges the rows into schemes and rebuilds the flat metrics
 * list. RefreshPlot then turns journal rows into JournalRecord entries and line series.
 * RefreshPlot iterates metrics, which only AddMetrics fills, so RefreshList has to run before it.
 * The nested classes hold the tree nodes and the journal records.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using MySql.Data.MySqlClient;

namespace KIWIMonitor.ViewModels
{
    public class ArchViewWindowViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Result of getMetricList. In table 0 each row describes one metric together with its
        /// device columns (dName, dComment, dGuid) and its scheme columns (sName, sId, sGuid),
        /// which RefreshList reads.
        /// </summary>
        public System.Data.DataSet dsM;
        /// <summary>
        /// Journal rows for the current window, read by RefreshPlot from the table named Table and
        /// exposed afterwards through dataView.
        /// </summary>
        public System.Data.DataSet ds;

        /// <summary>
        /// Root of the tree built by RefreshList. It is never cleared, so nodes persist across
        /// refreshes, and each node's children sit in its Metrics collection.
        /// </summary>
        public ObservableCollection<Metric> schemes = new ObservableCollection<Metric>();
        /// <summary>
        /// Rebuilt from ds on every RefreshPlot.
        /// </summary>
        public List<JournalRecord> jrs = new List<JournalRecord>();
        private bool gridVisible = true;
        public bool isViewPresent = false;
        private long minTimestamp = 0;
        private long maxTimestamp = 0;

        /// <summary>
        /// Sets the default window. MaxTimestamp is tomorrow's midnight and MinTimestamp is seven
        /// days earlier, so with today at midnight the window covers today and the six days before
        /// it. Both values come from Utility.Helper and are compared with journal timestamps in
        /// RefreshPlot.
        /// </summary>
        public ArchViewWindowViewModel()
        {
            DateTime dt = DateTime.Today;
            dt = dt.AddDays(1);
            MaxTimestamp = Utility.Helper.DateTimeToUnixTimeStamp(dt);
            dt = dt.AddDays(-7);
            MinTimestamp = Utility.Helper.DateTimeToUnixTimeStamp(dt);
        }

        public PlotModel Model { get; private set; }

        /// <summary>
        /// Builds a fresh PlotModel on every call, adds the series, then swaps it into Model and
        /// raises the notification so a bound plot view picks up the new model. Axis titles are set
        /// but painted transparent, so they do not appear on the axes, yet they still fill the {1}
        /// and {3} slots of the tracker text.
        /// </summary>
        public void AddSeries(LineSeries[] ls)
        {
            OxyPlot.PlotModel plotModel = new PlotModel { Title = "", Subtitle = "" };
            plotModel.Axes.Add(new DateTimeAxis() { Position = AxisPosition.Bottom, StringFormat = "HH:mm:ss", IsZoomEnabled = true, AxislineThickness = 1, AxislineColor = OxyColors.Gray,Title = "Дата/время", MajorGridlineStyle=LineStyle.Solid, TitleColor = OxyColors.Transparent, MinorGridlineStyle= LineStyle.Dot });
            // The vertical axis can zoom but not pan; the time axis keeps OxyPlot's default of
            // panning enabled.
            plotModel.Axes.Add(new LinearAxis() { Position = AxisPosition.Left, IsPanEnabled=false, IsZoomEnabled = true, AxislineThickness = 1, Title = "Значение", TitleColor = OxyColors.Transparent, AxislineColor = OxyColors.Gray,  MajorGridlineStyle = LineStyle.Solid, MinorGridlineStyle = LineStyle.Dot });

            foreach (LineSeries i in ls)
                plotModel.Series.Add(i);

            Model = plotModel;
            RaisePropertyChanged("Model");
        }

        /// <summary>
        /// Requires the application's main window to be a MainWindow holding db. Only
        /// MySqlException is caught and shown in a message box; any other exception propagates. If
        /// getJournal fails after getMetricList succeeded, dsM already holds the new list but
        /// neither refresh runs.
        /// </summary>
        public void UpdateData()
        {
            DBHelper.DBHelper dbh = ((MainWindow)Application.Current.MainWindow).db;
            try
            {
                dsM = dbh.getMetricList();               
                ds = dbh.getJournal(MinTimestamp, MaxTimestamp);

                RefreshList();
                RefreshPlot();
            }
            catch (MySqlException ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                
            }
        }

        /// <summary>
        /// Merges dsM into the persistent schemes tree in three passes. The first creates or
        /// renames schemes and creates missing devices, the second builds a Metric for every row,
        /// and the third attaches each metric not already under its device. Existing nodes are
        /// never replaced, so their IsCheckedVisible state survives repeated refreshes.
        /// </summary>
        public void RefreshList()
        {
            int n = 0;            
            n = 0;
            List<string> arr = new List<string>();
            List<string> arrGuid = new List<string>();

            List<string> arrSchemeGuid = new List<string>();
            List<string> arrSchemeName = new List<string>();

            // Seeds the lookup lists with what the tree already holds, so schemes and devices from
            // earlier refreshes are recognised by guid.
            foreach (Metric metr in schemes)
            {
                arrSchemeGuid.Add(metr.guid);
                arrSchemeName.Add(metr.Name);
            }

            foreach (Metric metr in schemes)
            {
                foreach (Metric metr1 in metr.Metrics)
                {
                    arr.Add(metr1.Name);
                    arrGuid.Add(metr1.guid);
                }
            }

            foreach(DataRow dr in dsM.Tables[0].Rows)
            {
                string name = "";
                string guid = dr["dGuid"].ToString();
                string schemeGuid= dr["sGuid"].ToString();
                string mguid = dr["mGuid"].ToString();
                string dComment = dr["dComment"].ToString();
                string sName = "";
                int sId = -1;
                string sGuid = "";

                // Rows without a scheme name create no scheme. A known scheme guid only gets its
                // name refreshed. getSchemeMetricByGuid cannot return null here, because every
                // guid in arrSchemeGuid came from schemes or was added together with a scheme.
                if (dr["sName"] != DBNull.Value)
                {
                    sName = dr["sName"].ToString();
                    sId = Convert.ToInt16(dr["sId"]);
                    sGuid = dr["sGuid"].ToString();
                    if (!arrSchemeGuid.Contains(sGuid))
                    {
                        arrSchemeGuid.Add(sGuid);
                        arrSchemeName.Add(sName);
                        schemes.Add(new Metric() { Name = sName, guid = sGuid, GuidDev = sGuid, Metrics = new ObservableCollection<Metric>() });
                    }
                    else 
                        getSchemeMetricByGuid(sGuid).Name = sName;
                }

                string dName = dr["dName"].ToString();
                string dGuid = dr["dGuid"].ToString();

                // The device label is dName, or dName - dComment when a comment exists: dName Pump
                // with dComment inlet gives Pump - inlet. A blank dName gives Неизвестно. The same
                // rule builds DeviceName in the second pass, and the two must stay identical
                // because the third pass matches on them.
                if (dr["dName"].ToString() != "")
                {
                    if ( dr["dComment"].ToString()!="")
                        name = dr["dName"].ToString() + " - " + dr["dComment"].ToString();
                    else
                        name = dr["dName"].ToString();
                }
                else
                    name = "Неизвестно";
                // Each device guid is handled once. The device goes under the scheme whose guid
                // equals the row's sGuid, and if none matches, later rows with that device guid do
                // not try again.
                if (!arrGuid.Contains(dGuid))
                {
                    arr.Add(name);
                    arrGuid.Add(dGuid);
                    foreach (Metric metr in schemes)
                        if (metr.guid == schemeGuid)
                            metr.Metrics.Add(new Metric() { Name = name, guid = guid, GuidDev= guid, Metrics = new ObservableCollection<Metric>() });
                }
            }

            n = 0;
            ObservableCollection<Metric> metrics = new ObservableCollection<Metric>();
            // Creates a new Metric for every row regardless of the tree. DevRef, Id and guid come
            // from mDevRef, Id and mGuid, GuidDev links the metric to its device by dGuid, and
            // every new metric starts checked.
            foreach (DataRow dr in dsM.Tables[0].Rows)
            {
                Metric mm = new Metric(dr["mName"].ToString(), dr["mUnits"].ToString());
                metrics.Add(new Metric(dr["mName"].ToString(), dr["mUnits"].ToString()));
                metrics[n].Name = dr["mName"].ToString();
                metrics[n].Units = dr["mUnits"].ToString();
                metrics[n].DevRef = Convert.ToInt32(dr["mDevRef"]);
                metrics[n].GuidDev = dr["dGuid"].ToString();
                metrics[n].Id = Convert.ToInt32(dr["Id"]);
                metrics[n].guid = dr["mGuid"].ToString();
                if (dr["dName"].ToString() != "")
                {
                    if (dr["dComment"].ToString()!="")
                        metrics[n].DeviceName = dr["dName"].ToString() + " - " + dr["dComment"].ToString();
                    else
                        metrics[n].DeviceName = dr["dName"].ToString();
                }
                else
                    metrics[n].DeviceName = "Неизвестно";
                metrics[n].IsCheckedVisible = true;
                n++;
            }

            // A metric counts as present when a device whose Name equals its DeviceName already
            // holds a child with the same guid. In that case the fresh object is discarded and the
            // old node is kept. Otherwise the metric goes under the device found by GuidDev, or is
            // dropped when no device has that guid.
            foreach (Metric metric in metrics)
            {
                bool alreadyInTree = false;
                foreach (Metric sch in schemes)
                {
                    foreach (Metric mt in sch.Metrics)
                    {
                        if (metric.DeviceName == mt.Name)
                        {
                            foreach (Metric t in mt.Metrics)
                                if (t.guid == metric.guid)
                                {
                                    alreadyInTree = true;
                                }
                        }
                    }
                }

                if (!alreadyInTree)
                {
                    Metric device = getDevMetricByGuid(metric.GuidDev);
                    if (device != null)
                        device.Metrics.Add(metric);
                }
            }


            // Flattening the updated tree leaves metrics holding exactly the leaf nodes, in
            // scheme, then device, then child order.
            AddMetrics(schemes);
        }

        /// <summary>
        /// Linear search of the top level only, returning the first match or null.
        /// </summary>
        public Metric getSchemeMetricByGuid(string guid)
        {
            foreach (Metric scheme in schemes)
                if (scheme.guid == guid) return scheme;
            return null;
        }
        /// <summary>
        /// Searches the second level, the devices, across all schemes; first match or null.
        /// </summary>
        public Metric getDevMetricByGuid(string guid)
        {
            foreach (Metric scheme in schemes)
            {
                foreach (Metric dev in scheme.Metrics)
                    if (dev.guid == guid) return dev;
            }
            return null;
        }
        /// <summary>
        /// Searches the third level by the integer Id taken from the Id column. RefreshPlot uses it
        /// to map a journal row's mId to its metric.
        /// </summary>
        public Metric getMetricById(int id)
        {
            foreach (Metric scheme in schemes)
            {
                foreach (Metric device in scheme.Metrics)
                {
                    foreach (Metric mm in device.Metrics)
                        if (mm.Id == id) return mm;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds jrs and one LineSeries per entry of metrics, in the same order. An unchecked
        /// metric still gets all its points, but its series is created hidden.
        /// </summary>
        public void RefreshPlot()
        {
            jrs.Clear();            
            foreach (DataRow dr in ds.Tables["Table"].Rows)
            {
                JournalRecord jr = new JournalRecord()
                {
                    TimeStamp = Convert.ToInt32(dr["TimeStamp"]),
                    mValue = Convert.ToSingle(dr["mValue"]),
                    mName = dr["mName"].ToString(),
                    sName = dr["sName"].ToString(),
                    mGuid = Convert.ToInt32(dr["mId"].ToString()),
                    dName = dr["dName"].ToString(),
                    Reason = Convert.ToInt32(dr["Reason"].ToString()),
                };

                // IsFiltered is the inverse of the matching metric's IsCheckedVisible. A record
                // whose mId has no metric in the tree keeps the default false.
                Metric mf = getMetricById(jr.mGuid);
                if (mf!=null)
                    if (mf.IsCheckedVisible)
                        jr.IsFiltered = false;
                    else
                        jr.IsFiltered = true;
                jrs.Add(jr);
            }
                            
                // values and timestamp are sized to the full row count and reused for every
                // metric. j restarts at zero for each metric and counts only that metric's rows,
                // so it stays below the row count.
                LineSeries[] l = new LineSeries[metrics.Count];
            float[] values = new float[ds.Tables["Table"].Rows.Count];
            long[] timestamp = new  long[ds.Tables["Table"].Rows.Count];

            for (int i = 0; i < metrics.Count; i++)
            {                
                l[i] = new LineSeries() { Title = metrics[i].Name + ", " + metrics[i].Units, MarkerType=MarkerType.Circle }; 
                // OxyPlot fills {0} with the series title, {1} and {3} with the axis titles, and
                // {2} and {4} with the X and Y values; Y is shown with three decimals.
                l[i].TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4:0.000}";  

                int j = 0;
              
                foreach (DataRow dr in ds.Tables["Table"].Rows)
                {
                    if (Convert.ToInt32(dr["mId"]) == metrics[i].Id)
                    {
                        values[j] = Convert.ToSingle(dr["mValue"]);
                        timestamp[j] = Convert.ToInt64(dr["TimeStamp"]);
                  
                        if (timestamp[j] > MinTimestamp & timestamp[j] < MaxTimestamp)
                            l[i].Points.Add(new DataPoint(DateTimeAxis.ToDouble(KIWIMonitor.Utility.ModbusConverter.FromUnixTimeSec((ulong)timestamp[j])), values[j]));
                        
                        j++;
                    }

                }
                l[i].IsVisible = metrics[i].IsCheckedVisible;
            }                    

            AddSeries(l);
            // Exposes all journal rows, including those of unchecked metrics and those outside the
            // plotted range.
            dataView = ds.Tables["Table"].DefaultView;

        }

        /// <summary>
        /// Rebuilds metrics from the three-level tree passed in, then raises notifications for
        /// Model, metrics and schemes.
        /// </summary>
        public void AddMetrics(ObservableCollection<Metric> ls)
        {
            metrics = new ObservableCollection<Metric>();
            foreach (Metric sch in ls)
                foreach (Metric dev in sch.Metrics)
                    foreach (Metric mtr in dev.Metrics)
                        metrics.Add(mtr);

            RaisePropertyChanged("Model");
            RaisePropertyChanged("metrics");
            RaisePropertyChanged("schemes");
        }

        public ObservableCollection<Metric> metrics { get; private set; }

        

        /// <summary>
        /// RefreshList builds its tree from Metric nodes, not from these Guid-typed classes.
        /// </summary>
        public class Scheme
        {
            public Guid guid { get; set; }
            public string Name { get; set; }

            public ObservableCollection<ArchDevice> ArchDevices { get; set; }
        }
        public class ArchDevice
        {
            public Guid guid { get; set; }
            public string Name { get; set; }

            public ObservableCollection<Metric> Metrics { get; set; }
        }
        /// <summary>
        /// Serves as scheme, device and metric node alike. Schemes and devices use Name, guid and
        /// the Metrics children, while metric leaves also carry Units, Id, DevRef, GuidDev and
        /// DeviceName. Only Name and IsCheckedVisible call NotifyPropertyChanged.
        /// </summary>
        public class Metric : Notifier
        {
            public string guid { get; set; }
            public ObservableCollection<Metric> Metrics { get; set; }
            public ObservableCollection<Metric> Nodes { get; set; }

            private string name = "Name";
            public string Name
            {
                get
                {
                    return name;
                }
                set
                {
                    name = value;
                    NotifyPropertyChanged("Name");
                }
            }

            private string units = "Units";
            private string deviceName = "DeviceName";
            public string DeviceName
            {
                get
                {
                    return deviceName;
                }
                set
                {
                    deviceName = value;
                }
            }

            public int DevRef
            {
                get
                {
                    return devRef;
                }
                set
                {
                    devRef = value;
                }
            }

            private string guidDev;

            public string Units
            {
                get
                {
                    return units;
                }
                set
                {
                    units = value;
                }
            }

            public string GuidDev
            {
                get
                {
                    return guidDev;
                }
                set
                {
                    guidDev = value;
                }
            }

            private bool isCheckedVisible = true;
            public bool IsCheckedVisible
            {
                get
                {
                    return isCheckedVisible;
                }
                set
                {
                    isCheckedVisible = value;
                    NotifyPropertyChanged("IsCheckedVisible");
                }
            }

            private int id = -1;
            public int Id
            {
                get
                {
                    return id;
                }
                set
                {
                    id = value;
                }
            }

            /// <summary>
            /// Placeholder name and empty units; every shown caller sets Name in its object
            /// initializer.
            /// </summary>
            public Metric()
            {
                Name = "dsds";
                Units = "";
            }
            public Metric(string name, string units)
            {
                Name = name;
                Units = units;
            }

            public int devRef = -1;
            public int tt = -1;
          
               
        }



        /// <summary>
        /// Flat copy of one journal row. mGuid holds the integer metric id from the mId column, not
        /// a guid string, TimeStamp holds the row timestamp as an int, and Reason is copied
        /// unchanged.
        /// </summary>
        public class JournalRecord
        {
            private bool isFiltered = false;
            private int timestamp = 0;
            private float _mValue = 0;
            private string _mName = "";
            private string _sName = "";
            private string _dName = "";
            private int _mGuid = -1;
            private int reason = 0;

            public JournalRecord()
            {

            }
            public string dName
            {
                get
                {
                    return _dName;
                }
                set
                {
                    _dName = value;
                }
            }
            public string sName
            {
                get
                {
                    return _sName;
                }
                set
                {
                    _sName = value;
                }
            }
            public string mName
            {
                get
                {
                    return _mName;
                }
                set
                {
                    _mName = value;
                }
            }
            public float mValue
            {
                get
                {
                    return _mValue;
                }
                set
                {
                    _mValue = value;
                }
            }
            public int TimeStamp
            {
                get
                {
                    return timestamp;
                }
                set
                {
                    timestamp = value;
                }
            }
            public bool IsFiltered
            {
                get
                {
                    return isFiltered;
                }
                set
                {
                    isFiltered = value;
                }
            }
            public int mGuid
            {
                get
                {
                    return _mGuid;
                }
                set
                {
                    _mGuid = value;
                }
            }

            public int Reason
            {
                get
                {
                    return reason;
                }
                set
                {
                    reason = value;
                }
            }

        }

        /// <summary>
        /// Notifies through NotifyPropertyChanged1, which checks the name first.
        /// </summary>
        public bool GridVisible
        {
            get
            {
                return gridVisible;
            }
            set
            {
                gridVisible = value;
                NotifyPropertyChanged1("GridVisible");
            }
        }



       
        public DataView dataView;
        /// <summary>
        /// Looks the name up through TypeDescriptor first, so a name that is not a property, such
        /// as the field dataView, raises nothing. The handler is copied to a local before the null
        /// check, so the check and the call use the same delegate.
        /// </summary>
        protected void NotifyPropertyChanged1(string prop)
        {
            if (TypeDescriptor.GetProperties(this)[prop] != null)
            {
                PropertyChangedEventHandler h = PropertyChanged;
                if (null != h)
                {
                    PropertyChangedEventArgs e = new PropertyChangedEventArgs(prop);
                    h(this, e);
                }
            }
        }

        /// <summary>
        /// Setting these raises no notification. A new window takes effect on the next UpdateData,
        /// which passes the values to getJournal, and RefreshPlot then filters points with them.
        /// </summary>
        public long MaxTimestamp { get => maxTimestamp; set => maxTimestamp = value; }
        public long MinTimestamp { get => minTimestamp; set => minTimestamp = value; }

        private System.ComponentModel.ICollectionView defaultView;
    }
}
