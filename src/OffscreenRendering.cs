using UnityEngine;
using System.Collections;
using System.IO;

/// <summary>
/// OffscreenCamera must have a targetTexture. Its width and height set the captured image size.
/// </summary>
public class OffscreenRendering : MonoBehaviour
{
	[Tooltip("The camera that is used for off-screen rendering.")]
	public Camera OffscreenCamera;

	[Tooltip("Number of screenshots per second.")]
	public int ScreenshotsPerSecond = 19;
	int FrameCounter;

	public Texture2D generatedTexture;

        /// <summary>
        /// This loops until StopCapturing. Each pass writes one PNG in the folder above the data
        /// path, numbered from 1.
        /// </summary>
        IEnumerator CaptureAndSaveFrames()
        {
            	while (true) {

		                // Waiting for end of frame keeps the extra render and readback after the
		                // current frame is drawn.
		                yield return new WaitForEndOfFrame();
		                // Cache RenderTexture.active
		                RenderTexture currentRT = RenderTexture.active;

		                // Set RenderTexture.active to be OffscreenCamera's targetTexture
		                RenderTexture.active = OffscreenCamera.targetTexture;

		                // Get the Camera to render its view to its targetTexture
		                OffscreenCamera.Render();

		                // Copy its targetTexture into the destinationTexture while we still have the correct RenderTexture.active
		                Texture2D offscreenTexture = new Texture2D(OffscreenCamera.targetTexture.width, OffscreenCamera.targetTexture.height, TextureFormat.RGB24, false);
		                // ReadPixels reads from RenderTexture.active, so the target must be active
		                // here and the cached one restored afterwards.
		                offscreenTexture.ReadPixels(new Rect(0, 0, OffscreenCamera.targetTexture.width, OffscreenCamera.targetTexture.height), 0, 0, false);
		                offscreenTexture.Apply();

		                // Set RenderTexture.active back to the cached RenderTexture
		                RenderTexture.active = currentRT;			
		                
		                FrameCounter++;
		                byte[] bytes = offscreenTexture.EncodeToPNG();

		                File.WriteAllBytes(Application.dataPath + "/../capturedframe" + FrameCounter + ".png", bytes);
		                // A new texture is created every pass, so it is destroyed once its bytes
		                // are written.
		                Destroy(offscreenTexture);
		                
		                //Wait until all rendering is done for the target FPS
		                yield return new WaitForSeconds(1f / ScreenshotsPerSecond);


	       		}	

        }

    IEnumerator CaptureAndSave()
    {
		//Wait until all frame rendering is done
        yield return new WaitForEndOfFrame();

        // Cache RenderTexture.active
        RenderTexture currentRT = RenderTexture.active;

        // Set RenderTexture.active to be OffscreenCamera's targetTexture
        RenderTexture.active = OffscreenCamera.targetTexture;

        // Get the Camera to render its view to its targetTexture
        OffscreenCamera.Render();

        // Copy its targetTexture into the destinationTexture while we still have the correct RenderTexture.active
        Texture2D offscreenTexture = new Texture2D(OffscreenCamera.targetTexture.width, OffscreenCamera.targetTexture.height, TextureFormat.RGB24, false);
        offscreenTexture.ReadPixels(new Rect(0, 0, OffscreenCamera.targetTexture.width, OffscreenCamera.targetTexture.height), 0, 0, false);
        offscreenTexture.Apply();

        // Set RenderTexture.active back to the cached RenderTexture.
        RenderTexture.active = currentRT;

		// A single capture is kept in memory instead of being written to disk.
		generatedTexture = offscreenTexture;
	
		print("SAVED SCREENSHOT");
    }

	public void StopCapturing()
	{
		// Stopping by name matches the string-based start in ResumeCapturing. Resetting the
		// counter makes the next run overwrite files from 1.
		StopCoroutine("CaptureAndSaveFrames");
		FrameCounter = 0;
	}

    public void ResumeCapturing()
    {
        StartCoroutine("CaptureAndSaveFrames");
    }

    public void Update()
    {

    }
}
