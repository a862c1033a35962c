/*
 * Holds a reference to the DismemberManager this object is linked to.
 */
using UnityEngine;

public class DismemberPasser : MonoBehaviour
{
  public DismemberManager relevantDismember;
}
