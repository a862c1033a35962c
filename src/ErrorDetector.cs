/*
 * Keeps one persistent instance that listens to every Unity log message and, on an error, assert
 * or exception, shows an overlay with the message and stack trace, a random flavor line and a
 * random sound, and freezes time. While the overlay is up, Update keeps time frozen and the cursor
 * visible, C copies the report and semicolon closes it. Close resumes play in the current scene,
 * and Restart reloads it.
 */
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

public class ErrorDetector : MonoBehaviour
{
    public GameObject image;
    public TextMeshProUGUI errorText;
    public TextMeshProUGUI flavorText;
    public string[] flavorTexts;
    private string lastLog;
    public static ErrorDetector main;
    public AudioClip[] errorSounds;
    void Awake()
    {
        // The first instance subscribes to the log callback and survives scene loads. Later copies
        // destroy themselves, so the handler is registered once.
        if (!main)
        {
            Application.logMessageReceived += HandleLog;
            main = this;
            DontDestroyOnLoad(gameObject);
        } else
        {
            Destroy(gameObject);
        }
    }

    public void Close()
    {
        image.SetActive(false);
        Time.timeScale = 1;
        if (GameManager.main)
        {
            // GameManager.main can be absent, so pausing is only cleared when it exists.
            GameManager.main.paused = false;
        }
    }

    public void Restart()
    {
        Time.timeScale = 1;
        image.SetActive(false);
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void CopyToClipboard()
    {
        GUIUtility.systemCopyBuffer = errorText.text;
    }

    void Update()
    {
        if (image.activeSelf)
        {
            // Reapplied every frame while the panel shows, so time stays stopped until Close or
            // Restart sets it back to 1.
            Time.timeScale = 0;
            Cursor.visible = true;
            if (Input.GetKeyDown(KeyCode.C))
            {
                CopyToClipboard();
            }
            if (Input.GetKeyDown(KeyCode.Semicolon))
            {
                Close();
            }
        }
    }

    void HandleLog(string logString, string stackTrace, LogType type)
    {
        // Passes only Error, Assert and Exception types. It also needs the panel to be hidden, the
        // text to differ from the last report, and one specific seek-position message to be
        // absent. The lastLog check keeps a repeat of the same error from reopening the panel
        // after Close.
        if (!logString.Contains("Error executing result (An invalid seek position was passed to this function. )") && !image.activeSelf && type != LogType.Warning && type != LogType.Log && lastLog != logString + "\n\n" + stackTrace)
        {
            image.SetActive(true);
            Time.timeScale = 0;
            errorText.text = logString + "\n\n" + stackTrace;
            lastLog = errorText.text;
            // flavorTexts and errorSounds must be non-empty, since the integer Random.Range
            // returns 0 for an empty range and index 0 then throws.
            flavorText.text = flavorTexts[Random.Range(0, flavorTexts.Length)];
            GetComponent<AudioSource>().clip = errorSounds[Random.Range(0, errorSounds.Length)];
            GetComponent<AudioSource>().Play();
        }
    }
}
