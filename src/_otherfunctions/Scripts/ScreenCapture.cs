/*
 * Takes single screenshots on the S key and, between two presses of Space, keeps each unpaused
 * frame in memory as a texture, then writes them out as numbered PNG files when recording stops.
 * Update reads the keys and flips the shared recording and paused flags. The Record coroutine
 * checks those flags once per frame, and Save empties the frame list that Record filled. Start
 * sets basePath, which every capture path is built on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScreenCapture : MonoBehaviour {

    private string basePath;
    private bool recording = false;
    private bool paused = false;
    /// <summary>
    /// Frames stay in memory until Save, which destroys each texture after writing it and then
    /// clears the list.
    /// </summary>
    private List<Texture2D> screenshots = new List<Texture2D>();
    private float startTime;
    private float stopTime;
    
    void Start ()
    {
        basePath = Application.dataPath + "/../ScreenCapture/";
        if(!System.IO.Directory.Exists(basePath))
        {
            Debug.Log("Screen capture directory does not exist, so creating "+basePath);
            System.IO.Directory.CreateDirectory(basePath);
        }
        Debug.Log("Press 'S' for a screenshot. Press 'Space' to start and stop recording.");
    }

    void Update ()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            recording = !recording;
            if(recording)
            {
                Debug.Log("Start recording");
                startTime = Time.time;
                StartCoroutine("Record");
            }
            else
            {
                Debug.Log("Stop recording");
                // Stopping by name only works because the coroutine was started by name.
                StopCoroutine("Record");
                stopTime = Time.time;
                Save();
            }
        }
        else if (Input.GetKeyDown(KeyCode.P))
        {
            paused = !paused;
            Debug.Log("Paused: "+paused);
        }
        else if (Input.GetKeyDown(KeyCode.S))
        {
            string timestamp = System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
            string path = basePath + "Screenshot_" + timestamp + ".png";
            Application.CaptureScreenshot(path);
            Debug.Log("Captured screenshot " + path);
        }
    }

    IEnumerator Record ()
    {
        while(recording)
        {
            // Waiting for end of frame lets rendering finish before ReadPixels copies the screen.
            yield return new WaitForEndOfFrame();
            if(!paused)
            {
                Texture2D screenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
                screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
                screenshots.Add(screenshot);
            }
            if(screenshots.Count % 100 == 0)
                Debug.Log("Recorded " + screenshots.Count + " frames");
        }
        yield return null;
    }

    void Save ()
    {
        string timestamp = System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
        string directoryPath = basePath + timestamp + "/";
        Debug.Log("Creating " + directoryPath + " to store " + screenshots.Count + " screenshots");
        System.IO.Directory.CreateDirectory(directoryPath);

        // Frames divided by elapsed seconds, so 300 frames over 10 seconds logs 30 fps.
        Debug.Log("Averaged " + Mathf.RoundToInt(screenshots.Count/(stopTime-startTime)) + " fps");

        for(int i = 0; i < screenshots.Count; i++)
        {

            screenshots[i].Apply();
            byte[] bytes = screenshots[i].EncodeToPNG();
            GameObject.Destroy(screenshots[i]);
            // The 0000 format pads the index, so frame 7 becomes Screenshot_0007.png and files
            // sort in capture order.
            System.IO.File.WriteAllBytes(directoryPath + "Screenshot_" + i.ToString("0000") + ".png", bytes);
        }
        screenshots.Clear();
    }

}
