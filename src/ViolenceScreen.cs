/*
 * Fades a black overlay out. After any key press it fades back in at the same rate and loads
 * LevelSelect once fully black.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ViolenceScreen : MonoBehaviour
{
    bool clicked;
    public Image img;
    float fade = 1;

    void Update()
    {
        if (Input.anyKeyDown)
        {
            clicked = true;
        }

        if (clicked)
        {
            fade += Time.deltaTime * 1.5f;
        }
        else
        {
            fade -= Time.deltaTime * 1.5f;
        }

        // Clamped to 0..1, so from clear it takes about 0.67 seconds to reach 1.
        fade = Mathf.Clamp01(fade);

        if(clicked && fade >= 1)
        {
            SceneManager.LoadScene("LevelSelect");
        }

        img.color = new Color(0, 0, 0, fade);
    }
}
