using UnityEngine;

/// <summary>
/// A clock: every cycleTime seconds it sends targetId to every object tagged "Activateable", as
/// DelayedTrigger does once. It runs from the start; Activate with its id stops it or starts it
/// again from a full cycle. A cycleTime of 0 or less never fires.
/// </summary>
public class TimedTrigger : MonoBehaviour
{
    public float cycleTime;
    public int id;
    public int targetId;

    private float curTime;
    private bool stopped;
    private bool sending;

    private void Update()
    {
        if (stopped || cycleTime <= 0f)
        {
            return;
        }
        curTime += Time.deltaTime;
        if (curTime < cycleTime)
        {
            return;
        }
        curTime -= cycleTime;
        // An Activateable clock receives its own message too; sending keeps a targetId equal to
        // its own id from switching it off.
        sending = true;
        foreach (GameObject g in GameObject.FindGameObjectsWithTag("Activateable"))
        {
            g.SendMessage("Activate", targetId, SendMessageOptions.DontRequireReceiver);
        }
        sending = false;
    }

    public void Activate(int idd)
    {
        if (idd != id || sending)
        {
            return;
        }
        stopped = !stopped;
        curTime = 0f;
    }
}
