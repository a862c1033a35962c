/*
 * Loads a mission's scene by list index, but only if the index is in range and the saved progress
 * is at least that mission's progressReq; otherwise the call does nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MissionSelect : MonoBehaviour
{
    public List<Mission> missions;

    public static MissionSelect main;

    private void Awake()
    {
        main = this;
    }

    public void TryLoadMission(int index)
    {
        if (index < missions.Count)
        {
            if (missions[index].progressReq <= PlayerPrefs.GetInt("progress"))
            {
                SceneLoader.main.LoadScene(missions[index].sceneName);
            }
        }
    }
}
