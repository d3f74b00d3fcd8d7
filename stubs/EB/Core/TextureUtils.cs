// Replacement for the studio's EB framework: EB.TextureUtils, render-texture read-back and image bytes.
using UnityEngine;

namespace EB
{
    public static partial class TextureUtils
    {
        public static Texture2D FromRenderTexture(RenderTexture source, bool mipmap, bool linear)
        {
            RenderTexture previous = RenderTexture.active;
            RenderTexture.active = source;
            var texture = new Texture2D(source.width, source.height, TextureFormat.RGB24, mipmap);
            texture.ReadPixels(new Rect(0, 0, source.width, source.height), 0, 0);
            texture.Apply();
            RenderTexture.active = previous;
            return texture;
        }

        // The engine stand-in has one image encoder (PNG); its bytes stand for the JPEG.
        public static byte[] ToJPG(Texture texture, int quality)
        {
            Texture2D image = texture as Texture2D ?? FromRenderTexture((RenderTexture)texture, false, false);
            return image.EncodeToPNG();
        }
    }
}
