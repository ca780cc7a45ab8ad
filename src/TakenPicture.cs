/*
 * Registers each spawned screenshot thumbnail with ScreenShotting when it starts, and on delete
 * unregisters it and removes its screenshot at the stored index.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TakenPicture : MonoBehaviour
{
    [NonSerialized]public int index;
    private void Start()
    {
        // ScreenShotting must assign index before DeletePicture relies on it for the queue
        // removal.
        ScreenShotting.instance.FindPictureIndex(gameObject,this);
        ScreenShotting.instance.takenPictures.Add(this);
    }

    public void DeletePicture()
    {
        ScreenShotting.instance.takenPictures.Remove(this);
        ScreenShotting.instance.RemoveScreenshotAtQueues(index);
        Destroy(gameObject);
    }
}
