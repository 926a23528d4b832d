// Stand-in for the recent-files menu control (namespace Common) that the main window's File menu
// holds. Placed in a menu as a separator, it lists the recent project files as menu items after
// itself, keeps them between runs under HKCU\Software\MT\KIWIMonitor (value RecentFiles), and
// raises MenuClick with the chosen file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Common
{
    public class RecentFileList : Separator
    {
        private const string Key = @"Software\MT\KIWIMonitor";
        private const string ValueName = "RecentFiles";
        private readonly List<MenuItem> _items = new List<MenuItem>();

        public int MaxNumberOfFiles { get; set; } = 9;

        public event EventHandler<MenuClickEventArgs> MenuClick;

        public RecentFileList()
        {
            Loaded += (s, e) => Refresh();
        }

        public List<string> RecentFiles
        {
            get
            {
                using (var key = Registry.CurrentUser.OpenSubKey(Key))
                    return ((key?.GetValue(ValueName) as string[]) ?? new string[0]).ToList();
            }
        }

        public void InsertFile(string filepath)
        {
            var files = RecentFiles;
            files.RemoveAll(f => string.Equals(f, filepath, StringComparison.OrdinalIgnoreCase));
            files.Insert(0, filepath);
            Save(files.Take(MaxNumberOfFiles));
        }

        public void RemoveFile(string filepath)
        {
            var files = RecentFiles;
            files.RemoveAll(f => string.Equals(f, filepath, StringComparison.OrdinalIgnoreCase));
            Save(files);
        }

        private void Save(IEnumerable<string> files)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(Key))
                key.SetValue(ValueName, files.ToArray(), RegistryValueKind.MultiString);
            Refresh();
        }

        private void Refresh()
        {
            if (!(Parent is MenuItem menu)) return;
            foreach (var item in _items) menu.Items.Remove(item);
            _items.Clear();
            int index = menu.Items.IndexOf(this);
            var files = RecentFiles;
            Visibility = files.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            for (int i = 0; i < files.Count; i++)
            {
                string file = files[i];
                var item = new MenuItem { Header = "_" + (i + 1) + " " + file };
                item.Click += (s, e) => MenuClick?.Invoke(this, new MenuClickEventArgs(file));
                _items.Add(item);
                menu.Items.Insert(++index, item);
            }
        }
    }

    public class MenuClickEventArgs : EventArgs
    {
        public MenuClickEventArgs(string filepath) { Filepath = filepath; }
        public string Filepath { get; }
    }
}
