// Stand-in for what TextMeshPro's 3D text (TextMeshPro outside a Canvas) shows: the input script's `dump` lists each displayed one.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;

namespace TMPro
{
    [StandInModule]
    internal static class WorldTextDump
    {
        private static bool s_Installed;

        public static void Install()
        {
            if (s_Installed)
            {
                return;
            }
            s_Installed = true;
            Player.DumpHandlers.Add(Dump);
        }

        // "World text" then one line per displayed 3D text: its GameObject path and its text.
        private static void Dump(TextWriter w)
        {
            var lines = new List<string>();
            foreach (TextMeshPro t in Object.FindObjectsByType<TextMeshPro>(FindObjectsSortMode.None))
            {
                if (!t.isActiveAndEnabled || t.GetComponentInParent<Canvas>() != null)
                {
                    continue;
                }
                string path = t.name;
                for (Transform p = t.transform.parent; p != null; p = p.parent)
                {
                    path = p.name + "/" + path;
                }
                lines.Add("  " + path + " \"" + t.text.Replace("\n", "\\n") + "\"");
            }
            if (lines.Count == 0)
            {
                return;
            }
            lines.Sort(System.StringComparer.Ordinal);
            w.WriteLine("World text");
            foreach (string line in lines)
            {
                w.WriteLine(line);
            }
        }
    }
}
