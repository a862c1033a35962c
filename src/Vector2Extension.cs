using UnityEngine;

public static class Vector2Extension
{
    /// <summary>
    /// Returns v turned by degrees, counter-clockwise for positive values (Unity's sense), with its
    /// length kept. For example, (1, 0) turned by 90 gives (0, 1).
    /// </summary>
    public static Vector2 Rotate(this Vector2 v, float degrees)
    {
        float radians = degrees * Mathf.Deg2Rad;
        float sin = Mathf.Sin(radians);
        float cos = Mathf.Cos(radians);
        return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
    }
}
