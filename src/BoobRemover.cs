/*
 * At start, with a 10% chance, swaps this object's sprite for removedSprite.
 */
using UnityEngine;

public class BoobRemover : MonoBehaviour
{
    public Sprite removedSprite;
    void Start()
    {
        if(Random.Range(0f, 1f) < 0.1f)
        {
            GetComponent<SpriteRenderer>().sprite = removedSprite;
        }
    }
}
