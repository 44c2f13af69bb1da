/*
 * Saves a screenshot as a PNG file, either of the whole screen or by rendering a given camera into
 * a temporary texture, and can resize the file afterwards. The static TakeScreenShot hands the
 * work to the singleton instance's coroutine. That coroutine deletes any old file, captures, and,
 * when a size is requested, waits for the file, rescales it bilinearly, rewrites it and raises
 * sigScreenshotTaken.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class ScreenshotHelper : SingletonBehaviour<ScreenshotHelper>
{
	public static System.Action<string> sigScreenshotTaken;
	
	public static void TakeScreenShot(string filename, Camera camera, int width = 0, int height = 0)
	{
		// Does nothing when no instance exists.
		if (ScreenshotHelper.Instance != null)
		{
			ScreenshotHelper.Instance.TakeScreenShotInternal (filename, camera, width, height);
		}
	}
	
	private void TakeScreenShotInternal(string filename, Camera camera, int width, int height)
	{
		StartCoroutine (TakeScreenShotInternalCoroutine (filename, camera, width, height));
	}
	
	private IEnumerator TakeScreenShotInternalCoroutine(string filename, Camera camera, int width, int height)
	{
		// The old file is removed first so the wait below cannot mistake it for the new capture.
		if (File.Exists(filename))
		{
			File.Delete(filename);
		}
		
		if (camera == null)
		{
			Application.CaptureScreenshot(filename);
		}
		else
		{
			yield return StartCoroutine(TakeScreenshotFromCamera(filename, camera));
		}
		
		if (width > 0 || height > 0)
		{
			// Application.CaptureScreenshot writes the file later, so this polls every 0.01
			// seconds until it appears.
			while (!File.Exists(filename))
			{
				yield return new WaitForSeconds(0.01f);
				
			}
			ResizeImageFile(filename, width, height);
			if(sigScreenshotTaken != null)
			{
				sigScreenshotTaken(filename);
			}
		}
	}
	
	public static RenderTexture _renderTexture;
	private IEnumerator TakeScreenshotFromCamera(string filename, Camera camera)
	{
		// One capture at a time: a second one waits until the first has restored its camera and
		// released its texture, so it neither overwrites the first's texture nor restores to it.
		while (_renderTexture != null)
		{
			yield return null;
		}
		_renderTexture = RenderTexture.GetTemporary(Screen.width, Screen.height, 32);
		RenderTexture prevRenderTarget = camera.targetTexture;
		camera.targetTexture = _renderTexture;
		
		// Waits for the end of the frame so the camera has rendered into the texture before its
		// pixels are read.
		yield return new WaitForEndOfFrame();
		Texture2D screenShot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		RenderTexture.active = _renderTexture;
		screenShot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		screenShot.Apply();
		RenderTexture.active = null;
		// Restores the camera's original target so normal rendering resumes, before the write,
		// which may fail.
		camera.targetTexture = prevRenderTarget;
		
		RenderTexture.ReleaseTemporary(_renderTexture);
		_renderTexture = null;
		byte[] bytes = screenShot.EncodeToPNG();
		Destroy(screenShot);
		
		File.WriteAllBytes(filename, bytes);
	}
	
	/// <summary>
	/// A width or height of zero or less keeps that dimension of the loaded image, e.g. width 256
	/// and height 0 on a 1024x768 file gives 256x768.
	/// </summary>
	public static void ResizeImageFile(string filename, int width, int height)
	{
		if (File.Exists(filename) == false)
		{
			Debug.LogErrorFormat("ResizeImageFile - {0} does not exist", filename);
			return;
		}
		byte[] bytes = File.ReadAllBytes(filename);
		// LoadImage resizes the texture to the decoded image, so 2x2 only sets its initial size.
		Texture2D texture = new Texture2D (2, 2);
		texture.LoadImage (bytes);
		
		if(width <= 0)
		{
			width = texture.width;
		}
		if(height <= 0)
		{
			height = texture.height;
		}
		
		Texture2D resized = ScaleTexture (texture, width, height);
		byte[] newBytes = resized.EncodeToPNG ();
		File.WriteAllBytes(filename, newBytes);
	}
	
	private static Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight) 
	{
		
		Texture2D texture = new Texture2D(targetWidth, targetHeight, source.format, true);
		
		// The array only takes its length from mip level 0; the loop overwrites every entry.
		Color[] pixels = texture.GetPixels(0);
		// incX reduces to 1/targetWidth, so u steps across a row from 0 to
		// (targetWidth-1)/targetWidth, e.g. 0, 0.25, 0.5, 0.75 for width 4; v does the same per
		// row.
		float incX = (1.0f / source.width) * ((float)source.width / targetWidth);
		float incY = (1.0f / source.height) * ((float)source.height / targetHeight);
		
		for (int px = 0; px < pixels.Length; px++) 
		{
			float u = incX * ((float)px % targetWidth);
			float v = incY * (Mathf.Floor(px / targetWidth));
			pixels[px] = source.GetPixelBilinear(u, v);
		}
		
		texture.SetPixels(pixels,0);
		texture.Apply();
		return texture;
	}
}
