// Stand-in for Unity's UI Toolkit UQueryExtensions: Q / Q<T> by name, class and type over an element and its descendants.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public static class UQueryExtensions
    {
        public static VisualElement Q(this VisualElement e, string name = null, string className = null)
            => First<VisualElement>(e, name, className == null ? null : new[] { className });

        public static VisualElement Q(this VisualElement e, string name, params string[] classes)
            => First<VisualElement>(e, name, classes);

        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
            => First<T>(e, name, className == null ? null : new[] { className });

        public static T Q<T>(this VisualElement e, string name, params string[] classes) where T : VisualElement
            => First<T>(e, name, classes);

        // Depth first over the whole hierarchy (inner parts of controls included), the element itself first.
        private static T First<T>(VisualElement root, string name, string[] classes) where T : VisualElement
        {
            // A null root gives null in this stub, while Unity's Q throws ArgumentNullException.
            if (root == null) return null;
            var stack = new Stack<VisualElement>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var e = stack.Pop();
                if (e is T t && Matches(e, name, classes)) return t;
                var kids = e.physicalChildren;
                for (int i = kids.Count - 1; i >= 0; i--) stack.Push(kids[i]);
            }
            return null;
        }

        private static bool Matches(VisualElement e, string name, string[] classes)
        {
            if (name != null && e.name != name) return false;
            if (classes != null)
                foreach (var c in classes)
                    if (c != null && !e.ClassListContains(c)) return false;
            return true;
        }
    }
}
