/*
 * Captures the screen to a PNG and hands it to an Android share sheet through a Java helper class.
 * ShareVisible picks the filename (the argument, else shareFilename) and starts a coroutine. That
 * coroutine optionally waits, then takes one reused Screenshotter through capture, conversion, an
 * optional watermark and a save. It then calls ShareScreenshot and releases the screenshotter's
 * results. Each failed step logs an error and ends the coroutine without sharing. ShareScreenshot
 * and LaunchFacebook both reach the Java side through UnityPlayer's currentActivity, so they
 * depend on the Android player.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using ElriNex;

public class Share : Singleton<Share>
{
    public Screenshotter screenshotterPrefab;
    /// <summary>
    /// Created from screenshotterPrefab on the first share and reused by later ones.
    /// </summary>
    private Screenshotter Shot;
    public string shareFilename = "JavelinMasters3.png";

    /// <summary>
    /// Passed to the screenshotter as its maximum width; zero or below leaves its scaling settings
    /// as they are.
    /// </summary>
    public int shareScreenshotMaxWidth = 960;

    public void ShareVisible(string title, string subject, string bodytext, float delay = 0f, string pngfilename = null)
    {
        if (string.IsNullOrEmpty(pngfilename))
        {
            pngfilename = shareFilename;
        }

        if (string.IsNullOrEmpty(pngfilename))
        {
            SLog.e("Share::ShareVisible - pngfilename parameter and shareFilename property both null or empty.");
            return;
        }

        // The width is read here, so changing shareScreenshotMaxWidth while a share is still
        // waiting does not affect that share.
        StartCoroutine(ShareVisibleRoutine(title, subject, bodytext, shareScreenshotMaxWidth, delay, pngfilename));
    }

    IEnumerator ShareVisibleRoutine(string title, string subject, string bodytext, int maxWidth, float delay, string pngfilename)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        
        if (Shot == null)
        {
            Shot = Instantiate(screenshotterPrefab);
        }
        
        if (maxWidth > 0)
        {
            Shot.scaleScreenshots = true;
            Shot.screenshotMaxWidth = maxWidth;
        }

        if (Shot.CaptureRenderTexture() == false)
        {
            SLog.e("Share::ShareVisibleRoutine - our CaptureRenderTexture request was rejected by our screenshotter.");
            yield break;
        }    

        // Yields once per frame until the capture reports done, because ConvertRT needs the
        // finished capture.
        while (Shot.CapturingRenderTexture)
        {
            yield return true;
        }

        if (Shot.ConvertRT() == false)
        {
            SLog.e("Share::ShareVisibleRoutine - ConvertRT request was rejected by our screenshotter.");
            yield break;
        }
        
        if (Shot.ResultTexture == null)
        {
            SLog.e("Share::ShareVisibleRoutine - screenshotter produced null ResultTexture!");
            yield break;
        }

        if (Shot.watermark != null)
        {            
            yield return true;
            Shot.AddWatermark();   
        }

        if (Shot.SaveTexture(pngfilename) == false)
        {
            SLog.e("Share::ShareVisibleRoutine - screenshotter could not save texture! Filename: " + pngfilename);
            yield break;
        }
        
        ShareScreenshot(pngfilename, title, subject, bodytext);

        Shot.ReleaseResults();
    }
    
    public bool ShareScreenshot(string shortFilename, string title, string subject, string bodytext)
    {
        // The saved file is expected directly under persistentDataPath; a missing file stops the
        // share and returns false.
        string completeFilename = Application.persistentDataPath + "/" + shortFilename;
        if (File.Exists(completeFilename) == false)
        {
            SLog.e("Share::ShareScreenshot - file '" + completeFilename + "' does not exist! Can't share.");
            return false;
        }
        
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");        
        AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
       
        AndroidJavaObject share = new AndroidJavaObject("com.selsaren.share.Share", currentActivity);
        share.Call("LaunchShare", title, subject, completeFilename, bodytext);

        return true;
    }
    
    public void LaunchFacebook(string pageName, string pageId)
    {
        // The using blocks dispose the JNI references once the call returns.
        using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");

            using (AndroidJavaObject share = new AndroidJavaObject("com.selsaren.share.Share", currentActivity))        
            {
                share.Call("LaunchFacebook", pageName, pageId);
            }
        }
    }
}
