/*
 * Tree searches for WPF elements: FindParentWindow climbs logical parents to the hosting Window,
 * FindParentObject climbs visual parents to an ancestor of a type, and FindFirstVisualChild
 * searches descendants depth-first, with an empty or null name matching any element of the type.
 */
using System.Windows;
using System.Windows.Media;

namespace ZALVIRIO.SCADA.UICommon.Helper
{
    public static class WindowHelperExtension
    {
        public static Window FindParentWindow(this FrameworkElement reference)
        {
            // Returns null at the top of the tree, and also when a parent is not a
            // FrameworkElement, because the cast below then gives null and the recursive call ends
            // here.
            if (reference?.Parent == null)
                return null;

            if (reference.Parent is Window)
                return reference.Parent as Window;


            return (reference.Parent as FrameworkElement).FindParentWindow();
        }


        public static T FindFirstVisualChild<T>(DependencyObject obj, string childName)
      where T : DependencyObject
        {
            // Search immediate children
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                // Each child is tested and then its own subtree is searched before the next
                // sibling, so the result is the first match in depth-first order, not the
                // shallowest one.
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child is T)
                {
                    if (string.IsNullOrEmpty(childName) || child.GetValue(FrameworkElement.NameProperty).ToString() == childName)
                        return (T)child;
                }

                var childOfChild = FindFirstVisualChild<T>(child, childName);

                if (childOfChild != null)
                    return childOfChild;
            }

            return null;
        }

        public static T FindParentObject<T>(DependencyObject obj,string name) where T : FrameworkElement
        {
            // Starts at the visual parent, so obj itself is never returned even when it matches.
            var parent = VisualTreeHelper.GetParent(obj);

            while (parent != null)
            {
                if (parent is T && ((parent as T).Name == name || string.IsNullOrEmpty(name)))
                    return (T)parent;

                parent = VisualTreeHelper.GetParent(parent);
            }

            return null;
        }

        /// <summary>
        /// Nearest visual ancestor of type T (see the two-argument form).
        /// </summary>
        public static T FindParentObject<T>(this DependencyObject obj) where T : FrameworkElement
        {
            return FindParentObject<T>(obj, null);
        }

        /// <summary>
        /// First visual descendant of type T (see the two-argument form).
        /// </summary>
        public static T FindFirstVisualChild<T>(this DependencyObject obj) where T : DependencyObject
        {
            return FindFirstVisualChild<T>(obj, null);
        }
    }
}
