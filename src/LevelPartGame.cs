/*
 * Holds one LevelPart with display text, flags choosing which of its generic fields are shown, and
 * label overrides for them.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
public class LevelPartGame : MonoBehaviour
{
    public LevelPart part;
    public string fullName;
    public string description;
    public bool showSize;
    public bool showId;
    public bool showActiveId;
    public bool showForce;
    public bool showTeam;
    public bool fixedYSize;
    public string forceNameOverride;
    public string idNameOverride;
    public string targetIdNameOverride;
}
