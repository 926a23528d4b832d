/*
 * A toolbox lists the diagram elements that can be dropped and starts a drag for the one picked. A
 * static table pairs each element type with its library group. Setting Group filters that table
 * into the list's ItemsSource and sets the expander header. Pressing the left button records where
 * the press happened, and moving far enough with the button still down starts a copy drag. That
 * drag carries a DragObject holding the element's type and editor size.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using KIWIMonitor.Helpers;
using KIWIMonitor.SCADAElements;
using KIWIMonitor.ViewModels;

namespace KIWIMonitor.Controls
{
    public partial class ToolBoxControl : UserControl
    {
        /// <summary>
        /// Every element the editor can drop, with its library group. The drawing resource key is
        /// the type's full name, the same key the diagram item templates look up.
        /// </summary>
        private static readonly Tuple<string, ToolBoxData>[] AllTools =
        {
            T("Коммутационные аппараты", typeof(DeviceSwitchVV), DeviceSwitchVV.TypeName),
            T("Коммутационные аппараты", typeof(DeviceSwitchVVt), DeviceSwitchVVt.TypeName),
            T("Коммутационные аппараты", typeof(DeviceSwitchVVDynamicTruck), DeviceSwitchVVDynamicTruck.TypeName),
            T("Коммутационные аппараты", typeof(DeviceSwitchVVStaticTruck), DeviceSwitchVVStaticTruck.TypeName),
            T("Коммутационные аппараты", typeof(DeviceSwitchUZT), DeviceSwitchUZT.TypeName),
            T("Коммутационные аппараты", typeof(Disconnector), Disconnector.TypeName),
            T("Коммутационные аппараты", typeof(SCADAElements.Separator), SCADAElements.Separator.TypeName),
            T("Коммутационные аппараты", typeof(ShortCircuiter), ShortCircuiter.TypeName),
            T("Коммутационные аппараты", typeof(Knife), Knife.TypeName),
            T("Коммутационные аппараты", typeof(PowerArrow), PowerArrow.TypeName),
            T("Трансформаторы и машины", typeof(DeviceSwitchTN), DeviceSwitchTN.TypeName),
            T("Трансформаторы и машины", typeof(DeviceSwitch2TN), DeviceSwitch2TN.TypeName),
            T("Трансформаторы и машины", typeof(DeviceSwitch4TN), DeviceSwitch4TN.TypeName),
            T("Трансформаторы и машины", typeof(DeviceSwitchOZT), DeviceSwitchOZT.TypeName),
            T("Трансформаторы и машины", typeof(Engine1Phase), Engine1Phase.TypeName),
            T("Трансформаторы и машины", typeof(Engine3Phase), Engine3Phase.TypeName),
            T("Трансформаторы и машины", typeof(EngineGen), EngineGen.TypeName),
            T("Трансформаторы и машины", typeof(EngineS), EngineS.TypeName),
            T("Трансформаторы и машины", typeof(EngineA), EngineA.TypeName),
            T("Прочие элементы", typeof(Fuse), Fuse.TypeName),
            T("Прочие элементы", typeof(Discharger), Discharger.TypeName),
            T("Прочие элементы", typeof(OPN), OPN.TypeName),
            T("Прочие элементы", typeof(Ground), Ground.TypeName),
            T("Прочие элементы", typeof(Truck), Truck.TypeName),
            T("Прочие элементы", typeof(ArrowOT), ArrowOT.TypeName),
            T("Прочие элементы", typeof(ArrowTriangle), ArrowTriangle.TypeName),
            T("СОПТ", typeof(SOPTAB), SOPTAB.TypeName),
            T("СОПТ", typeof(SOPTLaurel), SOPTLaurel.TypeName),
            T("СОПТ", typeof(SOPTBreaker), SOPTBreaker.TypeName),
            T("СОПТ", typeof(SOPTCircuitBreaker), SOPTCircuitBreaker.TypeName),
            T("СОПТ", typeof(SOPTContactor), SOPTContactor.TypeName),
            T("СОПТ", typeof(SOPTFuze), SOPTFuze.TypeName),
            T("Телеметрия и ТУ", typeof(AOS), AOS.TypeName),
            T("Телеметрия и ТУ", typeof(BOS), BOS.TypeName),
            T("Телеметрия и ТУ", typeof(DiagramTUButtonViewModel), DiagramTUButtonViewModel.TypeName),
        };

        private static Tuple<string, ToolBoxData> T(string group, Type type, string name)
        {
            // Each entry gets the same 50 by 50 editor size, which later becomes
            // DragObject.DesiredSize.
            return Tuple.Create(group, new ToolBoxData(type.FullName, name, type, 50, 50));
        }

        private string group;
        /// <summary>
        /// This is the press position taken relative to the root element. The move handler measures
        /// the drag distance from it.
        /// </summary>
        private Point dragStart;

        public ToolBoxControl()
        {
            this.InitializeComponent();
            // Assigning null runs the setter, which fills the list with every entry and sets the
            // default header.
            Group = null;
        }

        /// <summary>
        /// Library group shown by this toolbox (its expander header); null shows every element.
        /// </summary>
        public string Group
        {
            get { return group; }
            set
            {
                group = value;
                tbcExpander.Header = value ?? "Элементы";
                // The filtered list is rebuilt on each assignment. A group name that matches no
                // entry gives an empty list, while "СОПТ" gives its six entries.
                ToolList.ItemsSource = AllTools.Where(t => value == null || t.Item1 == value).Select(t => t.Item2).ToList();
            }
        }

        private void ToolList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStart = e.GetPosition(null);
        }

        /// <summary>
        /// Dragging an entry starts DoDragDrop of a DragObject, which DiagramCanvas.OnDrop reads.
        /// </summary>
        private void ToolList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed) return;
            Vector moved = e.GetPosition(null) - dragStart;
            // A drag starts once either axis reaches the system minimum drag distance. For
            // example, a move of 5 by 1 starts a drag when the horizontal minimum is 4.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            // The entry is taken from the DataContext of the element under the pointer. Pressing
            // on anything without a ToolBoxData context starts no drag.
            var data = (e.OriginalSource as FrameworkElement)?.DataContext as ToolBoxData;
            if (data == null) return;
            var dragObject = new DragObject { ContentType = data.Type, DesiredSize = new Size(data.WidthForEditor, data.HeightForEditor) };
            // The data is stored under the DragObject type as its format key, and DoDragDrop does
            // not return until the drop ends.
            DragDrop.DoDragDrop(ToolList, new DataObject(typeof(DragObject), dragObject), DragDropEffects.Copy);
        }
    }
}
