/*
 * Persistent achievement window toggled with J. Awake collects the text entries under child 0's
 * child 1 in order; entry i shows the saved flag "ach"+i.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AchievementManager : MonoBehaviour
{ 
    /// <summary>
    /// The last instance to wake becomes main and replaces the one kept from an earlier load;
    /// DontDestroyOnLoad keeps it across scene loads.
    /// </summary>
    public static AchievementManager main;

    List<TextMeshProUGUI> buttons;
    public GameObject menu;
    void Awake()
    {
        // The newest instance destroys the earlier one and takes over as main.
        if (main && main != this) Destroy(main.gameObject);
        main = this;
        DontDestroyOnLoad(gameObject);
        buttons = new List<TextMeshProUGUI>();
        foreach (Transform b in transform.GetChild(0).GetChild(1))
        {
            buttons.Add(b.GetComponent<TextMeshProUGUI>());
        }
        UpdateButtons();
        menu.SetActive(false);
    }
    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.J))
        {
            ToggleWindow();
        }
    }
    public void ToggleWindow()
    {
        menu.SetActive(!menu.activeSelf);
        if (menu.activeSelf)
        {
            UpdateButtons();
        }
    }
    public void UpdateButtons()
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            // The saved value plus 0.25 gives the alpha. A missing key reads as 0, giving a faint
            // 0.25; a stored 1 gives 1.25.
            buttons[i].color = new Color(1, 1, 1, PlayerPrefs.GetInt("ach" + i.ToString()) + 0.25f);
        }
    }
}
