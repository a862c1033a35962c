/*
 * Fades out and destroys a sprite once more than half a real-time second has passed, pausing while
 * timeScale is 0.05 or lower. Alpha drops by 2 per real second, so a fully opaque sprite is gone
 * in about 0.5 seconds.
 */
using System;
using UnityEngine;

public class DelIfTimeScale : MonoBehaviour
{
  private float existTime;

  private void Update()
  {
    this.existTime += Time.unscaledDeltaTime;
    if (this.existTime <= 0.5f || Time.timeScale <= 0.05f)
      return;
    this.GetComponent<SpriteRenderer>().color = new Color(this.GetComponent<SpriteRenderer>().color.r, this.GetComponent<SpriteRenderer>().color.g, this.GetComponent<SpriteRenderer>().color.b, this.GetComponent<SpriteRenderer>().color.a - Time.unscaledDeltaTime * 2f);
    if (this.GetComponent<SpriteRenderer>().color.a > 0.0f)
      return;
    UnityEngine.Object.Destroy(this.gameObject);
  }
}
