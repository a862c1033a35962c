/*
 * Serializable mission record with name, description, scene name and required progress.
 */
using UnityEngine;

[System.Serializable]
public class Mission
{
    #region public variables
    public string name;

    [TextArea]
    public string description;
    public string sceneName;
    public int progressReq;
    #endregion
}
