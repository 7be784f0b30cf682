/*
 * Finds an element by name among resources rather than the live tree: it checks each
 * DependencyObject in an element's own resource dictionary, then repeats the search depth-first
 * through its visual children, returning the first match or null.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace System.Windows
{
    public static class MLExtensions
    {
        /// <summary>
        /// 从父级元素中查找子级元素Resource
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="name">子级Key名称</param>
        /// <returns></returns>
        public static UIElement FindResourceByName(this FrameworkElement parent, string name)
        {
            foreach (var r in parent.Resources.Values.OfType<DependencyObject>())
            {
                var uie = r as UIElement;
                var fwe = r as FrameworkElement;
                if (fwe != null && fwe.Name == name) return uie;

                // Searches inside the resource's logical tree as well, so a named descendant of a
                // resource is found, not only the resource itself.
                var o = LogicalTreeHelper.FindLogicalNode(r, name);
                if (o is UIElement found) return found;
            }

            var childNumber = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childNumber; i++)
            {
                DependencyObject o = VisualTreeHelper.GetChild(parent, i);
                FrameworkElement fwe = o as FrameworkElement;
                if (fwe != null)
                {
                    // The recursion makes the search depth-first, so a match in an earlier child's
                    // subtree wins over later siblings.
                    UIElement temp = FindResourceByName(fwe, name);
                    if (temp != null) return temp;
                }
            }
            return null;
        }
    }
}
