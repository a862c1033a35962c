using UnityEngine;

/// <summary>
/// Empty component, used only as a marker.
/// </summary>
public class Flammable : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
