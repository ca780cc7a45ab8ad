// Stand-in for the domain reload Unity does before each play session: Player.Reset (tests) puts the game
// code's static state back as it was at the first reset. The first reset records every static field of the
// assemblies that use the engine (not the tests'); later resets restore the writable ones and refill the
// read-only collections. Read-only fields of other kinds keep their value (the runtime forbids the write).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class DomainReload
    {
        sealed class Saved
        {
            public FieldInfo Field;
            public object Value;
            public object[] Items;
        }

        static List<Saved> s_saved;

        internal static void Reset()
        {
            if (s_saved == null)
            {
                Capture();
                return;
            }
            foreach (Saved s in s_saved)
            {
                try
                {
                    if (!s.Field.IsInitOnly)
                    {
                        s.Field.SetValue(null, s.Value);
                    }
                    else if (s.Items != null)
                    {
                        Refill(s.Value, s.Items);
                    }
                }
                catch (Exception)
                {
                    // A field the runtime won't let us restore keeps its value.
                }
            }
        }

        static void Capture()
        {
            s_saved = new List<Saved>();
            string engine = typeof(Object).Assembly.GetName().Name;
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                AssemblyName[] refs = asm.GetReferencedAssemblies();
                if (asm.IsDynamic || !refs.Any(r => r.Name == engine) || refs.Any(r => r.Name.StartsWith("xunit")))
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type t in types)
                {
                    if (t.ContainsGenericParameters)
                    {
                        continue;
                    }
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsLiteral)
                        {
                            continue;
                        }
                        try
                        {
                            object v = f.GetValue(null);
                            s_saved.Add(new Saved { Field = f, Value = v, Items = f.IsInitOnly ? ItemsOf(v) : null });
                        }
                        catch (Exception)
                        {
                            // A type whose static constructor fails is left alone.
                        }
                    }
                }
            }
        }

        static object[] ItemsOf(object collection)
        {
            if (collection is IDictionary d)
            {
                return d.Cast<DictionaryEntry>().Select(e => (object)e).ToArray();
            }
            if (collection is IList l)
            {
                return l.Cast<object>().ToArray();
            }
            Type set = collection?.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ISet<>));
            return set != null ? ((IEnumerable)collection).Cast<object>().ToArray() : null;
        }

        static void Refill(object collection, object[] items)
        {
            if (collection is IDictionary d)
            {
                d.Clear();
                foreach (DictionaryEntry e in items)
                {
                    d[e.Key] = e.Value;
                }
                return;
            }
            if (collection is IList l)
            {
                l.Clear();
                foreach (object o in items)
                {
                    l.Add(o);
                }
                return;
            }
            Type t = collection.GetType();
            t.GetMethod("Clear").Invoke(collection, null);
            MethodInfo add = t.GetMethod("Add");
            foreach (object o in items)
            {
                add.Invoke(collection, new[] { o });
            }
        }
    }
}
