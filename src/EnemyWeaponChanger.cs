using System;
using UnityEngine;

/// <summary>
/// On start, resets the loadout of every body with a collider within 0.2 units, then deletes its
/// own object.
/// </summary>
public class EnemyWeaponChanger : MonoBehaviour
{
  public bool giveWeapon;
  public string wepName;

  private void Start()
  {
    foreach (Collider2D collider2D in Physics2D.OverlapCircleAll((Vector2) this.transform.position, 0.2f))
    {
      BodyScript component;
      if ((bool) (UnityEngine.Object) collider2D && collider2D.TryGetComponent<BodyScript>(out component))
      {
        if (this.giveWeapon)
        {
          WeaponPreset weaponByName = LevelLoader.GetWeaponByName(this.wepName);
          // A name that isn't found leaves the body untouched.
          if ((bool) (UnityEngine.Object) weaponByName)
          {
            // All slots are cleared first, so the body ends up with only this weapon and a full
            // magazine.
            for (int index = 0; index < component.weapons.Count; ++index)
            {
              component.weapons[index] = (WeaponPreset) null;
              component.weaponAmmos[index] = 0;
            }
            component.weapons[weaponByName.slot] = weaponByName;
            component.weaponAmmos[weaponByName.slot] = weaponByName.magSize;
            component.ChangeWeapon(weaponByName.slot);
            // Turns off randomizeWeaponOnStart so the given weapon is kept.
            if ((bool) (UnityEngine.Object) component.GetComponentInParent<AIScript>())
              component.GetComponentInParent<AIScript>().randomizeWeaponOnStart = false;
          }
        }
        else
        {
          // The no-weapon branch empties every slot and leaves the body unarmed.
          if ((bool) (UnityEngine.Object) component.GetComponentInParent<AIScript>())
            component.GetComponentInParent<AIScript>().startUnarmed = true;
          for (int index = 0; index < component.weapons.Count; ++index)
          {
            component.weapons[index] = (WeaponPreset) null;
            component.weaponAmmos[index] = 0;
          }
          component.ChangeToUnarmed();
        }
      }
    }
    UnityEngine.Object.Destroy((UnityEngine.Object) this.gameObject);
  }
}
