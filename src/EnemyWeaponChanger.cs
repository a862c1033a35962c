/*
 * Sets up the weapons of bodies placed in a level. At Start, every body within 0.2 units either
 * gets only the named weapon with a full magazine, or has all weapons removed and is switched to
 * unarmed. The marker then destroys itself.
 */
using System;
using UnityEngine;

public class EnemyWeaponChanger : MonoBehaviour
{
  public bool giveWeapon;
  public string wepName;

  private void Start()
  {
    foreach (Collider2D collider2D in Physics2D.OverlapCircleAll(this.transform.position, 0.2f))
    {
      BodyScript body;
      if (collider2D && collider2D.TryGetComponent<BodyScript>(out body))
      {
        if (this.giveWeapon)
        {
          WeaponPreset weaponByName = LevelLoader.GetWeaponByName(this.wepName);
          // An unknown weapon name leaves the body's weapons unchanged.
          if (weaponByName)
          {
            for (int index = 0; index < body.weapons.Count; ++index)
            {
              body.weapons[index] = null;
              body.weaponAmmos[index] = 0;
            }
            // Only the named weapon's slot is filled, with one full magazine.
            body.weapons[weaponByName.slot] = weaponByName;
            body.weaponAmmos[weaponByName.slot] = weaponByName.magSize;
            body.ChangeWeapon(weaponByName.slot);
            // The AI is told not to randomize its weapon on start, so it keeps the weapon given
            // here.
            if (body.GetComponentInParent<AIScript>())
              body.GetComponentInParent<AIScript>().randomizeWeaponOnStart = false;
          }
        }
        else
        {
          if (body.GetComponentInParent<AIScript>())
            body.GetComponentInParent<AIScript>().startUnarmed = true;
          for (int index = 0; index < body.weapons.Count; ++index)
          {
            body.weapons[index] = null;
            body.weaponAmmos[index] = 0;
          }
          body.ChangeToUnarmed();
        }
      }
    }
    // The marker is removed after this single pass, whether or not any body was found.
    UnityEngine.Object.Destroy(this.gameObject);
  }
}
