using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace WeldaVio.Extensions
{
    public static class FrameworkElementExtensions
    {
        /// <summary>The elements below this one whose Tag is the given text, in tree order.</summary>
        public static List<FrameworkElement> FindDescendantsByTag(this FrameworkElement element, string tag)
        {
            var found = new List<FrameworkElement>();
            // The template is applied first so that templated parts are in the visual tree before
            // it is walked.
            element.ApplyTemplate();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                // A child that is not a FrameworkElement is skipped together with everything below
                // it.
                if (VisualTreeHelper.GetChild(element, i) is FrameworkElement child)
                {
                    // Strings are compared exactly; a Tag that is not a string never matches. A
                    // parent is listed before its descendants.
                    if (tag.Equals(child.Tag))
                        found.Add(child);
                    found.AddRange(child.FindDescendantsByTag(tag));
                }
            }
            return found;
        }
    }
}
