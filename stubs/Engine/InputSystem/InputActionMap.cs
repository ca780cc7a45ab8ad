// Stand-in for the Unity Input System's InputActionMap, InputActionAsset (FromJson reads the .inputactions JSON that
// generated wrapper classes embed), InputActionReference, IInputActionCollection(2) and the setup extensions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public interface IInputActionCollection : IEnumerable<InputAction>
    {
        InputBinding? bindingMask { get; set; }
        ReadOnlyArray<InputDevice>? devices { get; set; }
        ReadOnlyArray<InputControlScheme> controlSchemes { get; }
        bool Contains(InputAction action);
        void Enable();
        void Disable();
    }

    public interface IInputActionCollection2 : IInputActionCollection
    {
        IEnumerable<InputBinding> bindings { get; }
        InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false);
        int FindBinding(InputBinding bindingMask, out InputAction action);
    }

    public class InputDevice
    {
        public string name { get; set; }
    }

    [Serializable]
    public struct InputControlScheme
    {
        public InputControlScheme(string name, string bindingGroup = null)
        {
            this.name = name;
            this.bindingGroup = bindingGroup ?? name;
        }

        public string name { get; }
        public string bindingGroup { get; set; }
    }

    public sealed class InputActionMap : IInputActionCollection2, IDisposable
    {
        internal readonly List<InputAction> actionList = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
            id = Guid.NewGuid();
        }

        public string name { get; }
        public Guid id { get; internal set; }
        public InputActionAsset asset { get; internal set; }
        public bool enabled => actionList.Any(a => a.enabled);
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(actionList.ToArray());
        /// <summary>
        /// Stored but never consulted, like devices below: no binding or device is filtered out by
        /// them, unlike Unity, where they limit which bindings and devices the actions use.
        /// </summary>
        public InputBinding? bindingMask { get; set; }
        public ReadOnlyArray<InputDevice>? devices { get; set; }
        public ReadOnlyArray<InputControlScheme> controlSchemes => asset != null ? asset.controlSchemes : default;
        public IEnumerable<InputBinding> bindings => actionList.SelectMany(a => a.bindingList);
        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId, true);

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var found = actionList.FirstOrDefault(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase)
                || a.id.ToString() == actionNameOrId.Trim('{', '}'));
            if (found == null && throwIfNotFound)
            {
                throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'");
            }
            return found;
        }

        /// <summary>
        /// Indices run through each action's bindings in action order, so they follow the JSON's
        /// binding order only when every action's bindings are listed together; Unity indexes the
        /// map's own binding array in its stored order.
        /// </summary>
        public int FindBinding(InputBinding bindingMask, out InputAction action)
        {
            var index = 0;
            foreach (var a in actionList)
            {
                foreach (var b in a.bindingList)
                {
                    if (b.Matches(bindingMask))
                    {
                        action = a;
                        return index;
                    }
                    index++;
                }
            }
            action = null;
            return -1;
        }

        public bool Contains(InputAction action) => action != null && actionList.Contains(action);

        public void Enable()
        {
            foreach (var a in actionList)
            {
                a.Enable();
            }
        }

        public void Disable()
        {
            foreach (var a in actionList)
            {
                a.Disable();
            }
        }

        public void Dispose() => Disable();
        public IEnumerator<InputAction> GetEnumerator() => actionList.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => asset != null ? asset.name + ":" + name : name;
    }

    public class InputActionAsset : ScriptableObject, IInputActionCollection2
    {
        internal readonly List<InputActionMap> mapList = new List<InputActionMap>();
        internal readonly List<InputControlScheme> schemeList = new List<InputControlScheme>();

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(mapList.ToArray());
        public ReadOnlyArray<InputControlScheme> controlSchemes => new ReadOnlyArray<InputControlScheme>(schemeList.ToArray());
        public InputBinding? bindingMask { get; set; }
        public ReadOnlyArray<InputDevice>? devices { get; set; }
        public bool enabled => mapList.Any(m => m.enabled);
        public IEnumerable<InputBinding> bindings => mapList.SelectMany(m => m.bindings);
        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId, true);

        // Reads the .inputactions JSON: {name, maps:[{name, id, actions:[{name,type,id,interactions,...}],
        // bindings:[{name,path,action,interactions,groups,isComposite,isPartOfComposite}]}], controlSchemes:[{name,bindingGroup}]}.
        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            var root = JObject.Parse(json);
            asset.name = (string)root["name"] ?? "";
            foreach (var m in root["maps"] ?? new JArray())
            {
                var map = new InputActionMap((string)m["name"]) { asset = asset };
                if (Guid.TryParse((string)m["id"], out var mapId))
                {
                    map.id = mapId;
                }
                foreach (var a in m["actions"] ?? new JArray())
                {
                    Enum.TryParse((string)a["type"] ?? "Value", true, out InputActionType type);
                    Guid.TryParse((string)a["id"], out var actionId);
                    var action = new InputAction((string)a["name"], type, actionId, Str(a["interactions"]),
                        Str(a["processors"]), Str(a["expectedControlType"])) { actionMap = map };
                    map.actionList.Add(action);
                }
                foreach (var b in m["bindings"] ?? new JArray())
                {
                    var binding = new InputBinding
                    {
                        name = Str(b["name"]), id = Str(b["id"]), path = Str(b["path"]), action = Str(b["action"]),
                        interactions = Str(b["interactions"]), processors = Str(b["processors"]), groups = Str(b["groups"]),
                        isComposite = (bool?)b["isComposite"] ?? false, isPartOfComposite = (bool?)b["isPartOfComposite"] ?? false
                    };
                    // A binding whose action names no action in this map is dropped, so it is
                    // absent from bindings; Unity keeps such a binding in the map.
                    map.FindAction(binding.action ?? "")?.bindingList.Add(binding);
                }
                asset.mapList.Add(map);
            }
            foreach (var s in root["controlSchemes"] ?? new JArray())
            {
                asset.schemeList.Add(new InputControlScheme((string)s["name"], Str(s["bindingGroup"])));
            }
            return asset;
        }

        private static string Str(JToken token) => token == null || token.Type == JTokenType.Null ? null : (string)token;

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var found = mapList.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase)
                || m.id.ToString() == nameOrId.Trim('{', '}'));
            if (found == null && throwIfNotFound)
            {
                throw new ArgumentException($"No action map '{nameOrId}' in asset '{name}'");
            }
            return found;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction found = null;
            var slash = actionNameOrId.IndexOf('/');
            if (slash > 0)
            {
                found = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            }
            else
            {
                found = mapList.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
            }
            if (found == null && throwIfNotFound)
            {
                throw new ArgumentException($"No action '{actionNameOrId}' in asset '{name}'");
            }
            return found;
        }

        public int FindBinding(InputBinding bindingMask, out InputAction action)
        {
            var offset = 0;
            foreach (var map in mapList)
            {
                var index = map.FindBinding(bindingMask, out action);
                if (index >= 0)
                {
                    return offset + index;
                }
                offset += map.bindings.Count();
            }
            action = null;
            return -1;
        }

        public int FindControlSchemeIndex(string name) =>
            schemeList.FindIndex(s => string.Equals(s.name, name, StringComparison.OrdinalIgnoreCase));

        public bool Contains(InputAction action) => mapList.Any(m => m.Contains(action));

        public void Enable()
        {
            foreach (var m in mapList)
            {
                m.Enable();
            }
        }

        public void Disable()
        {
            foreach (var m in mapList)
            {
                m.Disable();
            }
        }

        public IEnumerator<InputAction> GetEnumerator() => mapList.SelectMany(m => m.actionList).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InputActionReference : ScriptableObject
    {
        [SerializeField] private InputAction m_Action;

        public InputAction action => m_Action;
        /// <summary>
        /// Stores the action as given with no check; Unity throws InvalidOperationException when
        /// the action is not part of an InputActionAsset.
        /// </summary>
        public void Set(InputAction action) => m_Action = action;

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.Set(action);
            return reference;
        }

        public static implicit operator InputAction(InputActionReference reference) => reference?.action;
    }

    public static class InputActionSetupExtensions
    {
        public static InputActionMap AddActionMap(this InputActionAsset asset, string name)
        {
            // An empty or duplicate map name is accepted here, where Unity throws.
            var map = new InputActionMap(name) { asset = asset };
            asset.mapList.Add(map);
            return map;
        }

        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default,
            string binding = null, string interactions = null, string processors = null, string groups = null,
            string expectedControlType = null)
        {
            // The groups argument is never used, so the binding made from binding carries no
            // groups, unlike Unity, which gives them to that binding; empty or duplicate action
            // names are not rejected either, as they are in Unity.
            var action = new InputAction(name, type, binding, interactions, processors, expectedControlType) { actionMap = map };
            map.actionList.Add(action);
            return action;
        }

        public static BindingSyntax AddBinding(this InputAction action, string path, string interactions = null,
            string processors = null, string groups = null)
        {
            action.bindingList.Add(new InputBinding(path, action.name, groups, processors, interactions));
            return new BindingSyntax(action, action.bindingList.Count - 1);
        }

        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite,
            string interactions = null, string processors = null)
        {
            action.bindingList.Add(new InputBinding(composite, action.name, null, processors, interactions) { isComposite = true });
            return new CompositeSyntax(action);
        }

        public struct BindingSyntax
        {
            private readonly InputAction action;
            private readonly int index;

            internal BindingSyntax(InputAction action, int index)
            {
                this.action = action;
                this.index = index;
            }

            public BindingSyntax WithInteractions(string interactions)
            {
                var b = action.bindingList[index];
                b.interactions = interactions;
                action.bindingList[index] = b;
                return this;
            }
        }

        public struct CompositeSyntax
        {
            private readonly InputAction action;

            internal CompositeSyntax(InputAction action) => this.action = action;

            public CompositeSyntax With(string name, string binding, string groups = null, string processors = null)
            {
                action.bindingList.Add(new InputBinding(binding, action.name, groups, processors, null, name) { isPartOfComposite = true });
                return this;
            }
        }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] array;

        public ReadOnlyArray(TValue[] array) => this.array = array;

        public int Count => array?.Length ?? 0;
        public TValue this[int index] => array[index];
        public TValue[] ToArray() => array == null ? new TValue[0] : (TValue[])array.Clone();
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(array ?? new TValue[0])).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public static implicit operator ReadOnlyArray<TValue>(TValue[] array) => new ReadOnlyArray<TValue>(array);
    }
}
