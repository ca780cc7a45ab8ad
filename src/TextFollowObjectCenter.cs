/*
 * Runs after each frame's updates and places this object at the target's renderer bounds center,
 * or at its pivot when the target has no Renderer. The offset is added after being rotated into
 * the target's local axes. The renderer is looked up only once, in Start.
 */
using UnityEngine;

public class TextFollowObjectCenter : MonoBehaviour
{
    [SerializeField] GameObject targetObject;
    [SerializeField] Vector3 offset = Vector3.zero;

    Renderer targetRenderer;

    void Start()
    {
        if (targetObject != null)
        {
            targetRenderer = targetObject.GetComponent<Renderer>();
        }
    }

    void LateUpdate()
    {
        if (targetObject != null)
        {
            Vector3 centerPosition;

            if (targetRenderer != null)
            {
                centerPosition = targetRenderer.bounds.center;
            }
            else
            {
                centerPosition = targetObject.transform.position;
            }
            Vector3 transformedOffset = targetObject.transform.TransformDirection(offset);

            this.transform.position = centerPosition + transformedOffset;
        }
    }
}
