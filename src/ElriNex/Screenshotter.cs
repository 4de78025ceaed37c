/*
 * Takes screenshots in two ways: it reads the finished frame's pixels into a Texture2D, or it
 * renders the main camera into a RenderTexture, in both cases optionally limiting the width to
 * screenshotMaxWidth. CaptureTexture and CaptureRenderTexture only set request flags. LateUpdate
 * turns each flag into a coroutine, which fills the result, clears the matching Capturing property
 * and then invokes completedCallbacks. ConvertRT copies a render texture result into
 * ResultTexture, and AddWatermark and SaveTexture then work on ResultTexture. ReleaseResults, also
 * run from OnDestroy, destroys both results.
 */
using UnityEngine;
using System.Collections;
using System.IO;

namespace ElriNex
{
	public class Screenshotter : MonoBehaviour
	{
		/// <summary>
		/// Invoked by both capture routines, so the call alone does not tell a listener which kind
		/// of capture completed.
		/// </summary>
		public System.Action completedCallbacks;
		public bool scaleScreenshots;
		public int screenshotMaxWidth = 2048;
		public Texture2D ResultTexture { get; private set; }
		public RenderTexture ResultRenderTexture { get; private set; }
		public bool CapturingTexture { get; private set; }
		public bool CapturingRenderTexture { get; private set; }
		private int rttWidth;
		private int rttHeight;
		/// <summary>
		/// Pending requests consumed by LateUpdate; the public Capturing properties stay true until
		/// the coroutine ends, which is what rejects overlapping requests.
		/// </summary>
		private bool captureTexture;
		private bool captureRenderTexture;

		/// <summary>
		/// Returns false and logs if a texture capture is still running; otherwise the capture
		/// starts at the next LateUpdate and its result appears in ResultTexture.
		/// </summary>
		public bool CaptureTexture()
		{
			if( CapturingTexture )
			{
				SLog.e( "Screenshotter::CaptureTexture - tried to capture frame " + Time.frameCount +
					" while capture is already in progress." );
				return false;
			}
			captureTexture = true;
			CapturingTexture = true;
			return true;
		}

		public bool CaptureRenderTexture()
		{
			if( CapturingRenderTexture )
			{
				SLog.e( "Screenshotter::CaptureRenderTexture - tried to capture frame " + Time.frameCount +
					" while capture is already in progress." );
				return false;
			}
			captureRenderTexture = true;
			CapturingRenderTexture = true;
			return true;
		}

		/// <summary>
		/// Needs a completed render texture capture; returns false if there is none or it was
		/// already released.
		/// </summary>
		public bool ConvertRT()
		{
			float t1 = Time.realtimeSinceStartup;
			if( ResultRenderTexture == null )
			{
				SLog.e( "Screenshotter::ConvertRT - ResultRenderTexture is null. NO-OP." );
				return false;
			}
			if( !ResultRenderTexture.IsCreated() )
			{
				SLog.e( "Screenshotter::ConvertRT - ResultRenderTexture not created: already released? NO-OP." );
				return false;
			}
			if( ResultTexture != null )
			{
				GameObject.DestroyObject( ResultTexture );
				ResultTexture = null;
			}
			// The previous ResultTexture is destroyed first. The render texture is then made
			// active so ReadPixels reads from it, and the earlier active render texture is
			// restored afterwards.
			ResultTexture = new Texture2D( rttWidth, rttHeight, TextureFormat.RGB24, false );
			RenderTexture temp = RenderTexture.active;
			RenderTexture.active = ResultRenderTexture;
			ResultTexture.ReadPixels( new Rect( 0, 0, rttWidth, rttHeight ), 0, 0 );
			ResultTexture.Apply();
			RenderTexture.active = temp;
			float t2 = Time.realtimeSinceStartup;
			float totalTime = t2 - t1;
			return true;
		}

		/// <summary>
		/// After this, ConvertRT, AddWatermark and SaveTexture all return false until a new capture
		/// fills the results.
		/// </summary>
		public void ReleaseResults()
		{
			if( ResultTexture != null )
			{
				Texture2D.DestroyObject( ResultTexture );
				ResultTexture = null;
			}
			if( ResultRenderTexture != null )
			{
				RenderTexture.DestroyObject( ResultRenderTexture );
				ResultRenderTexture = null;
			}
		}

		/// <summary>
		/// watermarkRSize is the watermark height as a fraction of screen height; watermarkNPos is
		/// the normalized screen position of its center.
		/// </summary>
		public Texture2D watermark;
		public float watermarkRSize;
		public Vector2 watermarkNPos;
		public bool AddWatermark()
		{
			if( watermark == null )
			{
				SLog.e( "Screenshotter::AddWatermark - watermark texture is null!" );
				return false;
			}
			if( ResultTexture == null )
			{
				SLog.e( "Screenshotter::AddWatermark - ResultTexture is null!" );
				return false;
			}
			int wW = watermark.width;
			int wH = watermark.height;
			// Example: watermarkRSize 0.1 on a 1080 pixel high screen gives nH 108; a 200x100
			// watermark then gets nW = 108 / 100 * 200 = 216, keeping its aspect ratio.
			int nH = (int)( watermarkRSize * Screen.height );
			int nW = (int)( (float)nH / wH * wW );

			Texture2D rWatermark = watermark;
			if( nH != wH ) rWatermark = ScaleTexture( watermark, nW, nH );
			Color[] wPixels = rWatermark.GetPixels( 0, 0, nW, nH );

			// Subtracting half the size makes watermarkNPos mark the watermark's center; both
			// position and size are taken from the Screen dimensions.
			int px = (int)( Screen.width * watermarkNPos.x - nW / 2 );
			int py = (int)( Screen.height * watermarkNPos.y - nH / 2 );
			Color[] cPixels = ResultTexture.GetPixels( px, py, nW, nH );
			// Blends each pixel toward the watermark by the watermark's alpha: alpha 0 keeps the
			// screenshot pixel and alpha 1 replaces it.
			for( int i = 0; i < cPixels.Length; ++i )
			{
				float pA = wPixels[i].a;
				cPixels[i] = Color.Lerp( cPixels[i], wPixels[i], pA );
			}
			ResultTexture.SetPixels( px, py, nW, nH, cPixels );
			return true;
		}

		/// <summary>
		/// Writes ResultTexture as PNG to Application.persistentDataPath joined with shortFilename;
		/// any exception during the write is logged and returned as false.
		/// </summary>
		public bool SaveTexture( string shortFilename )
		{
			if( string.IsNullOrEmpty( shortFilename ) )
			{
				SLog.e( "Screenshotter::Save - tried to save screenshot with null or empty name. Ingored." );
				return false;
			}
			if( ResultTexture == null )
			{
				SLog.e( "Screenshotter::Save - ResultTexture is null. Ignored." );
				return false;
			}
			byte[] bytes = ResultTexture.EncodeToPNG();
			string filename = Application.persistentDataPath + "/" + shortFilename;
			try
			{
				File.WriteAllBytes( filename, bytes );
			}
			catch( System.Exception e )
			{
				SLog.e( "Screenshotter::Save - saving " + ResultTexture.name + " to " + filename +
					" resulted in an Exception: " + e.Message );
				return false;
			}
			return true;
		}

		//////////
		// PRIVATE
		IEnumerator CaptureTextureRoutine()
		{
			// Waiting for the end of the frame lets ReadPixels read the fully rendered frame.
			yield return new WaitForEndOfFrame();
			float startTime = Time.realtimeSinceStartup;
			if( ResultTexture != null )
			{
				GameObject.DestroyObject( ResultTexture );
				ResultTexture = null;
			}
			Texture2D fullTexture = new Texture2D( Screen.width, Screen.height, TextureFormat.RGB24, false );
			fullTexture.name = "Screenshot-f" + Time.frameCount;
			fullTexture.ReadPixels( new Rect( 0, 0, Screen.width, Screen.height ), 0, 0, false );
			yield return true; // wait some more ... not sure this does anything.
			fullTexture.Apply();
			// Example: a 3840x2160 screen with screenshotMaxWidth 2048 gives a 2048x1152 scaled
			// texture, after which the full-size texture is destroyed.
			if( scaleScreenshots && Screen.width > screenshotMaxWidth )
			{
				int scaleWidth = screenshotMaxWidth;
				int scaleHeight = ( screenshotMaxWidth * Screen.height ) / Screen.width;
				Texture2D scaledTexture = ScaleTexture( fullTexture, scaleWidth, scaleHeight ); // default result texture
				ResultTexture = scaledTexture;
				GameObject.DestroyObject( fullTexture );
			}
			else
			{
				ResultTexture = fullTexture;
			}
			float endTime = Time.realtimeSinceStartup;
			float totalTime = endTime - startTime;
			// The busy flag is cleared before the callbacks run, so a callback may request a new
			// capture.
			CapturingTexture = false;
			if( completedCallbacks != null ) completedCallbacks();
		}

		IEnumerator CaptureRenderTextureRoutine()
		{
			yield return new WaitForEndOfFrame();
			float startTime = Time.realtimeSinceStartup;
			if( ResultRenderTexture != null )
			{
				GameObject.DestroyObject( ResultRenderTexture );
				ResultRenderTexture = null;
			}
			// Same size rule as the texture path, but here the camera renders directly at the
			// reduced size and rttWidth and rttHeight are kept for ConvertRT.
			if( scaleScreenshots && Screen.width > screenshotMaxWidth )
			{
				rttWidth = screenshotMaxWidth;
				rttHeight = ( screenshotMaxWidth * Screen.height ) / Screen.width;
			}
			else
			{
				rttWidth = Screen.width;
				rttHeight = Screen.height;
			}
			ResultRenderTexture = new RenderTexture( rttWidth, rttHeight, 24 );
			ResultRenderTexture.filterMode = FilterMode.Trilinear;
			ResultRenderTexture.name = "RTScreenshot-f" + Time.frameCount;
			// Camera.main renders once into the render texture, then its target is reset to null
			// so it draws to the screen again.
			Camera cam = Camera.main;
			cam.targetTexture = ResultRenderTexture;
			cam.Render();
			cam.targetTexture = null;
			float endTime = Time.realtimeSinceStartup;
			float totalTime = endTime - startTime;
			CapturingRenderTexture = false;
			if( completedCallbacks != null ) completedCallbacks();
		}

		void OnDestroy()
		{
			ReleaseResults();
		}

		void LateUpdate()
		{
			if( captureTexture )
			{
				StartCoroutine( CaptureTextureRoutine() );
				captureTexture = false;
			}
			if( captureRenderTexture )
			{
				StartCoroutine( CaptureRenderTextureRoutine() );
				captureRenderTexture = false;
			}
		}

		/// <summary>
		/// Resamples source bilinearly into result, creating result at the target size if none is
		/// given; a zero target size logs and returns source unchanged. incX reduces to 1 /
		/// targetWidth, so pixel index px samples u = (px % targetWidth) / targetWidth and v = row
		/// / targetHeight. For example, with targetWidth 4, px 6 samples u 0.5 in row 1.
		/// </summary>
		Texture2D ScaleTexture( Texture2D source, int targetWidth, int targetHeight, Texture2D result = null )
		{
			if( targetWidth == 0 || targetHeight == 0 )
			{
				SLog.e( "Screenshotter::ScaleTexture - invalid scale size" );
				return source;
			}
			if( result == null )
			{
				result = new Texture2D( targetWidth, targetHeight, source.format, true );
				result.name = source.name + "-scaled";
			}
			// Mip level 0 holds targetWidth * targetHeight pixels, which sets the loop length.
			Color[] rpixels = result.GetPixels( 0 );
			float incX = ( 1.0f / source.width ) * ( (float)source.width / targetWidth );
			float incY = ( 1.0f / source.height ) * ( (float)source.height / targetHeight );
			for( int px = 0; px < rpixels.Length; px++ )
			{
				rpixels[px] = source.GetPixelBilinear( incX * ( (float)px % targetWidth ),
					incY * ( Mathf.Floor( px / targetWidth ) ) );
			}
			result.SetPixels( rpixels, 0 );
			result.Apply();
			return result;
		}
	}
}
