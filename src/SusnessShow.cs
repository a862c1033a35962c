using TMPro;
using UnityEngine;

/// <summary>
/// Shows how suspicious an enemy is, above its head: a "?" that grows more opaque as
/// AIScript.susness rises, and a red "!" once the enemy is alerted. It sits on the enemy next to
/// its AIScript; a swap into the body removes it together with the AI. The mark is a copy of the
/// level's world-text tip (GameManager.swapTip), not parented to the enemy, so it stays upright
/// and unmirrored when the enemy turns.
/// </summary>
public class SusnessShow : MonoBehaviour
{
    private AIScript ai;
    private TextMeshPro mark;

    private void Start()
    {
        ai = GetComponentInParent<AIScript>();
    }

    private void LateUpdate()
    {
        if (!mark)
        {
            // GameManager.main is only set in its Start, so the mark is made on first need.
            if (!GameManager.main || !GameManager.main.swapTip)
            {
                return;
            }
            mark = Instantiate(GameManager.main.swapTip).GetComponent<TextMeshPro>();
        }
        if (!ai || !ai.body || !ai.body.isAlive)
        {
            mark.text = "";
            return;
        }
        mark.transform.position = ai.body.headTransform.position + Vector3.up * 0.75f;
        if (ai.alerted)
        {
            mark.text = "!";
            mark.color = Color.red;
        }
        else
        {
            mark.text = "?";
            mark.color = new Color(1f, 1f, 1f, ai.susness);
        }
    }

    private void OnDestroy()
    {
        if (mark)
        {
            Destroy(mark.gameObject);
        }
    }
}
