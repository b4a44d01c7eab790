using System;
using System.Windows;
using System.Windows.Media;

namespace DragDrop.Utilities
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The nearest ancestor in the visual tree that is of the type, or null.
        /// </summary>
        public static DependencyObject GetVisualAncestor(this DependencyObject element, Type type)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(element);
            while (parent != null && !type.IsInstanceOfType(parent))
                parent = VisualTreeHelper.GetParent(parent);
            return parent;
        }
    }
}
