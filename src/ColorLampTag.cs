/*
 * Empty component: it declares no fields or methods and does nothing on its own.
 */
using UnityEngine;

public class ColorLampTag : MonoBehaviour
{
}
