/*
 * On Awake, sets orthographic camera sizes from the screen's height-to-width ratio. Screens
 * relatively wider than weightHeight get the fixed camSize on every listed camera, and their
 * UIRoots fit height; taller screens scale only this camera.
 */
using UnityEngine;

public class camSizeCtrl : MonoBehaviour
{
    [SerializeField]
    Camera targetCam;

    [SerializeField]
    UIRoot[] roots;

    [SerializeField]
    Camera[] cam;

    [SerializeField]
    float oriWidthSize = 2;
    [SerializeField]
    float oriHeightSize = 3;

    [SerializeField]
    float oriCamSize = 23;

    [SerializeField]
    float weightHeight = 1.4f;
    [SerializeField]
    float camSize = 23;

    void Awake()
    {
        // This overwrites any targetCam set in the inspector, so this object must have a Camera.
        targetCam = GetComponent<Camera>();
        // For example, 1920x1080 landscape gives a ratio of 0.5625, below 1.4, so this branch is
        // taken.
        if ((float)Screen.height / (float)Screen.width < weightHeight)
        {
            if (roots != null)
            {
                for (int i = 0; i < roots.Length; ++i)
                {
                    if (roots[i] != null)
                    {
                        roots[i].fitHeight = true;
                    }
                }
            }
            if (cam != null)
            {
                for (int i = 0; i < cam.Length; ++i)
                {
                    if (cam[i] != null)
                    {
                        cam[i].orthographicSize = camSize;
                    }
                }
            }

            targetCam.orthographicSize = camSize;
        }
        else
        {
            // The screen ratio is scaled against 3/2 = 1.5. On 1080x1920 portrait: 1.778 / 1.5 ×
            // 23 ≈ 27.3.
            targetCam.orthographicSize =
                ((float)Screen.height / (float)Screen.width) / (oriHeightSize / oriWidthSize)
                * oriCamSize;
        }
    }
}
