// Stand-in for Cinemachine 2.x: virtual cameras as plain components (lens, priority, LookAt aims the transform);
// a CinemachineBrain on a Camera copies the live (highest-priority) virtual camera's transform and lens each LateUpdate.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
        public float OrthographicSize;
        public float NearClipPlane;
        public float FarClipPlane;
        public float Dutch;

        public static LensSettings Default => new LensSettings
        {
            FieldOfView = 40f, OrthographicSize = 10f, NearClipPlane = 0.1f, FarClipPlane = 5000f
        };
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        internal static readonly List<CinemachineVirtualCamera> Active = new List<CinemachineVirtualCamera>();

        public LensSettings m_Lens = LensSettings.Default;
        public int m_Priority = 10;
        public Transform m_LookAt;
        public Transform m_Follow;

        public int Priority
        {
            get => m_Priority;
            set => m_Priority = value;
        }

        public Transform LookAt
        {
            get => m_LookAt;
            set => m_LookAt = value;
        }

        public Transform Follow
        {
            get => m_Follow;
            set => m_Follow = value;
        }

        private void OnEnable() => Active.Add(this);
        private void OnDisable() => Active.Remove(this);
        private void LateUpdate() => UpdateState();

        // What Cinemachine's Aim stage does for a LookAt target: the camera turns to face it.
        internal void UpdateState()
        {
            if (m_LookAt != null && m_LookAt.position != transform.position)
            {
                transform.rotation = Quaternion.LookRotation(m_LookAt.position - transform.position, Vector3.up);
            }
        }
    }

    [RequireComponent(typeof(Camera))]
    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineVirtualCamera ActiveVirtualCamera
        {
            get
            {
                CinemachineVirtualCamera best = null;
                foreach (var vcam in CinemachineVirtualCamera.Active)
                {
                    if (vcam != null && (best == null || vcam.Priority >= best.Priority))
                    {
                        best = vcam;
                    }
                }
                return best;
            }
        }

        private void LateUpdate()
        {
            var vcam = ActiveVirtualCamera;
            var cam = GetComponent<Camera>();
            if (vcam == null || cam == null)
            {
                return;
            }
            vcam.UpdateState();
            transform.position = vcam.transform.position;
            transform.rotation = vcam.transform.rotation;
            // Switching virtual cameras here is an instant cut, and Dutch is never applied.
            // Cinemachine blends to a newly live camera by default and rolls the output view by
            // Dutch.
            cam.fieldOfView = vcam.m_Lens.FieldOfView;
            cam.orthographicSize = vcam.m_Lens.OrthographicSize;
            cam.nearClipPlane = vcam.m_Lens.NearClipPlane;
            cam.farClipPlane = vcam.m_Lens.FarClipPlane;
        }
    }
}
