using UnityEngine;

public class TextureScaler
{
    /// <summary>
    /// ReadPixels copies from the active render target, so _gpu_scale must run first; that target is
    /// destroyed and unbound after the read. src's filter mode is changed as a side effect.
    /// </summary>
    public static Texture2D scaled(Texture2D src, int width, int height, FilterMode mode = FilterMode.Trilinear)
    {
        Rect texR = new Rect(0, 0, width, height);
        _gpu_scale(src, width, height, mode);

        Texture2D result = new Texture2D(width, height, TextureFormat.ARGB32, true);
        result.Resize(width, height);

        result.ReadPixels(texR, 0, 0, true);
        result.Apply(true);
        Object.Destroy(RenderTexture.active);
        RenderTexture.active = null;
        return result;
    }

    public static void scale(Texture2D tex, int width, int height, FilterMode mode = FilterMode.Trilinear)
    {
        Rect texR = new Rect(0, 0, width, height);
        _gpu_scale(tex, width, height, mode);
        tex.Resize(width, height);
        tex.ReadPixels(texR, 0, 0, true);
        tex.Apply(true);
        Object.Destroy(RenderTexture.active);
        RenderTexture.active = null;
    }

    private static void _gpu_scale(Texture2D src, int width, int height, FilterMode fmode)
    {
        src.filterMode = fmode;
        src.Apply(true);
        Graphics.SetRenderTarget(new RenderTexture(width, height, 32));
        // This maps the unit rectangle to the whole target with y flipped, so DrawTexture fills it
        // edge to edge.
        GL.LoadPixelMatrix(0, 1, 1, 0);
        GL.Clear(true, true, new Color(0f, 0f, 0f, 0f));
        Graphics.DrawTexture(new Rect(0f, 0f, 1f, 1f), src);
    }
}
