/*
 * When activated with its id, moves the second waypoint of every DoorScript whose id equals
 * targetId to the world position pos.
 */
using System;
using UnityEngine;

public class DoorPosChanger : MonoBehaviour
{
  public int id;
  public int targetId;
  public Vector2 pos;

  public void Activate(int idd)
  {
    if (idd != this.id)
      return;
    foreach (DoorScript doorScript in UnityEngine.Object.FindObjectsOfType<DoorScript>())
    {
      if (doorScript.id == this.targetId)
        doorScript.point2.position = this.pos;
    }
  }
}
