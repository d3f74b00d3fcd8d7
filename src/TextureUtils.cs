/*
 * Captures camera output into textures and files. TakeScreenshot supersamples: it renders at a
 * multiple of the requested size, reads that into a texture, then blits it down to the requested
 * size, releasing each temporary render texture once its pixels are read. SavePictureToFile
 * renders once at the requested size and writes JPEG bytes to disk. Both use the format chosen by
 * GetBestSupportedScreenshotRenderTextureFormat.
 */
using UnityEngine;

using System;

using EB;
using Debug = EB.Debug;

public static class TextureUtils
{
    private static RenderTextureFormat GetBestSupportedScreenshotRenderTextureFormat()
    {
        // select variants to try in priority order.
        RenderTextureFormat[] variants =
        {
            RenderTextureFormat.ARGB32,
            RenderTextureFormat.ARGB4444,
            RenderTextureFormat.RGB565,
            RenderTextureFormat.ARGBHalf
        };
        foreach (var rtf in variants)
        {
            if (SystemInfo.SupportsRenderTextureFormat(rtf))
                return rtf;
        }
        // not found
        return RenderTextureFormat.Default;
    }

    /// <summary>
    /// With the default multipliers, a 512x256 request renders at 1024x512 with a 24-bit depth
    /// buffer and is blitted down to 512x256 through a target with no depth buffer. Multipliers of
    /// 1 skip the supersampling. The returned Texture2D is not destroyed here.
    /// </summary>
    public static Texture2D TakeScreenshot(Camera cam, int width, int height, int MSAAWidthMulti=2, int MSAAHeightMulti=2)
    {
        int MSAAwidth = width * MSAAWidthMulti;
        int MSAAheight = height * MSAAHeightMulti;
        RenderTextureFormat targetFormat = GetBestSupportedScreenshotRenderTextureFormat();
        RenderTexture renderTexture = RenderTexture.GetTemporary(MSAAwidth, MSAAheight, 24, targetFormat);

        cam.targetTexture = renderTexture;
        cam.Render();
        // The camera target is reset right after rendering so the camera draws to its normal
        // output again.
        cam.targetTexture = null;

        Texture2D msaaTexture = EB.TextureUtils.FromRenderTexture(renderTexture, false, true);
        msaaTexture.filterMode = FilterMode.Bilinear;
        msaaTexture.wrapMode = TextureWrapMode.Clamp;
        RenderTexture.ReleaseTemporary(renderTexture);

        RenderTexture scaleRenderTexture = RenderTexture.GetTemporary(width, height, 0, targetFormat);
        Graphics.Blit(msaaTexture, scaleRenderTexture);
        // The large intermediate texture is destroyed as soon as the blit has copied it.
        UnityEngine.Object.Destroy(msaaTexture);

        Texture2D result = EB.TextureUtils.FromRenderTexture(scaleRenderTexture, false, true);
        result.filterMode = FilterMode.Bilinear;
        result.wrapMode = TextureWrapMode.Clamp;

        RenderTexture.ReleaseTemporary(scaleRenderTexture);

        return result;
    }

    public static bool SavePictureToFile(Camera cam, int width, int height, string fileName, EB.Action<string> callback)
    {
        try
        {
            RenderTexture renderTexture = RenderTexture.GetTemporary(width, height, 24, GetBestSupportedScreenshotRenderTextureFormat());
            cam.targetTexture = renderTexture;
            cam.Render();
            cam.targetTexture = null;

            byte[] image = EB.TextureUtils.ToJPG(renderTexture, 100);
            RenderTexture.ReleaseTemporary(renderTexture);
            Debug.LogWarning("image != null? " + (image != null));
            // Returns true only when encoding produced bytes and NGUITools.Save succeeds. Any
            // exception while rendering or encoding is caught and returns false.
            return image != null && NGUITools.Save(fileName, image);
        }
        catch
        {
            Debug.LogError("RenderPicture failed!");
            return false;
        }
    }
    public static Coroutine RenderProfilePicture(Camera cam, string category, EB.Action<string> callback)
    {
        return null;
    }
}
