using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("Image Effects/Custom Image Effects/Fake Light Ray Effect")]
public class LightRaysEffect : MonoBehaviour
{
    /// <summary>
    /// Draws light rays over the camera image, aimed at lightPos.
    /// </summary>
    public Material lightRayMat; //set from Editor to LightRayController.shader
    public float colorIntensity = 1f;
    public Color lightRayColor;

    // offsets on the screens so rays point at the origin
    public Vector4 lightPos = new Vector4(0f, 0f, 0f, 0f);
    public float blurWidth = 0.5f;

    //source of the render pass
    public RenderTexture source;

    protected void Start()
    {
        if (!SystemInfo.supportsImageEffects)
        {
            enabled = false;
            return;
        }
    }

    void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        // Draws the rays over this frame's image into the camera's destination.
        source = src;
        DrawRays(dest);
    }

    void DrawRays(RenderTexture dest)
    {
        if (lightRayMat != null)
        {
            //set parameters and pass render textures to display materials and display colour tint etc!
            lightRayMat.SetTexture("_MainTex", source);
            lightRayMat.SetFloat("_BlurWidth", blurWidth);
            lightRayMat.SetFloat("_Intensity", colorIntensity);
            lightRayMat.SetVector("_SunPosition", lightPos);
            lightRayMat.SetColor("_ColorMult", lightRayColor);

            Graphics.Blit(source, dest, lightRayMat);
        }
        else
            Graphics.Blit(source, dest);// If there's no material assigned, the image passes through unchanged.
    }
}
