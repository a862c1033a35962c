using UnityEngine;

/// <summary>
/// Screen effects and the game clock around them. The player's HUD writes the targets (vignette,
/// saturation, blur) here. It gives time back: nothing else returns Time.timeScale to 1 after
/// slow motion, a hit stop or the death freeze before a swap.
/// </summary>
public class ScreenFXManager : MonoBehaviour
{
    public static ScreenFXManager main;

    /// <summary>
    /// Real seconds left of a full stop. Time stays frozen while it runs, and CameraFollow adds no
    /// screen blood or cracks meanwhile.
    /// </summary>
    public float fullStopTime;
    public float targetVign;
    public float saturation;
    public float targetBlur;
    public bool doFogBlur;

    private bool waitingForSwap;
    private bool slowmo;
    private bool restoring;
    private float resumeScale = 1f;

    private void Awake()
    {
        main = this;
        // A level starts in normal time, even when the last scene was left frozen or slowed.
        Time.timeScale = 1f;
    }

    /// <summary>
    /// A kill on screen freezes the game for a moment.
    /// </summary>
    public void OnKill(bool onscreen)
    {
        // No stop while time is already frozen (death freeze, error overlay) or stopping.
        if (onscreen && Time.timeScale > 0f && fullStopTime <= 0f && !waitingForSwap)
        {
            resumeScale = Time.timeScale;
            Time.timeScale = 0f;
            fullStopTime = 0.08f;
        }
    }

    public void StartSlowmo()
    {
        slowmo = true;
        restoring = false;
    }

    /// <summary>
    /// Called when the player dies with swaps left, after GameManager.CoolDeathEffect has stopped
    /// time. Time stays stopped until Swap.
    /// </summary>
    public void PreSwap()
    {
        waitingForSwap = true;
        slowmo = false;
        restoring = false;
    }

    /// <summary>
    /// The player took over another body: time eases back to normal (so the white death copies
    /// fade).
    /// </summary>
    public void Swap()
    {
        waitingForSwap = false;
        if (Time.timeScale < 1f)
        {
            restoring = true;
        }
    }

    /// <summary>
    /// The final death: no swaps are left, so nothing waits for a swap.
    /// </summary>
    public void PlayerDeath()
    {
        waitingForSwap = false;
    }

    private void Update()
    {
        float dt = Time.unscaledDeltaTime;
        if (fullStopTime > 0f)
        {
            fullStopTime -= dt;
            if (fullStopTime > 0f)
            {
                return;
            }
            if (!waitingForSwap && Time.timeScale == 0f)
            {
                // Back to the speed the stop interrupted: slow motion still running stays slow,
                // anything else eases on to 1 below.
                Time.timeScale = resumeScale;
                restoring = resumeScale < 1f;
            }
            resumeScale = 1f;
        }
        if (waitingForSwap)
        {
            return;
        }
        bool playerSlowmo = PlayerScript.player && PlayerScript.player.inSlowmo;
        if (slowmo && !playerSlowmo)
        {
            // Slow motion ended (key, empty bar or knocked out); PlayerScript leaves timeScale at
            // its slowed value.
            slowmo = false;
            restoring = true;
        }
        if (restoring && !playerSlowmo)
        {
            Time.timeScale = Mathf.Min(Time.timeScale + dt * 2f, 1f);
            restoring = Time.timeScale < 1f;
        }
        // The mixer pitch follows timeScale (MainMenuManager resets it the same way). A full stop
        // leaves the pitch alone, so the death sounds still play during the freeze.
        if (Time.timeScale > 0f && ResourceManager.main && ResourceManager.main.mixer && ResourceManager.main.mixer.audioMixer)
        {
            ResourceManager.main.mixer.audioMixer.SetFloat("Pitch", Time.timeScale);
        }
    }
}
