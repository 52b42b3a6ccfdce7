/*
 * Tints a shared material's ambient colour to match the webcam image behind the gun. Each frame it
 * casts a ray from the gun along the VR camera's forward direction, and a hit on an object tagged
 * "back" averages four webcam pixels around the hit's texture coordinate into targetColor. The
 * material's _AmbientColor then eases toward that colour plus 0.2 grey, so when the ray misses it
 * keeps fading toward the last sampled colour.
 */
using UnityEngine;

public class GunMaterialController : MonoBehaviour
{
    public Material TargetMaterial;

    Color targetColor;

    public float lerpColorSpeed;

    Transform VRCamT;

    void Update()
    {       
        Vector3 forwardDir = WeaponController.Instance.VrCamTransform.forward.normalized;
        
        RaycastHit hit;

        if (Physics.Raycast(transform.position, forwardDir, out hit, 10000f, layerMask))
        {
            GameObject hitObject = hit.collider.gameObject;

            if (hitObject.tag == "back")
            {
                WebCamTexture webCamTexture = WebCam.Instance.WebCTexture;

                if(webCamTexture == null)
                {
                    return;
                }

                // The four samples sit sampleDistance above, below, right and left of the hit in
                // UV space, scaled to pixels; e.g. UV (0.5, 0.5) with sampleDistance 0.01 on a
                // 640x480 feed reads (320,244), (320,235), (326,240) and (313,240).
                Color c1 = webCamTexture.GetPixel((int)(hit.textureCoord.x * webCamTexture.width), (int)((hit.textureCoord.y + sampleDistance) * webCamTexture.height));
                Color c2 = webCamTexture.GetPixel((int)(hit.textureCoord.x * webCamTexture.width), (int)((hit.textureCoord.y - sampleDistance) * webCamTexture.height));
                Color c3 = webCamTexture.GetPixel((int)((hit.textureCoord.x + sampleDistance) * webCamTexture.width), (int)(hit.textureCoord.y * webCamTexture.height));
                Color c4 = webCamTexture.GetPixel((int)((hit.textureCoord.x - sampleDistance) * webCamTexture.width), (int)(hit.textureCoord.y * webCamTexture.height));

                targetColor = new Color((c1.r + c2.r + c3.r + c4.r) / 4f, (c1.g + c2.g + c3.g + c4.g) / 4f, (c1.b + c2.b + c3.b + c4.b) / 4f, 1f);
            }
        }

        // lerpColorSpeed is a fraction per frame, not per second: 0.1 closes a tenth of the
        // remaining gap every frame, so the fade speed depends on frame rate.
        TargetMaterial.SetColor("_AmbientColor", Color.Lerp(TargetMaterial.GetColor("_AmbientColor"), targetColor + new Color(0.2f, 0.2f, 0.2f, 1f), lerpColorSpeed));
    }

    public float sampleDistance; 

    /// <summary>
    /// Only bit 10 is set, so the raycast considers colliders on layer 10 only.
    /// </summary>
    int layerMask = 1 << 10;
}
