using UnityEngine;

/// <summary>
/// Marks an object that carries snow, such as a snow-topped crate: CrateScript throws a snow puff
/// when one is hit.
/// </summary>
public class SnowyObject : MonoBehaviour
{
}
