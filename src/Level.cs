using System;
using UnityEngine;

/// <summary>
/// A whole editor level as a level code holds it: the global light, whether the parallax
/// background is shown, and the placed parts. A new Level starts lit white at full intensity,
/// with the background on and no parts; JsonUtility keeps these defaults for fields a code lacks.
/// </summary>
[Serializable]
public class Level
{
    public Color lightColor = Color.white;
    public float lightIntensity = 1f;
    public bool hasBackground = true;
    public LevelPart[] parts = new LevelPart[0];
}
