using Michsky.UI.Heat;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Experimental.Rendering;
using System;
using Unity.VisualScripting;

/// <summary>
/// Captures screenshots in photo mode, shows each as a thumbnail in a list panel and keeps its JPG
/// bytes as Base64 text. screenshotImageQueue and screenshotDatas match by position, so every add
/// or removal touches both. After a removal, each entry in takenPictures gets its position in the
/// image queue as its index. At most 10 shots are kept, and the oldest is dropped to make room.
/// </summary>
public class ScreenShotting : SingletonMonoBehaviour<ScreenShotting>
{
    /// <summary>
    /// Counts every capture. It keeps rising after removals and is not a queue position.
    /// </summary>
    public int screenshotIndex;
    /// <summary>
    /// Resolution multiplier passed to CaptureScreenshotAsTexture; a value of 2 doubles both width
    /// and height.
    /// </summary>
    public int superSize = 1;
    private Queue<GameObject> screenshotImageQueue = new Queue<GameObject>();
    public Queue<string> screenshotDatas = new Queue<string>();

    public GameObject ScreenshotsListPanel;
    public GameObject screenshotImagePrefab;
    public GameObject newUICanvas;

    public List<TakenPicture> takenPictures = new List<TakenPicture>();

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.P))
        {
            if (SingletonMonoBehaviour<PhotoModeToggler>.instance.isInPhotoMode)
            {
                TakeScreenshot();
            }
        }
    }

    public void TakeScreenshot()
    {
        StartCoroutine(CaptureScreenshot());
    }

    IEnumerator CaptureScreenshot()
    {
        // The UI canvas is hidden, and the capture waits for the end of the frame, so the shot
        // holds the rendered scene without that UI. The canvas is shown again after the thumbnail
        // is made.
        newUICanvas.SetActive(false);

        yield return new WaitForEndOfFrame();
        Texture2D screenshot = ScreenCapture.CaptureScreenshotAsTexture(superSize);

        // JPG quality is 85 on a scale of 100.
        byte[] textureBytes = screenshot.EncodeToJPG(85);

        string screenshotData = Convert.ToBase64String(textureBytes);

        // Below 10 stored shots the new shot is simply appended. At 10, the oldest thumbnail is
        // removed from takenPictures and destroyed, and its data is dequeued before the new shot
        // is added; for example, the 11th shot drops the 1st.
        if (screenshotImageQueue.Count < 10)
        {
            GameObject screenshotImage = Instantiate(screenshotImagePrefab, ScreenshotsListPanel.transform);
            screenshotImage.GetComponent<RawImage>().texture = screenshot;
            screenshotImageQueue.Enqueue(screenshotImage);
            screenshotDatas.Enqueue(screenshotData);
        }
        else
        {
            GameObject oldestImage = screenshotImageQueue.Dequeue();
            takenPictures.Remove(oldestImage.GetComponent<TakenPicture>());
            Destroy(oldestImage);
            screenshotDatas.Dequeue();
            // Reindexing runs before the new thumbnail is queued, so the remaining nine take
            // positions 0 to 8.
            ArrangePictureIndexOnDelete();
            GameObject screenshotImage = Instantiate(screenshotImagePrefab, ScreenshotsListPanel.transform);
            screenshotImage.GetComponent<RawImage>().texture = screenshot;
            screenshotImageQueue.Enqueue(screenshotImage);
            screenshotDatas.Enqueue(screenshotData);
        }

        newUICanvas.SetActive(true);

        screenshotIndex++;
    }

    /// <summary>
    /// Removes the given position from both queues, then reindexes. An index out of range leaves
    /// the queues unchanged.
    /// </summary>
    public void RemoveScreenshotAtQueues(int index)
    {
        RemoveAtImageQueue(index);
        RemoveAtDataQueue(index);
        ArrangePictureIndexOnDelete();
    }

    /// <summary>
    /// Matches by reference and leaves takenPicture.index unchanged when image is not in the queue.
    /// </summary>
    public void FindPictureIndex(GameObject image,TakenPicture takenPicture)
    {
        int index = 0;
        foreach(GameObject x in screenshotImageQueue)
        {
            if(x == image)
            {
                takenPicture.index = index;
                return;
            }

            index++;
        }
    }

    private void ArrangePictureIndexOnDelete() 
    {
        foreach(TakenPicture x in takenPictures)
        {
            FindPictureIndex(x.gameObject, x);
        }
    }

    private void RemoveAtImageQueue(int index)
    {
        screenshotImageQueue = RemoveAtQueue(screenshotImageQueue, index);
    }

    private void RemoveAtDataQueue(int index)
    {
        screenshotDatas = RemoveAtQueue(screenshotDatas, index);
    }

    /// <summary>
    /// Drains the given queue, leaving it empty, and returns a new queue without the item at the
    /// given position, counted from 0 at the head.
    /// </summary>
    private Queue<T> RemoveAtQueue<T>(Queue<T> queue, int index)
    {
        Queue<T> newQueue = new Queue<T>();
        int count = 0;
        while (queue.Count > 0)
        {
            T item = queue.Dequeue();
            if (count != index)
            {
                newQueue.Enqueue(item);
            }
            count++;
        }

        return newQueue;
    }
}
