/*
 * While a collider stays inside this trigger, sets forcedOxyLoss to 30 on its body, or on the body
 * owning a critical limb.
 */
using UnityEngine;

public class OxygenlessArea : MonoBehaviour
{
	private void OnTriggerStay2D(Collider2D collision)
	{
		BodyScript bodyScript;
		if (collision.TryGetComponent<BodyScript>(out bodyScript))
		{
			bodyScript.forcedOxyLoss = 30;
		}
		LimbScript limbScript;
		if (collision.TryGetComponent<LimbScript>(out limbScript) && limbScript.isCritical)
		{
			limbScript.body.forcedOxyLoss = 30;
		}
	}
}
