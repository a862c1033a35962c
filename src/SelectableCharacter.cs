/*
 * Serializable record describing one selectable character, editable in the Unity inspector.
 */
using UnityEngine;

[System.Serializable]
public class SelectableCharacter
{
    public string name;
    public string prefabPath;
    [TextArea]
    public string loreDescription;
    [TextArea]
    public string gameplayDescription;
    public Sprite charSprite;
}
