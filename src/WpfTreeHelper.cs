/*
 * Searches the visual tree below a node, depth first in child order, for the first element of a
 * given type, optionally also requiring a given Name, and returns null when nothing matches. The
 * node itself is never tested, only its descendants.
 */
using System.Windows.Media;
using System;
using System.Windows;
using Infragistics.Windows.DataPresenter;


namespace SulsimConverterGUI
{
	class WpfTreeHelper
	{
		public static T FindChild<T>(DependencyObject node) where T: DependencyObject
		{
			if (node == null)
				return default(T);

			T result = default(T);
			int count = VisualTreeHelper.GetChildrenCount(node);
			for (var i = 0; i < count; i++)
			{
				var child = VisualTreeHelper.GetChild(node, i);
				// A child of another type is searched recursively; the loop moves on to the next
				// sibling only if that subtree gave no match.
				if (child is T == false)
				{
					result = FindChild<T>(child);
					if (result == null)
						continue;
					break;
				}

				result = (T)child;
				break;
			}

			return result;
		}

		public static T FindChild<T>(DependencyObject node, String childName) where T: DependencyObject
		{
			if (node == null || String.IsNullOrEmpty(childName))
				return default(T);

			T result = default(T);
			int count = VisualTreeHelper.GetChildrenCount(node);
			for (var i = 0; i < count; i++)
			{
				var child = VisualTreeHelper.GetChild(node, i);
				// A child of the right type but with a different Name is still searched into, so a
				// Button named "cancel" is skipped, while a Button named "ok" inside it can be
				// returned.
				if (child is T == false || (child as FrameworkElement).Name != childName)
				{
					result = FindChild<T>(child, childName);
					if (result == null || (result as FrameworkElement).Name != childName)
						continue;
					break;
				}

				result = (T)child;
				break;
			}

			return result;
		}
	}
}
