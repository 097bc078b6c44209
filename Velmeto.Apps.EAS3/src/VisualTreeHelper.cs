/*
 * Searches a Xamarin.Forms element tree. GetTemplateChild first tries FindByName on the parent,
 * then recurses depth first into the parent's direct layout children and returns the first match
 * or default. FindVisualChildren reads children through the non-public InternalChildren property
 * by reflection, so only Layout elements are descended.
 */
using System.Collections.Generic;
using System.Reflection;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
  public class VisualTreeHelper
  {
    /// <summary>
    /// Returns a child in the visual tree
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public static T GetTemplateChild<T>(Element parent, string name) where T : Element
    {
      if (parent == null)
      {
        return default(T);
      }

      var element = parent.FindByName<T>(name);
      if (element != null)
      {
        return element;
      }

      // Only direct children are listed here; deeper levels are reached because GetTemplateChild
      // calls itself on each child.
      foreach (var child in FindVisualChildren<Element>(parent, false))
      {
        element = GetTemplateChild<T>(child, name);
        if (element != null)
        {
          return element;
        }
      }

      return default(T);
    }

    /// <summary>
    /// Finds all visual children.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="element">The element.</param>
    /// <param name="recursive">if set to <c>true</c> [recursive].</param>
    /// <returns>Returns all visual children.</returns>
    public static IEnumerable<T> FindVisualChildren<T>(Element element, bool recursive = true) where T : Element
    {
      // A null or non-Layout element yields an empty sequence, and the iterator runs only when
      // enumerated.
      if (element != null && element is Layout layout)
      {
        var pi = layout.GetType()
          .GetProperty("InternalChildren", BindingFlags.NonPublic | BindingFlags.Instance);

        if (pi != null)
        {
          var children = (IEnumerable<Element>) pi.GetValue(layout);
          foreach (var child in children)
          {
            // Each matching child is yielded before its descendants, and a child that isn't T is
            // still searched.
            if ((child != null) && (child is T))
            {
              yield return (T) child;
            }

            if (!recursive)
            {
              continue;
            }

            foreach (var descendant in FindVisualChildren<T>(child))
            {
              yield return descendant;
            }
          }
        }
      }
    }
  }
}
