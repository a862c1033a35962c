/*
 * Sets the CanvasScaler to scale against a 1920×1080 reference, weighted equally by width and
 * height. The setup is reapplied whenever the screen height changes; width changes alone do not
 * trigger it.
 */
using UnityEngine;

public class CanvasResFix : MonoBehaviour
{
    float height;
    void Start()
    {
        UpdateScale();
    }

    public void UpdateScale()
    {
        height = Screen.height;
        GetComponent<UnityEngine.UI.CanvasScaler>().uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
        GetComponent<UnityEngine.UI.CanvasScaler>().screenMatchMode = UnityEngine.UI.CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
        GetComponent<UnityEngine.UI.CanvasScaler>().referenceResolution = new Vector2(1920, 1080);
        GetComponent<UnityEngine.UI.CanvasScaler>().matchWidthOrHeight = 0.5f;
        if (Screen.height < 1080)
        {
            // Below 1080 pixels the reference shrinks less than the screen: at 720, Lerp(0.667, 1,
            // 0.8) ≈ 0.933 gives 1792×1008, so the UI ends up larger than plain scaling would make
            // it.
            GetComponent<UnityEngine.UI.CanvasScaler>().referenceResolution = new Vector2(1920, 1080) * Mathf.Lerp(Screen.height / 1080f, 1, 0.8f);
        }
    }

    void Update()
    {
        if (Screen.height != height)
        {
            UpdateScale();
        }
    }
}
