/*
 * Holds an observable AOSItems collection in a public field, plus two properties backed by private
 * fields; Temp starts non-empty and Foo starts null.
 */
using KIWIMonitor.StationElements;
using System.Collections.ObjectModel;

namespace KIWIMonitor.Models
{
    public class ArchListModel
    {
        public ObservableCollection<AOSItems> Items;
        public string Temp { get { return temp; } set { temp = value; } }
        public object Foo { get { return _foo; } set { _foo = value; } }
        private string temp = "ggggg";
        private object _foo;
    }
}
