/*
 * Opens a fixed web invite page through Application.OpenURL when a UI button calls ButtonPressed.
 */
using UnityEngine;

public class DiscordButton : MonoBehaviour
{
  public void ButtonPressed() => Application.OpenURL("https://discord.gg/EXAMPLE_INVITE");
}
