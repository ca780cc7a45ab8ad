// Stand-in for how UI Toolkit applies USS style sheets, for `display` and `visibility` only: rules whose selectors are
// built from C# type, `*`, `#name` and `.class` parts, with descendant (space) and child (`>`) combinators and comma lists.
// A sheet applies to the element it is added to and its descendants; precedence as Unity documents it (specificity,
// then the sheet lowest in the hierarchy, then the later rule); inline style wins. Other properties, and selectors with
// pseudo-classes (:hover ...), are ignored.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine.UIElements
{
    internal sealed class UssRule
    {
        internal Compound[] parts;      // left to right
        internal bool[] childOf;        // childOf[i]: parts[i + 1] is a direct child of parts[i] (else a descendant)
        internal int specificity;
        internal int order;
        internal DisplayStyle? display;
        internal Visibility? visibility;

        internal sealed class Compound
        {
            internal string type, name;
            internal List<string> classes = new List<string>();

            internal bool Matches(VisualElement e)
            {
                if (type != null && type != "*" && e.GetType().Name != type) return false;
                if (name != null && e.name != name) return false;
                foreach (var c in classes)
                    if (!e.ClassListContains(c)) return false;
                return true;
            }
        }

        internal bool Matches(VisualElement e) => Matches(e, parts.Length - 1);

        private bool Matches(VisualElement e, int i)
        {
            if (!parts[i].Matches(e)) return false;
            if (i == 0) return true;
            for (var p = e.hierarchy.parent; p != null; p = p.hierarchy.parent)
            {
                if (Matches(p, i - 1)) return true;
                if (childOf[i - 1]) return false;
            }
            return false;
        }
    }

    internal static class UssRules
    {
        private static readonly Regex s_Comment = new Regex(@"/\*.*?\*/", RegexOptions.Singleline);
        private static readonly Regex s_Block = new Regex(@"([^{}]+)\{([^{}]*)\}");
        private static readonly Regex s_Simple = new Regex(@"^(\*|[A-Za-z_][\w-]*)?((?:[#.][\w-]+)*)$");
        private static readonly Regex s_Part = new Regex(@"([#.])([\w-]+)");

        internal static List<UssRule> Parse(string text)
        {
            var rules = new List<UssRule>();
            if (string.IsNullOrEmpty(text)) return rules;
            int order = 0;
            foreach (Match block in s_Block.Matches(s_Comment.Replace(text, " ")))
            {
                DisplayStyle? display = null;
                Visibility? visibility = null;
                foreach (var decl in block.Groups[2].Value.Split(';'))
                {
                    int colon = decl.IndexOf(':');
                    if (colon < 0) continue;
                    string prop = decl.Substring(0, colon).Trim().ToLowerInvariant();
                    string value = decl.Substring(colon + 1).Trim().ToLowerInvariant();
                    // Only the keywords none and flex, and hidden and visible, are taken here;
                    // other values that Unity accepts, such as initial or a var() reference, leave
                    // the property unset.
                    if (prop == "display" && (value == "none" || value == "flex")) display = value == "none" ? DisplayStyle.None : DisplayStyle.Flex;
                    else if (prop == "visibility" && (value == "hidden" || value == "visible")) visibility = value == "hidden" ? Visibility.Hidden : Visibility.Visible;
                }
                if (display == null && visibility == null) continue;
                foreach (var sel in block.Groups[1].Value.Split(','))
                {
                    var rule = ParseSelector(sel.Trim());
                    if (rule == null) continue;
                    rule.order = order++;
                    rule.display = display;
                    rule.visibility = visibility;
                    rules.Add(rule);
                }
            }
            return rules;
        }

        private static UssRule ParseSelector(string selector)
        {
            var tokens = selector.Replace(">", " > ").Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var parts = new List<UssRule.Compound>();
            var childOf = new List<bool>();
            bool child = false;
            int ids = 0, classes = 0, types = 0;
            foreach (var t in tokens)
            {
                if (t == ">")
                {
                    if (parts.Count == 0 || child) return null;
                    child = true;
                    continue;
                }
                var m = s_Simple.Match(t);
                if (!m.Success) return null;
                var c = new UssRule.Compound { type = m.Groups[1].Success && m.Groups[1].Length > 0 ? m.Groups[1].Value : null };
                if (c.type != null && c.type != "*") types++;
                foreach (Match p in s_Part.Matches(m.Groups[2].Value))
                {
                    if (p.Groups[1].Value == "#")
                    {
                        c.name = p.Groups[2].Value;
                        ids++;
                    }
                    else
                    {
                        c.classes.Add(p.Groups[2].Value);
                        classes++;
                    }
                }
                if (parts.Count > 0) childOf.Add(child);
                child = false;
                parts.Add(c);
            }
            if (parts.Count == 0 || child) return null;
            return new UssRule { parts = parts.ToArray(), childOf = childOf.ToArray(), specificity = ids * 10000 + classes * 100 + types };
        }

        // The winning USS value of one property for e, from the sheets on e and its ancestors; null when no rule sets it.
        internal static T? Resolve<T>(VisualElement e, Func<UssRule, T?> property) where T : struct
        {
            T? best = null;
            int bestSpec = -1, bestDepth = int.MaxValue, bestOrder = -1;
            int depth = 0;
            for (var holder = e; holder != null; holder = holder.hierarchy.parent, depth++)
            {
                var sheets = holder.styleSheetsIfAny;
                if (sheets == null) continue;
                for (int s = 0; s < sheets.count; s++)
                {
                    foreach (var rule in sheets[s].rules)
                    {
                        var v = property(rule);
                        if (v == null) continue;
                        int order = (s << 20) + rule.order;
                        bool better = rule.specificity > bestSpec
                            || rule.specificity == bestSpec && (depth < bestDepth || depth == bestDepth && order >= bestOrder);
                        if (!better || !rule.Matches(e)) continue;
                        best = v;
                        bestSpec = rule.specificity;
                        bestDepth = depth;
                        bestOrder = order;
                    }
                }
            }
            return best;
        }
    }
}
