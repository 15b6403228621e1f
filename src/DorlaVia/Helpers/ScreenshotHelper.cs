using UnityEngine;
using DorlaVia.Utils;

namespace DorlaVia.Helpers
{
    /// <summary>
    /// Static capture helpers. Every call makes a new Texture2D, and the Sprite variants wrap the
    /// whole of it. A null capture is passed on as a null result rather than blurred or wrapped.
    /// </summary>
    public class ScreenshotHelper
    {
        /// <summary>
        /// Makes a screenshot of the current execution frame as a Texture2D called bitmap.
        /// Height will be scaled to preserve aspect ratio.
        /// </summary>
        /// <returns>A Texture2D with width as specified in the method's attribute </returns>
        /// <param name="width">Width.</param>
        public static Texture2D ToTextureWidth(int width = 200, CaptureMethod captureMethod = CaptureMethod.RenderToTex)
        {
            int height;
            // At full screen width the screen height is used as is, so no rounding from the aspect
            // ratio math can change it.
            if (width == Screen.width)
                height = Screen.height;
            else
            {
                // The height follows the screen's aspect ratio and the cast truncates. For
                // example, a 1080x1920 screen gives 1.777…, and a width of 200 gives a height of
                // (int)355.55 = 355.
                float aspectRatio = (float)Screen.height / (float)Screen.width;
                height = (int)((float)width * aspectRatio);
            }

            // ReadPixels copies a pixel rectangle from the lower-left of the active target and
            // does not resample it. So the whole screen is read first, then drawn into a render
            // texture of the requested size and read from there.
            if (captureMethod == CaptureMethod.Standard)
            {
                Texture2D screenTex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
                screenTex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
                screenTex.Apply();
                RenderTexture renderTex = new RenderTexture(width, height, 24);
                Graphics.Blit(screenTex, renderTex);
                RenderTexture.active = renderTex;
                Texture2D bitmap = new Texture2D(width, height, TextureFormat.RGB24, false);
                bitmap.ReadPixels(new Rect(0, 0, width, height), 0, 0);
                bitmap.Apply();
                RenderTexture.active = null;
                UnityEngine.Object.Destroy(renderTex);
                UnityEngine.Object.Destroy(screenTex);
                return bitmap;

            }
            else if (captureMethod == CaptureMethod.RenderToTex)
            {
                // Every camera draws into a render texture of the requested size, so the picture
                // is rendered at that resolution. The 24 is the depth buffer bit count.
                RenderTexture renderTex = new RenderTexture(width, height, 24);
                Texture2D target = new Texture2D(width, height, TextureFormat.RGB24, false);
                // All cameras share one texture, so later cameras in the list draw over earlier
                // ones.
                for (int i = 0; i < Camera.allCamerasCount; i++)
                {
                    Camera c = Camera.allCameras[i];
                    RenderTexture cameraTarget = c.targetTexture;
                    c.targetTexture = renderTex;
                    c.Render();
                    // The target is restored right after rendering so each camera draws where it
                    // did before on following frames.
                    c.targetTexture = cameraTarget;
                }
                // ReadPixels reads from RenderTexture.active, so this must be set before the read.
                RenderTexture.active = renderTex;
                target.ReadPixels(new Rect(0, 0, width, height), 0, 0);
                // Apply uploads the CPU-side pixels so the texture can be drawn or sampled.
                target.Apply();
                // Resetting the active target sends later reads back to the screen.
                RenderTexture.active = null;
                // The pixels have already been copied into target, so the render texture can go.
                // Object.Destroy is deferred to the end of the frame.
                UnityEngine.Object.Destroy(renderTex);
                return target;
            }

            // Reached only for a CaptureMethod value not handled above. Every wrapper below checks
            // for this null.
            return null;
        }

        /// <summary>
        /// Makes a screenshot of the current execution frame as a Texture2D called bitmap.
        /// The size of the screenshot will equal the surrently view screen size multiplied by the widthScale.
        /// Height will be scaled to preserve aspect ratio.
        /// </summary>
        /// <returns>A Texture2D which has been scaled as per the widthScale attribute</returns>
        /// <param name="widthScale">The width scale.</param>
        public static Texture2D ToTextureScale(float widthScale = 1.0f, CaptureMethod captureMethod = CaptureMethod.RenderToTex)
        {
            // Exactly 1.0 goes through Screen.width so the full-width branch keeps the exact
            // screen height.
            if (widthScale == 1.0f)
                return ToTextureWidth(Screen.width, captureMethod);
            // The cast truncates. For example, 0.3 on a 1081-pixel screen gives 324.
            return ToTextureWidth((int)(Screen.width * widthScale), captureMethod);
        }

        /// <summary>
        /// Makes a screenshot of the current execution frame as a Texture2D called bitmap.
        /// Height will be scaled to preserve aspect ratio.
        /// The size of the screenshot will equal the surrently view screen size.
        /// </summary>
        /// <returns>A Texture2D which has been scaled to the currently view width of the screen</returns>
        public static Texture2D ToTexture(CaptureMethod captureMethod = CaptureMethod.RenderToTex)
        {
            return ToTextureWidth(Screen.width, captureMethod);
        }

        /// <summary>
        /// Makes a screenshot of the current execution frame as a Texture2D called bitmap.
        /// Height will be scaled to preserve aspect ratio.
        /// The size of the screenshot will equal the width parameter.
        /// The blur will be applied using the specified radius parameter and for the specified number of iterations.
        /// </summary>
        /// <returns>A Texture2D with width as specified in the width parameter and blurred using the values specified for
        /// blurRadius and blurIterations</returns>
        /// <param name="width">Width.</param>
        public static Texture2D BlurredToTextureWidth(int width = 200, int blurRadius = 2, int blurIterations = 2, CaptureMethod captureMethod = CaptureMethod.RenderToTex)
        {
            Texture2D result = ToTextureWidth(width, captureMethod);
            if (result != null)
            {
                // The blurred texture replaces the capture as the result.
                result = BlurHelper.Blur(result, blurRadius, blurIterations, true);
            }
            return result;
        }

        /// <summary>
        /// Makes a screenshot of the current execution frame as a Texture2D called bitmap.
        /// The size of the screenshot will equal the surrently view screen size multiplied by the widthScale.
        /// Height will be scaled to preserve aspect ratio.
        /// The blur will be applied using the specified radius parameter and for the specified number of iterations.
        /// </summary>
        /// <returns>A Texture2D which has been scaled as per the widthScale attribute and blurred using the values specified for
        /// blurRadius and blurIterations</returns>
        /// <param name="widthScale">The width scale.</param>
        public static Texture2D BlurredToTextureScale(float widthScale = 1.0f, int blurRadius = 2, int blurIterations = 2, CaptureMethod captureMethod = CaptureMethod.RenderToTex)
        {
            Texture2D result = ToTextureScale(widthScale, captureMethod);
            if (result != null)
            {
                result = BlurHelper.Blur(result, blurRadius, blurIterations, true);
            }
            return result;
        }

        /// <summary>
        /// Makes a screenshot of the current execution frame as a Texture2D called bitmap.
        /// Height will be scaled to preserve aspect ratio.
        /// The size of the screenshot will equal the surrently view screen size.
        /// The blur will be applied using the specified radius parameter and for the specified number of iterations.
        /// </summary>
        /// <returns>A Texture2D which has been scaled to the currently view width of the screen and blurred using the values specified for
        /// blurRadius and blurIterations</returns>
        public static Texture2D BlurredToTexture(int blurRadius = 2, int blurIterations = 2, CaptureMethod captureMethod = CaptureMethod.RenderToTex)
        {
            Texture2D result = ToTexture(captureMethod);
            if (result != null)
            {
                result = BlurHelper.Blur(result, blurRadius, blurIterations, true);
            }
            return result;
        }

        /// <summary>
        /// Makes a screenshot of the current execution frame as a Texture2D called bitmap, which is finally packed inside a Sprite.
        /// Height will be scaled to preserve aspect ratio.
        /// The size of the screenshot will equal the width parameter.
        /// The blur will be applied using the specified radius parameter and for the specified number of iterations.
        /// </summary>
        /// <returns>A Sprite containing a Texture2D with width as specified in the width parameter and blurred using the values specified for
        /// blurRadius and blurIterations</returns>
        /// <param name="width">Width.</param>
        public static Sprite BlurredToSpriteWidth(int width = 200, int blurRadius = 2, int blurIterations = 2, CaptureMethod captureMethod = CaptureMethod.RenderToTex)
        {
            Sprite result = null;
            Texture2D texResult = BlurredToTextureWidth(width, blurRadius, blurIterations, captureMethod);
            if (texResult != null)
            {
                // The sprite spans the whole texture, with a centred pivot and one pixel per world
                // unit.
                result = Sprite.Create(texResult, new Rect(0, 0, texResult.width, texResult.height), new Vector2(0.5f, 0.5f), 1.0f);
            }
            return result;
        }

        /// <summary>
        /// Makes a screenshot of the current execution frame as a Texture2D called bitmap, which is finally packed inside a Sprite.
        /// The size of the screenshot will equal the surrently view screen size multiplied by the widthScale.
        /// Height will be scaled to preserve aspect ratio.
        /// The blur will be applied using the specified radius parameter and for the specified number of iterations.
        /// </summary>
        /// <returns>A Sprite containing a Texture2D which has been sacaled as per the widthScale attribute and blurred using the values specified for
        /// blurRadius and blurIterations</returns>
        /// <param name="widthScale">The width scale.</param>
        public static Sprite BlurredToSpriteScale(float widthScale = 1.0f, int blurRadius = 2, int blurIterations = 2, CaptureMethod captureMethod = CaptureMethod.RenderToTex)
        {
            Sprite result = null;
            Texture2D texResult = BlurredToTextureScale(widthScale, blurRadius, blurIterations, captureMethod);
            if (texResult != null)
            {
                result = Sprite.Create(texResult, new Rect(0, 0, texResult.width, texResult.height), new Vector2(0.5f, 0.5f), 1.0f);
            }
            return result;
        }

        /// <summary>
        /// Makes a screenshot of the current execution frame as a Texture2D called bitmap, which is finally packed inside a Sprite.
        /// Height will be scaled to preserve aspect ratio.
        /// The size of the screenshot will equal the surrently view screen size.
        /// The blur will be applied using the specified radius parameter and for the specified number of iterations.
        /// </summary>
        /// <returns>A Sprite containing a Texture2D with the current width of the screen and blurred using the values specified for
        /// blurRadius and blurIterations</returns>
        public static Sprite BlurredToSprite(int blurRadius = 2, int blurIterations = 2, CaptureMethod captureMethod = CaptureMethod.RenderToTex)
        {
            Sprite result = null;
            Texture2D texResult = BlurredToTexture(blurRadius, blurIterations, captureMethod);
            if (texResult != null)
            {
                result = Sprite.Create(texResult, new Rect(0, 0, texResult.width, texResult.height), new Vector2(0.5f, 0.5f), 1.0f);
            }
            return result;
        }

        /// <summary>
        /// Makes a screenshot of the current execution frame as a Texture2D called bitmap, which is finally packed inside a Sprite.
        /// Height will be scaled to preserve aspect ratio.
        /// The size of the screenshot will equal the width parameter.
        /// </summary>
        /// <returns>A Sprite containing a Texture2D with width as specified in the width parameter</returns>
        /// <param name="width">Width.</param>
        public static Sprite ToSpriteWidth(int width = 200, CaptureMethod captureMethod = CaptureMethod.RenderToTex)
        {
            Sprite result = null;
            Texture2D texResult = ToTextureWidth(width, captureMethod);
            if (texResult != null)
            {
                result = Sprite.Create(texResult, new Rect(0, 0, texResult.width, texResult.height), new Vector2(0.5f, 0.5f), 1.0f);
            }
            return result;
        }

        /// <summary>
        /// Makes a screenshot of the current execution frame as a Texture2D called bitmap, which is finally packed inside a Sprite.
        /// The size of the screenshot will equal the surrently view screen size multiplied by the widthScale.
        /// Height will be scaled to preserve aspect ratio.
        /// </summary>
        /// <returns>A Sprite containing a Texture2D which has been sacaled as per the widthScale attribute</returns>
        /// <param name="widthScale">The width scale.</param>
        public static Sprite ToSpriteScale(float widthScale = 1.0f, CaptureMethod captureMethod = CaptureMethod.RenderToTex)
        {
            Sprite result = null;
            Texture2D texResult = ToTextureScale(widthScale, captureMethod);
            if (texResult != null)
            {
                result = Sprite.Create(texResult, new Rect(0, 0, texResult.width, texResult.height), new Vector2(0.5f, 0.5f), 1.0f);
            }
            return result;
        }

        /// <summary>
        /// Makes a screenshot of the current execution frame as a Texture2D called bitmap, which is finally packed inside a Sprite.
        /// Height will be scaled to preserve aspect ratio.
        /// The size of the screenshot will equal the surrently view screen size.
        /// </summary>
        /// <returns>A Sprite containing a Texture2D with the current width of the screen</returns>
        public static Sprite ToSprite(CaptureMethod captureMethod = CaptureMethod.RenderToTex)
        {
            Sprite result = null;
            Texture2D texResult = ToTexture(captureMethod);
            if (texResult != null)
            {
                result = Sprite.Create(texResult, new Rect(0, 0, texResult.width, texResult.height), new Vector2(0.5f, 0.5f), 1.0f);
            }
            return result;
        }
    }
}
