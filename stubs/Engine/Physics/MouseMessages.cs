// Stand-in for Unity's mouse messages to colliders (OnMouseEnter / OnMouseOver / OnMouseExit): before each frame's
// Update, the main camera's ray through the pointer picks the nearest collider its culling mask sees (not the Ignore
// Raycast layer; triggers too, as with Unity's default Physics.queriesHitTriggers); the scripts on that collider's GameObject get the messages as the pointer enters, stays and leaves.
using UnityEngine.StandIn;

namespace UnityEngine
{
    [StandInModule]
    internal static class MouseMessages
    {
        private static GameObject s_over;
        private static bool s_installed;

        public static void Install()
        {
            if (s_installed)
            {
                return;
            }
            s_installed = true;
            Player.FrameStart += Send;
        }

        private static void Send()
        {
            Camera camera = Camera.main;
            GameObject over = null;
            if (camera != null && camera.isActiveAndEnabled
                && Physics.Raycast(camera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, camera.farClipPlane,
                    camera.cullingMask & Physics.DefaultRaycastLayers, QueryTriggerInteraction.Collide))
            {
                over = hit.collider.gameObject;
            }
            GameObject last = s_over != null ? s_over : null;
            if (last != over)
            {
                last?.SendMessage("OnMouseExit", SendMessageOptions.DontRequireReceiver);
                over?.SendMessage("OnMouseEnter", SendMessageOptions.DontRequireReceiver);
            }
            s_over = over;
            over?.SendMessage("OnMouseOver", SendMessageOptions.DontRequireReceiver);
        }
    }
}
