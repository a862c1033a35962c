using TMPro;
using UnityEngine;

/// <summary>
/// Game events a level can fire through the Activateable ids. action picks the event:
/// 0 finishes the mission (MissionManager.FinishMission: grading, saves, finish music and the
/// camera tour), so an editor level ends by reaching an ActivateZone or button wired to it;
/// 1 shows text above the player, as the swap tip does, for number seconds (0 or less: it stays).
/// Any other action does nothing.
/// </summary>
public class SpecialTrigger : MonoBehaviour
{
    public int id;
    public float number;
    public int action;
    public string text;

    public void Activate(int idd)
    {
        if (idd != id)
        {
            return;
        }
        switch (action)
        {
            case 0:
                MissionManager.main.FinishMission();
                break;
            case 1:
                GameObject tip = Instantiate(GameManager.main.swapTip, PlayerScript.player.bodyScript.transform.position + Vector3.up * 1.75f, Quaternion.identity);
                tip.GetComponent<TextMeshPro>().text = text;
                if (number > 0f)
                {
                    Destroy(tip, number);
                }
                break;
        }
    }
}
