/*
 * Keeps a registry of scalable knots and rescales every one of them whenever the orthographic
 * camera zooms. The handler is stored in a field so that OnDestroy can unsubscribe the same
 * delegate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScaleManager : SingletonMonoBehaviour<ScaleManager>
{
    #region Private Variables
     private List<IScaleableKnot> scaleableKnots = new List<IScaleableKnot>();
     private Action onZoomHandler;
    #endregion

    private void Start()
    {
        onZoomHandler = () =>
        {
            // The scale is the orthographic size divided by 14, so a size of 14 gives 1 and a size
            // of 7 gives 0.5.
            ScaleKnots
                (Singleton<CameraViewController>.instance.orthographicCam.m_Lens.OrthographicSize / (28f * 0.5f));
        };
        Singleton<CameraViewController>.instance.onOrthographicZooming += onZoomHandler;
    }
    
    #region Unity Methods
    private void OnDestroy()
    {
        Singleton<CameraViewController>.instance.onOrthographicZooming -= onZoomHandler;
    }
    #endregion
    
    #region Public Methods
    public void ScaleKnots(float scaleValue)
    {
        // A zero scale is skipped, so a lens size of zero does not shrink the knots to nothing.
        if(scaleValue == 0)
            return;
        
        if (scaleableKnots.Count > 0)
        {
            foreach (var scaleableKnot in scaleableKnots)
            {
                scaleableKnot.SetScale(scaleValue);
            }
        }
    }

    public void AddScaleableKnot(IScaleableKnot scaleableKnot)
    {
        // Repeat registrations are ignored, so each knot is scaled only once per zoom.
        if(!scaleableKnots.Contains(scaleableKnot))
        {
            scaleableKnots.Add(scaleableKnot);
        }
    }
    
    public void RemoveScaleableKnot(IScaleableKnot scaleableKnot)
    {
        if(scaleableKnots.Contains(scaleableKnot))
        {
            scaleableKnots.Remove(scaleableKnot);
        }
    }
    #endregion
}
