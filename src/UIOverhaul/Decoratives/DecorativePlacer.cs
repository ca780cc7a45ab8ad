/*
 * Builds a placed decorative object under a fresh root at the given world position. The root holds
 * either a prefab instance or primitive parts, an optional lamp light, and a SceneObject tagged
 * with "dec-" plus the item id. Primitive parts are tinted through SetColor and sized so that
 * their lowest points rest at the root's height.
 */
using UnityEngine;

namespace UIOverhaul.Decoratives
{
    // Static helper that turns a DecorativeItem into a placed world object. Items with a
    // loadable prefabPath are instantiated from Resources; everything else goes through
    // BuildVisual, which produces a composed primitive sculpture per manifest hint.
    //
    // Each placed item carries a SceneObject component for save-serialization. Lamps
    // additionally attach a real Light component so the placed lamp actually illuminates.
    public static class DecorativePlacer
    {
        /// <summary>
        /// Returns null only for a null item. Id "oak" gives a root named "Decorative_oak" and a
        /// SceneObject id "dec-oak".
        /// </summary>
        public static GameObject Place(DecorativeItem item, UnityEngine.Vector3 position)
        {
            if (item == null)
            {
                return null;
            }

            GameObject root = new GameObject("Decorative_" + item.id);
            root.transform.position = position;

            // The light depends on category, not on placeholder, so a Lighting item built from a
            // prefab still gets one.
            bool isLampCategory = string.Equals(item.category, DecorativeCategories.Lighting, System.StringComparison.OrdinalIgnoreCase);

            if (!TryLoadPrefabInto(item, root.transform))
            {
                BuildVisual(item, root.transform);
            }

            if (isLampCategory)
            {
                AttachLamp(root.transform);
            }

            root.AddComponent<SceneObject>().Init("dec-" + item.id);

            return root;
        }

        // Loads item.prefabPath and instantiates it as a child of `parent` with the item's
        // eulerAngles + scale applied. On load failure (Resources.Load returns null) the
        // caller falls through to the placeholder, so a bad import can't break placement.
        private static bool TryLoadPrefabInto(DecorativeItem item, Transform parent)
        {
            if (string.IsNullOrEmpty(item.prefabPath))
            {
                return false;
            }

            GameObject prefab = Resources.Load<GameObject>(item.prefabPath);
            if (prefab == null)
            {
                Debug.LogWarning("[DecorativePlacer] Resources.Load returned null for '" + item.prefabPath + "' (item '" + item.id + "'). Falling back to placeholder.");
                return false;
            }

            GameObject instance = Object.Instantiate(prefab, parent);
            instance.transform.localPosition = UnityEngine.Vector3.zero;
            // Rotation is applied only when exactly three angles are given; any other length means
            // no rotation.
            instance.transform.localRotation = item.eulerAngles != null && item.eulerAngles.Length == 3
                ? Quaternion.Euler(item.eulerAngles[0], item.eulerAngles[1], item.eulerAngles[2])
                : Quaternion.identity;
            // A scale of zero would collapse the model and a negative one would mirror it, so both
            // fall back to 1.
            float scale = item.scale > 0f ? item.scale : 1f;
            instance.transform.localScale = UnityEngine.Vector3.one * scale;

            return true;
        }

        // Public wrapper around BuildVisual. The DecorativeThumbnailRenderer uses this to
        // build a placeholder visual inside its off-screen capture wrapper without going
        // through Place (which would register a SceneObject and attach a Light).
        public static void BuildPlaceholderInto(DecorativeItem item, Transform parent)
        {
            BuildVisual(item, parent);
        }

        /// <summary>
        /// An unknown or null placeholder reaches the default branch and gets the purple fallback
        /// cube.
        /// </summary>
        private static void BuildVisual(DecorativeItem item, Transform parent)
        {
            switch (item.placeholder)
            {
                case "TreeTall":
                    BuildTree(parent, 3f, 0.9f);
                    break;
                case "Lamp":
                    BuildLamp(parent);
                    break;
                case "Bench":
                    BuildBench(parent);
                    break;
                case "RockLarge":
                    BuildRock(parent, 0.9f);
                    break;
                case "RockSmall":
                    BuildRock(parent, 0.4f);
                    break;
                default:
                    BuildFallback(parent);
                    break;
            }
        }

        private static void BuildTree(Transform parent, float height, float foliageRadius)
        {
            GameObject trunk = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            trunk.name = "Trunk";
            trunk.transform.SetParent(parent, false);
            // Unity's cylinder primitive is two units tall, so a Y scale of half trunkH gives a
            // trunk trunkH tall. With height 3, trunkH is 1.05 and the Y scale is 0.525; centring
            // at 0.525 puts the trunk's base on the root.
            float trunkH = height * 0.35f;
            trunk.transform.localScale = new UnityEngine.Vector3(0.18f, trunkH * 0.5f, 0.18f);
            trunk.transform.localPosition = new UnityEngine.Vector3(0f, trunkH * 0.5f, 0f);
            SetColor(trunk, new Color(0.36f, 0.22f, 0.10f));

            GameObject foliage = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            foliage.name = "Foliage";
            foliage.transform.SetParent(parent, false);
            // The sphere primitive is one unit across, so a Y scale of foliageH makes it foliageH
            // tall. For height 3 and radius 0.9 it is 1.8 wide and 1.95 tall, centred at 2.025, so
            // it spans 1.05 to 3 and the tree tops out at exactly height.
            float foliageH = height - trunkH;
            foliage.transform.localScale = new UnityEngine.Vector3(foliageRadius * 2f, foliageH, foliageRadius * 2f);
            foliage.transform.localPosition = new UnityEngine.Vector3(0f, trunkH + foliageH * 0.5f, 0f);
            SetColor(foliage, new Color(0.16f, 0.46f, 0.20f));
        }

        private static void BuildLamp(Transform parent)
        {
            GameObject pole = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            pole.name = "Pole";
            pole.transform.SetParent(parent, false);
            // A Y scale of 1.4 on the two-unit cylinder makes the pole 2.8 tall, spanning 0 to 2.8
            // when centred at 1.4.
            pole.transform.localScale = new UnityEngine.Vector3(0.08f, 1.4f, 0.08f);
            pole.transform.localPosition = new UnityEngine.Vector3(0f, 1.4f, 0f);
            SetColor(pole, new Color(0.20f, 0.20f, 0.22f));

            GameObject bulb = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            bulb.name = "Bulb";
            bulb.transform.SetParent(parent, false);
            bulb.transform.localScale = UnityEngine.Vector3.one * 0.3f;
            // The 0.3-wide bulb centred at 2.85 spans 2.7 to 3.0 and overlaps the pole top;
            // AttachLamp places the light at this same height.
            bulb.transform.localPosition = new UnityEngine.Vector3(0f, 2.85f, 0f);
            SetColor(bulb, new Color(1f, 0.92f, 0.65f));
        }

        private static void BuildBench(Transform parent)
        {
            GameObject seat = GameObject.CreatePrimitive(PrimitiveType.Cube);
            seat.name = "Seat";
            seat.transform.SetParent(parent, false);
            seat.transform.localScale = new UnityEngine.Vector3(1.6f, 0.08f, 0.45f);
            seat.transform.localPosition = new UnityEngine.Vector3(0f, 0.45f, 0f);
            SetColor(seat, new Color(0.45f, 0.30f, 0.18f));

            GameObject back = GameObject.CreatePrimitive(PrimitiveType.Cube);
            back.name = "Backrest";
            back.transform.SetParent(parent, false);
            back.transform.localScale = new UnityEngine.Vector3(1.6f, 0.55f, 0.06f);
            // Centred at 0.77, the 0.55-tall backrest spans 0.495 to 1.045, just above the seat
            // top at 0.49. It sits 0.2 behind the seat centre on Z.
            back.transform.localPosition = new UnityEngine.Vector3(0f, 0.45f + 0.32f, -0.2f);
            SetColor(back, new Color(0.45f, 0.30f, 0.18f));

            // Runs only for side = -1 and side = 1, giving one leg at each end, 0.7 from the
            // centre.
            for (int side = -1; side <= 1; side += 2)
            {
                GameObject leg = GameObject.CreatePrimitive(PrimitiveType.Cube);
                leg.name = "Leg_" + side;
                leg.transform.SetParent(parent, false);
                leg.transform.localScale = new UnityEngine.Vector3(0.08f, 0.45f, 0.40f);
                // A 0.45-tall leg centred at 0.225 reaches from the ground to the seat centre.
                leg.transform.localPosition = new UnityEngine.Vector3(0.7f * side, 0.225f, 0f);
                SetColor(leg, new Color(0.30f, 0.30f, 0.32f));
            }
        }

        private static void BuildRock(Transform parent, float radius)
        {
            GameObject rock = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            rock.name = "Rock";
            rock.transform.SetParent(parent, false);
            // The sphere is squashed to 2r by 1.5r by 1.8r, and lifting it by 0.75r rests its
            // lowest point on the root before rotation. The random tilt and spin make each placed
            // rock, and each placeholder thumbnail, look different.
            rock.transform.localScale = new UnityEngine.Vector3(radius * 2f, radius * 1.5f, radius * 1.8f);
            rock.transform.localPosition = new UnityEngine.Vector3(0f, radius * 0.75f, 0f);
            rock.transform.localEulerAngles = new UnityEngine.Vector3(Random.Range(-20f, 20f), Random.Range(0f, 360f), Random.Range(-20f, 20f));
            SetColor(rock, new Color(0.50f, 0.50f, 0.52f));
        }

        private static void BuildFallback(Transform parent)
        {
            GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cube.transform.SetParent(parent, false);
            cube.transform.localScale = UnityEngine.Vector3.one * 0.5f;
            // A 0.5 cube centred at 0.25 rests on the root.
            cube.transform.localPosition = new UnityEngine.Vector3(0f, 0.25f, 0f);
            SetColor(cube, new Color(0.7f, 0.3f, 0.7f));
        }

        private static void AttachLamp(Transform parent)
        {
            GameObject lampLight = new GameObject("LampLight");
            lampLight.transform.SetParent(parent, false);
            // The height 2.85 matches the placeholder bulb; prefab lamps get the light at the same
            // height whatever their shape.
            lampLight.transform.localPosition = new UnityEngine.Vector3(0f, 2.85f, 0f);

            Light light = lampLight.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = new Color(1f, 0.86f, 0.55f);
            light.intensity = 2.0f;
            light.range = 6f;
            // Shadows are set only on this placed light; the thumbnail light sets none.
            light.shadows = LightShadows.Soft;
        }

        // Lightweight tint via the renderer's MaterialPropertyBlock; avoids cloning a material
        // per object just to colour it. URP's lit shaders read _BaseColor; _Color covers
        // shaders that use the older property name.
        private static void SetColor(GameObject go, Color color)
        {
            MeshRenderer renderer = go.GetComponent<MeshRenderer>();
            // Primitives made by CreatePrimitive always carry a MeshRenderer, so this return
            // matters only for other objects.
            if (renderer == null)
            {
                return;
            }

            // A fresh block per call replaces any block already set on the renderer.
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            block.SetColor("_BaseColor", color);
            block.SetColor("_Color", color);
            renderer.SetPropertyBlock(block);
        }
    }
}
