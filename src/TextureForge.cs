/*
 * Draws textures into render textures through shader materials and bakes gradients into textures.
 * The static constructor caches shader property IDs and calls MaterialCheck, which builds five
 * materials from the shaders held by TextureForgeSetting's singleton instance; each public blit
 * calls it again first. The materials are shared static state, so every call sets their inputs
 * right before Graphics.Blit and later calls overwrite them. Gradient helpers sample colours into
 * float textures and copy them to render textures the caller then owns.
 */
using UnityEngine;
using Magic;

public static class TextureForge
{
    /// <summary>
    /// Keeps sampled gradient colours unquantised at 32 bits per channel.
    /// </summary>
    const TextureFormat cGradiantFormat = TextureFormat.RGBAFloat;

    public static Material blend2TexturesMat;
    public static Material blend2TexturesAlphaMat;
    public static Material multiplyTextureMat;
    public static Material add2TexturesMat;
    public static Material blendTextureWithColor;

    /// <summary>
    /// Property IDs are resolved once, so each Set call skips a string lookup.
    /// </summary>
    private static readonly int MultiplyID;
    private static readonly int TextureA_ID;
    private static readonly int TextureB_ID;
    private static readonly int BlendAmountID;
    private static readonly int ColorID;

    static TextureForge()
    {
        MultiplyID = Shader.PropertyToID("_Multiply");
        TextureA_ID = Shader.PropertyToID("_TextureA");
        TextureB_ID = Shader.PropertyToID("_TextureB");
        BlendAmountID = Shader.PropertyToID("_BlendAmount");
        ColorID = Shader.PropertyToID("_Color");

        MaterialCheck();
    }

    private static void MaterialCheck()
    {
        // Only blend2TexturesMat is tested, so all five materials are rebuilt whenever it is null,
        // including after it has been destroyed.
        if(blend2TexturesMat != null) { return; }        

        blend2TexturesMat = new Material(SingletonScriptableObject<Magic.Visual.TextureForgeSetting>.Instance.blend2Textures);
        blend2TexturesAlphaMat = new Material(SingletonScriptableObject<Magic.Visual.TextureForgeSetting>.Instance.blend2TexturesAlphaShader);
        multiplyTextureMat = new Material(SingletonScriptableObject<Magic.Visual.TextureForgeSetting>.Instance.multiplyTextureShader);
        add2TexturesMat = new Material(SingletonScriptableObject<Magic.Visual.TextureForgeSetting>.Instance.add2TexturesShader);
        blendTextureWithColor = new Material(SingletonScriptableObject<Magic.Visual.TextureForgeSetting>.Instance.BlendTextureWithColor);
    }

    public static void BlendTextureWithColor(Texture texture, Color color, RenderTexture targetRT)
    {
        MaterialCheck();

        blendTextureWithColor.SetTexture(TextureA_ID, texture);
        blendTextureWithColor.SetColor(ColorID, color);

        targetRT.MarkRestoreExpected(); // fixMetal

        // The source is null, so the shader reads only the _TextureA and _Color set above.
        Graphics.Blit(null, targetRT, blendTextureWithColor);
    }

    public static void BlendTextures(Texture textureA, Texture textureB, float amount, RenderTexture targetRenderTexture)
    {
        MaterialCheck();

        blend2TexturesMat.SetTexture(TextureA_ID, textureA);
        blend2TexturesMat.SetTexture(TextureB_ID, textureB);

        blend2TexturesMat.SetFloat(BlendAmountID, amount);

        targetRenderTexture.MarkRestoreExpected();

        Graphics.Blit(null, targetRenderTexture, blend2TexturesMat);
    }

    /// <summary>
    /// Chosen over the Texture overload whenever both inputs are typed as RenderTexture.
    /// </summary>
    public static void BlendTextures(RenderTexture textureA, RenderTexture textureB, float amount, RenderTexture targetRenderTexture)
    {
        MaterialCheck();

        blend2TexturesMat.SetTexture(TextureA_ID, textureA);
        blend2TexturesMat.SetTexture(TextureB_ID, textureB);

        blend2TexturesMat.SetFloat(BlendAmountID, amount);

        Graphics.Blit(null, targetRenderTexture, blend2TexturesMat);
    }

    public static void BlendTexturesAlpha(RenderTexture textureA, RenderTexture textureB, RenderTexture targetRenderTexture)
    {
        MaterialCheck();

        blend2TexturesAlphaMat.SetTexture(TextureA_ID, textureA);
        blend2TexturesAlphaMat.SetTexture(TextureB_ID, textureB);

        Graphics.Blit(null, targetRenderTexture, blend2TexturesAlphaMat);
    }

    public static void BlendTexturesAlpha(Texture textureA, Texture textureB, RenderTexture targetRenderTexture)
    {
        MaterialCheck();

        blend2TexturesAlphaMat.SetTexture(TextureA_ID, textureA);
        blend2TexturesAlphaMat.SetTexture(TextureB_ID, textureB);

        Graphics.Blit(null, targetRenderTexture, blend2TexturesAlphaMat);
    }

    public static void AddTextures(RenderTexture textureA, RenderTexture textureB, RenderTexture targetRenderTexture)
    {
        MaterialCheck();

        add2TexturesMat.SetTexture(TextureA_ID, textureA);
        add2TexturesMat.SetTexture(TextureB_ID, textureB);

        Graphics.Blit(null, targetRenderTexture, add2TexturesMat);
    }

    public static void MultiplyTexture(RenderTexture source, RenderTexture target, float multiply)
    {
        MaterialCheck();

        multiplyTextureMat.SetFloat(MultiplyID, multiply);

        target.MarkRestoreExpected();

        // Here source is the Blit main texture and _Multiply is the factor.
        Graphics.Blit(source, target, multiplyTextureMat);
    }

    public static Texture2D GetTexture1DFromGradient(Gradient gradient, int resolution)
    {
        // Samples start at 0 and step by 1/resolution, so the last one falls at
        // (resolution-1)/resolution, never 1: resolution 4 samples 0, 0.25, 0.5 and 0.75.
        var step = 1f / resolution;
        var tex = new Texture2D(resolution, 1, cGradiantFormat, false)
        { 
           filterMode = FilterMode.Bilinear,
           wrapMode = TextureWrapMode.Clamp,
        };

        var colors = new Color[resolution];

        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = gradient.Evaluate(i * step);
        }

        tex.SetPixels(colors);
        tex.Apply();

        return tex;
    }

    /// <summary>
    /// The intermediate Texture2D is destroyed once copied.
    /// </summary>
    public static RenderTexture GetGradientRenderTexture(Gradient gradient, int resolution = 256, string name = "")
    {
        Texture2D baseTex = GetTexture1DFromGradient(gradient, resolution);

        // One texel high with no depth buffer; the caller owns and must release the result.
        var renderTexture = new RenderTexture(resolution, 1, 0, RenderTextureFormat.ARGBFloat)
        {
            name = name,
        };

        renderTexture.Create();
        Graphics.Blit(baseTex, renderTexture);
        Object.DestroyImmediate(baseTex);
        return renderTexture;
    }

    /// <summary>
    /// Update gradient render texture size colors will receive
    /// </summary>
    public static void UpdateGradientRenderTexture(Gradient gradient, RenderTexture renderTexture, int resolution = 256)
    {
        // Blit stretches to the target's size, so resolution sets the number of samples, not the
        // output width.
        Texture2D baseTex = GetTexture1DFromGradient(gradient, resolution);
        Graphics.Blit(baseTex, renderTexture);
        Object.DestroyImmediate(baseTex);
    }

    /// <summary>
    /// The texture is one column per gradient and resolution rows high: row i holds each gradient
    /// evaluated at i / resolution.
    /// </summary>
    public static Texture2D GetTexture2DFromMutipleGradients(Gradient[] gradient, int resolution)
    {
        var step = 1f / resolution;
        var tex = new Texture2D(gradient.Length, resolution, cGradiantFormat, false)
        {
            filterMode = FilterMode.Bilinear,
            wrapMode = TextureWrapMode.Clamp,
        };

        // SetPixels fills left to right, bottom row first, so row i, column j sits at i *
        // gradient.Length + j: with 3 gradients, row 1 starts at index 3.
        var colors = new Color[resolution * gradient.Length];
        var colorIndex = 0;

        for (int i = 0; i < resolution; i++)
        {
            for (int j = 0; j < gradient.Length; j++)
            {
                colors[colorIndex++] = gradient[j].Evaluate(i * step);
            }
        }

        tex.SetPixels(colors);
        tex.Apply();

        return tex;
    }

    public static RenderTexture DuplicateRenderTexture(RenderTexture renderTexture)
    {
        // The same descriptor gives the same size and format; Blit then copies the pixels, and the
        // caller owns the copy.
        var newRt = new RenderTexture(renderTexture.descriptor);
        Graphics.Blit(renderTexture, newRt);
        return newRt;
    }
}
