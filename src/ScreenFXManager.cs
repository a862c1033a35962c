using UnityEngine;

/// <summary>
/// Screen effects and the game clock around them. The player's HUD writes the targets (vignette,
/// saturation, blur); this manager adds kill, slow motion and death effects on top and holds the
/// values the camera's volume would show. It also gives time back: nothing else returns
/// Time.timeScale to 1 after slow motion, a hit stop or the death freeze before a swap.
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

    // What the volume shows: vignette intensity 0..1 and saturation -100..100 (0 is unchanged).
    private float vignette;
    private float shownSaturation;
    // A short pulse from kills, slow motion and swaps, fading in real time.
    private float kick;
    // 0 alive, 0.5 dead and choosing a body to swap into, 1 after the final death.
    private float deathLook;
    private float shownDeathLook;
    private bool waitingForSwap;
    private bool slowmo;
    private bool restoring;
    private float resumeScale = 1f;

    private const float killStopTime = 0.08f;
    private const float timeReturnSpeed = 2f;

    private void Awake()
    {
        main = this;
        // A level starts in normal time, even when the last scene was left frozen or slowed.
        Time.timeScale = 1f;
    }

    /// <summary>
    /// A kill on screen freezes the game for a moment and pulses the vignette; one off screen only
    /// pulses it.
    /// </summary>
    public void OnKill(bool onscreen)
    {
        kick = Mathf.Max(kick, onscreen ? 1f : 0.5f);
        // No stop while time is already frozen (death freeze, error overlay) or stopping.
        if (onscreen && Time.timeScale > 0f && fullStopTime <= 0f && !waitingForSwap)
        {
            resumeScale = Time.timeScale;
            Time.timeScale = 0f;
            fullStopTime = killStopTime;
        }
    }

    public void StartSlowmo()
    {
        slowmo = true;
        restoring = false;
        kick = 1f;
    }

    /// <summary>
    /// Called when the player dies with swaps left, after GameManager.CoolDeathEffect has stopped
    /// time. Time stays stopped and the colours half drain until Swap.
    /// </summary>
    public void PreSwap()
    {
        waitingForSwap = true;
        slowmo = false;
        restoring = false;
        deathLook = 0.5f;
    }

    /// <summary>
    /// The player took over another body: time eases back to normal (so the white death copies
    /// fade) and the death look clears.
    /// </summary>
    public void Swap()
    {
        waitingForSwap = false;
        deathLook = 0f;
        kick = 1f;
        if (Time.timeScale < 1f)
        {
            restoring = true;
        }
    }

    /// <summary>
    /// The final death: no swaps are left, so the colours drain fully and the vignette closes.
    /// </summary>
    public void PlayerDeath()
    {
        waitingForSwap = false;
        deathLook = 1f;
    }

    private void Update()
    {
        float dt = Time.unscaledDeltaTime;
        UpdateTime(dt);

        kick = Mathf.Max(kick - dt * 2f, 0f);
        shownDeathLook += Mathf.Clamp(deathLook - shownDeathLook, -dt, dt);
        // The HUD keeps targetVign between 0.45 and 0.9; the pulse and death push past that.
        vignette = Mathf.Lerp(vignette, Mathf.Clamp01(Mathf.Max(targetVign, shownDeathLook) + kick * 0.1f), dt * 8f);
        shownSaturation = Mathf.Lerp(saturation, -100f, shownDeathLook);
    }

    private void UpdateTime(float dt)
    {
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
            Time.timeScale = Mathf.Min(Time.timeScale + dt * timeReturnSpeed, 1f);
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
