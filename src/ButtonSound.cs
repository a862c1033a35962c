/*
 * Plays a UI sound for a Button, Toggle or Slider on the same object. Clicks always sound, while
 * toggle and slider changes share a cooldown. The cooldown starts at 0.5 s, so such changes are
 * silent for the first half second.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonSound : MonoBehaviour
{
    public AudioClip sound;
    void Update()
    {
        cooldown -= Time.deltaTime;
    }
    void Start()
    {
        if (GetComponent<Button>())
        {
            GetComponent<Button>().onClick.AddListener(DoSound);
        }

        if (GetComponent<Toggle>())
        {
            GetComponent<Toggle>().onValueChanged.AddListener(DoSoundBool);
        }

        if (GetComponent<Slider>())
        {
            GetComponent<Slider>().onValueChanged.AddListener(DoSoundFloat);
        }
    }

    float cooldown = 0.5f;
    public void DoSound()
    {
        Sound.Play(sound, Vector2.zero, true, false);
    }

    public void DoSoundBool(bool yes)
    {
        if(cooldown < 0)
        {
            cooldown = 0.05f;
            Sound.Play(sound, Vector2.zero, true, false);
        }
    }

    public void DoSoundFloat(float yes)
    {
        if (cooldown < 0)
        {
            Sound.Play(sound, Vector2.zero, true, false);
            // While a slider is dragged, the sound plays at most once per 0.07 s.
            cooldown = 0.07f;
        }
    }
}
