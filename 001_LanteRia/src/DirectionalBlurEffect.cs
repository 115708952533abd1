/*
 * A camera image effect that blurs each frame along blurDirection using a material built from
 * blurShader. It relies on the Standard Assets PostEffectsBase helpers. When the shader or the
 * platform isn't supported, the frame is copied through unchanged.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("Image Effects/Custom Image Effects/Directional Blur Effect")]
public class DirectionalBlurEffect : PostEffectsBase
{
    //used for blend I guess...
    public float colorIntensity = 1f;
    public Color blurColor;
    public float blurWidth;
    public Vector2 blurDirection = new Vector2(0f, 0f);

    //source of the render pass
    public RenderTexture source;
    public Shader blurShader;
    private Material blurMaterial;

    protected void Start()
    {
        if (!SystemInfo.supportsImageEffects)
        {
            enabled = false;
            return;
        }
    }

    public override bool CheckResources()
    {
        // CheckShaderAndCreateMaterial returns blurMaterial as is when it already uses a supported
        // blurShader, so calling this every frame does not rebuild it.
        blurMaterial = CheckShaderAndCreateMaterial(blurShader, blurMaterial);
        if (!isSupported)
        {
            ReportAutoDisable();
        }
        return isSupported;
    }

    void OnRenderImage(RenderTexture src, RenderTexture dest)
    {

        source = src;

        //setup direction
        Vector4 direction = new Vector4(blurDirection.x, blurDirection.y, 0, 0);

        //check resources HAHA
        if (CheckResources() == false)
        {
            Graphics.Blit(src, dest);
            return;
        }

        blurMaterial.SetTexture("_MainTex", src);
        blurMaterial.SetTexture("_BaseTex", src);
        // The width is scaled down tenfold, so a blurWidth of 5 reaches the shader as 0.5.
        blurMaterial.SetFloat("_BlurWidth", blurWidth * 0.1f);
        blurMaterial.SetFloat("_Intensity", colorIntensity);
        blurMaterial.SetVector("_BlurDirection", direction);
        blurMaterial.SetColor("_ColorMult", blurColor);
        // With a null target, Blit draws straight to the screen rather than into dest.
        Graphics.Blit(src, null, blurMaterial);

    }
}
