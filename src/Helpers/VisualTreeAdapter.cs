/*
 * Exposes one DependencyObject's visual-tree children and parent through the ILinqTree interface
 * by delegating to VisualTreeHelper.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace KIWIMonitor.Helpers
{
    public class VisualTreeAdapter : ILinqTree<DependencyObject>
    {
        private readonly DependencyObject _item;

        public VisualTreeAdapter(DependencyObject item)
        {
            _item = item;
        }

        public IEnumerable<DependencyObject> Children()
        {
            // Lazy: the count is read when enumeration starts, then children are fetched by index.
            var childrenCount = VisualTreeHelper.GetChildrenCount(_item);
            for (var i = 0; i < childrenCount; i++)
                yield return VisualTreeHelper.GetChild(_item, i);
        }

        public DependencyObject Parent
        {
            // Null at the root of the tree.
            get { return VisualTreeHelper.GetParent(_item); }
        }
    }
}
