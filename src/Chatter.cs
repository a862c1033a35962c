/*
 * Shows short speech lines above an AI body as screen-space text. The first instance creates a
 * shared overlay canvas, and each instance places its own text object there, keeps it above the
 * body in LateUpdate and destroys it along with itself. Render-time checks pick reload, spot and
 * idle alert lines, while death and dismemberment fire their own. Say lets a line replace the
 * current one only with a higher priority or once the current line has expired.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Chatter : MonoBehaviour
{
    public string[] alertLines;
    public string[] spotLines;
    public string[] reloadLines;
    public string[] allyDeathLines;
    public string[] deathLines;
    public string[] ouchLines;

    int curPriority;
    float curShowTime;
    float talkTime = 5f;
    TextMeshProUGUI text;
    public float textHeight;
    public GameObject TextPrefab;
    /// <summary>
    /// Shared by every Chatter; built on the first Start, with a CanvasResFix so text scales with
    /// resolution.
    /// </summary>
    public static Canvas textCanvas;

    BodyScript body;
    AIScript ai;

    void Start()
    {
        if (!textCanvas)
        {
            textCanvas = new GameObject("TalkerCanvas", typeof(Canvas)).GetComponent<Canvas>();
            textCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            textCanvas.gameObject.AddComponent<CanvasScaler>();
            textCanvas.gameObject.AddComponent<GraphicRaycaster>();
            textCanvas.gameObject.AddComponent<CanvasResFix>();
        }
        body = GetComponentInParent<BodyScript>();
        ai = GetComponentInParent<AIScript>();
        body.OnDeath.AddListener(Died);

        var textGM = Instantiate(TextPrefab, textCanvas.transform);
        text = textGM.GetComponent<TextMeshProUGUI>();
        text.text = "";
    }

    public Vector3 roundToPixels(Vector3 pos)
    {
        // Snaps to a 1/28 grid and drops z: x = 1.02 gives round(28.56) / 28 = 29/28 ≈ 1.036.
        return new Vector3(Mathf.Round(pos.x * 28) / 28f, Mathf.Round(pos.y * 28) / 28f, 0);
    }

    void LateUpdate()
    {
        text.rectTransform.position = Camera.main.WorldToScreenPoint(transform.position + Vector3.up * textHeight);
        curShowTime -= Time.deltaTime;
        if (curShowTime <= 0)
        {
            text.text = "";
        }
    }
    /// <summary>
    /// Unity calls this for each camera rendering the object, so lines are chosen only while the
    /// body is in view.
    /// </summary>
    private void OnWillRenderObject()
    {
        if(body.isAlive)
        {
            if (body.stamina > 0)
            {
                // Losing the target re-arms the spot line for the next sighting.
                if (!ai.targetBody)
                {
                    saidSpotLine = false;
                }
                if (body.weapon.isReloading)
                {
                    Say(reloadLines[Random.Range(0, reloadLines.Length)], 8, 3);
                }
                else
                {
                    if (ai.timeSinceLastSeen < 1 && ai.timeSinceFirstSaw < 1 && !saidSpotLine)
                    {
                        Say(spotLines[Random.Range(0, spotLines.Length)], 5, 2.5f);
                        saidSpotLine = true;
                    }
                    else
                    {
                        if (ai.alerted && !ai.isFighting && !ai.followPlayer)
                        {
                            // While alert but neither fighting nor following the player, an idle
                            // line comes every 5 to 10 s.
                            talkTime -= Time.deltaTime;
                            if (talkTime < 0)
                            {
                                talkTime = Random.Range(5f, 10f);
                                Say(alertLines[Random.Range(0, alertLines.Length)], 2, 4f);
                            }
                        }
                    }
                }
            }
        }
    }

    public void Dismembered()
    {
        if (body.isAlive)
        {
            Say(ouchLines[Random.Range(0, ouchLines.Length)], 2000, 1.5f);
        }
    }

    public void AllyDied()
    {
        if (body.isAlive && body.stamina > 0)
        {
            if (ai.isFighting && !ai.followPlayer)
            {
                Say(allyDeathLines[Random.Range(0, allyDeathLines.Length)], 15, 2.5f);
            }
        }
    }

    public void Died()
    {
        // Runs only if the head is attached and timeSinceFirstSaw exceeds 0.5 s. Then each
        // Body-tagged collider within 20 units on the Default layer that has a Chatter child gets
        // AllyDied.
        if(!body.deHeaded && ai.timeSinceFirstSaw > 0.5f)
        {
            Say(deathLines[Random.Range(0, deathLines.Length)], 999, 3);
            foreach (Collider2D collider in Physics2D.OverlapCircleAll(transform.position, 20, LayerMask.GetMask("Default")))
            {
                if (collider.tag == "Body" && collider.GetComponentInChildren<Chatter>())
                {
                    collider.GetComponentInChildren<Chatter>().AllyDied();
                }
            }
        }
    }

    bool saidSpotLine;
    /// <summary>
    /// Priorities are alert 2, spot 5, reload 8, ally death 15, death 999 and dismemberment 2000.
    /// During a 3 s reload line (8), a spot line (5) is dropped. After the reload line expires any
    /// line shows, because a negative curShowTime bypasses the priority test.
    /// </summary>
    public void Say(string line, int prior, float time)
    {
        if (prior > curPriority || curShowTime < 0)
        {
            text.text = line;
            curShowTime = time;
            curPriority = prior;
        }
    }

    private void OnDestroy()
    {
        if (text)
        {
            Destroy(text.gameObject);
        }
    }
}
