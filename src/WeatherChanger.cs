/*
 * When Activate gets its own id, it sets the global rain, snow or fog intensity (type 0, 1, 2) to
 * value and refreshes it.
 */
using UnityEngine;

public class WeatherChanger : MonoBehaviour
{
	public int id;
	public int type;
	public float value;	
	public void Activate(int idd)
	{
		if(idd == id)
		{
			switch (type)
			{
				case 0:
					GameManager.main.rainIntensity = value;
					GameManager.main.UpdateRain();
					break;
				case 1:
					GameManager.main.snowIntensity = value;
					GameManager.main.UpdateSnow();
					break;
				case 2:
					GameManager.main.fogIntensity = value;
					GameManager.main.UpdateFog();
					break;
			}
		}
	}
}
