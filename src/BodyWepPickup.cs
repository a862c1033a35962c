/*
 * Lets a body pick up the nearest dropped weapon it does not already carry. Update scans for drops
 * every 0.1 s, keeps the choice in curDrop, and moves a key prompt and an outline sprite onto it.
 * On the player's pickup key, or at once for an unarmed non-player, it hands the drop over and
 * empties that weapon slot. A sprite copy then flies into the hand over about a third of a second,
 * after which the stored weapon and ammo fill the slot and the body switches to it.
 */
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(BodyScript))]
public class BodyWepPickup : MonoBehaviour
{
    BodyScript body;
    /// <summary>
    /// Countdown to the next drop scan; it starts at zero, so the first eligible frame scans.
    /// </summary>
    float checkTime;
    public SpriteRenderer pickupSprite;
    /// <summary>
    /// Nearest eligible drop from the last scan, or null; it is cleared only when a scan runs, so
    /// while scans are skipped the previous choice stays.
    /// </summary>
    public DroppedWeapon curDrop;

    public GameObject outlineObj;
    void Start()
    {
        body = GetComponent<BodyScript>();
        if (pickupSprite)
        {
            pickupSprite.color = Color.white;
            // PlayerPrefs.GetInt returns 0 for an unset key, so the prompt stays hidden unless
            // keyPrompts was stored as nonzero; Update only toggles the renderer, which draws
            // nothing on an inactive object.
            if (PlayerPrefs.GetInt("keyPrompts") == 0)
            {
                pickupSprite.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Pickup animation state: the weapon and ammo taken from the drop, the flying sprite copy, and
    /// the drop's start position and z rotation that the copy eases away from.
    /// </summary>
    bool pickingUp;
    float pickupTime;
    WeaponPreset pickupWep;
    int pickupAmmo;
    GameObject pickupClone;
    Vector2 origPos;
    float origRot;
    public void Update()
    {
        checkTime -= Time.deltaTime;
        if (body.onScreen && checkTime < 0 && body.IsConsc() && !body.weapon.dismembered)
        {
            checkTime = 0.1f;
            // Drops within 1.3 units, sorted nearest first, so the first match in the loop is the
            // closest.
            Collider2D[] colliders = Physics2D.OverlapCircleAll(body.transform.position, 1.3f, LayerMask.GetMask("DropWeapon")).OrderBy((Collider2D d) => (d.transform.position - body.transform.position).sqrMagnitude).ToArray();
            bool pickupSelected = false;
            curDrop = null;
            foreach (Collider2D collider in colliders)
            {
                if (collider.TryGetComponent(out DroppedWeapon dropWep))
                {
                    // Held weapons are skipped for selection, but the player still collects ammo
                    // from every drop in range.
                    if (!pickupSelected && !body.weapons.Contains(dropWep.stats))
                    {
                        pickupSelected = true;
                        curDrop = dropWep;
                    }
                    if (body.isPlayer)
                    {
                        dropWep.AmmoGet(body);
                    }
                }
            }
        }
        if(pickupSprite)
        {
            if (curDrop && !body.weapon.dismembered)
            {
                pickupSprite.transform.position = curDrop.transform.position + Vector3.up * 0.8f;
                pickupSprite.enabled = true;
            }
            else
            {
                pickupSprite.enabled = false;
            }
        }
        if (outlineObj)
        {
            if (curDrop)
            {
                if (!outlineObj.activeSelf)
                {
                    outlineObj.SetActive(true);
                }
                outlineObj.transform.position = curDrop.transform.position;
                outlineObj.transform.rotation = curDrop.transform.rotation;
                outlineObj.transform.localScale = curDrop.transform.localScale;
                foreach (SpriteRenderer rend in outlineObj.GetComponentsInChildren<SpriteRenderer>())
                {
                    rend.sprite = curDrop.GetComponent<SpriteRenderer>().sprite;
                }
            }
            else
            {
                outlineObj.SetActive(false);
            }
        }
        if (!pickingUp && !body.weapon.dismembered && curDrop && body.IsConsc())
        {
            // Holding Walk suppresses the pickup key; non-players pick up automatically whenever
            // unarmed.
            if ((body.isPlayer && Input.GetKeyDown(PlayerScript.player.keys["PickUp"]) && !Input.GetKey(PlayerScript.player.keys["Walk"])) ||
                (!body.isPlayer && body.unarmed))
            {
                pickupWep = curDrop.stats;
                pickupAmmo = curDrop.ammoAmount;

                // Bare sprite copy with the drop's sprite, sorting and material, so the animation
                // has something to draw once PickupWeapon has taken the drop.
                pickupClone = new GameObject("PickupWepClone", typeof(SpriteRenderer));
                pickupClone.GetComponent<SpriteRenderer>().sprite = curDrop.GetComponent<SpriteRenderer>().sprite;
                pickupClone.GetComponent<SpriteRenderer>().sortingOrder = curDrop.GetComponent<SpriteRenderer>().sortingOrder;
                pickupClone.GetComponent<SpriteRenderer>().sortingLayerName = curDrop.GetComponent<SpriteRenderer>().sortingLayerName;
                pickupClone.GetComponent<SpriteRenderer>().material = curDrop.GetComponent<SpriteRenderer>().material;

                pickupClone.transform.localScale = curDrop.transform.localScale;
                pickupClone.transform.position = curDrop.transform.position;
                pickupClone.transform.rotation = curDrop.transform.rotation;
                origPos = curDrop.transform.position;
                origRot = curDrop.transform.eulerAngles.z;
                curDrop.PickupWeapon(body);
                // The slot stays empty until the animation ends, switching to unarmed if it was
                // the active one, so the weapon cannot be used mid-pickup. The drop's ammo is kept
                // in pickupAmmo until then.
                body.weapons[pickupWep.slot] = null;
                body.weaponAmmos[pickupWep.slot] = 0;
                if (body.currentWeapon == pickupWep.slot)
                {
                    body.ChangeToUnarmed();
                }

                pickingUp = true;
                body.customLook = true;

                if (body.isPlayer)
                {
                    Sound.Play(Resources.Load<AudioClip>("Sounds/wepPickup"), Vector2.zero, true, false);
                }
            }
        }

        if (pickingUp)
        {
            // The factor 3 makes the animation last about 0.33 s. InCubic eases in: at pickupTime
            // 0.5 the copy has covered only 0.125 of the way. Values past 1 on the last frame do
            // no harm, because both Lerp calls clamp t.
            pickupTime += Time.deltaTime * 3;
            pickupClone.transform.position = Vector2.Lerp(origPos, body.ammoHand.transform.position, InCubic(pickupTime));
            pickupClone.transform.eulerAngles = new Vector3(0, 0, Mathf.LerpAngle(origRot, 0, InCubic(pickupTime)));
            // Forces a crouch while the drop lies more than 0.15 units below the body's pivot.
            if (origPos.y + 0.15f < transform.position.y)
            {
                body.forcedCrouchTime = 0.5f;
            }
            body.customLookPos = pickupClone.transform.position;
            // Pushes the body sideways toward the flying copy, 50 times the x gap.
            body.rb.AddForce(Vector2.right * (pickupClone.transform.position.x - transform.position.x) * 50);
            if (pickupTime >= 1)
            {
                pickupTime = 0;
                pickingUp = false;
                body.weapons[pickupWep.slot] = pickupWep;
                body.weaponAmmos[pickupWep.slot] = pickupAmmo;
                body.ChangeWeapon(pickupWep.slot);
                Destroy(pickupClone);
                body.forcedCrouchTime = 0;
                body.customLook = false;
                // A body knocked out during the animation drops the weapon it has just received.
                if (!body.IsConsc())
                {
                    body.DropWeaponSingle();
                }
            }
        }
    }

    /// <summary>
    /// InBack gives t²(2.70158t − 1.70158): at t = 0.5 it is about −0.088, dipping below zero
    /// before reaching 1 at t = 1. OutBack mirrors it, and InOutBack joins the two halves.
    /// </summary>
    public static float InBack(float t)
    {
        float c1 = 1.70158f;
        float c3 = c1 + 1;

        return t * t * (c3 * t - c1);
    }

    public static float OutBack(float t)
    {
        return 1 - InBack(1 - t);
    }

    public static float InOutBack(float t)
    {
        return t < 0.5
          ? InBack(2 * t) / 2
          : 1 - InBack(-2 * t + 2) / 2;
    }

    public static float InCubic(float t)
    {
        return t * t * t;
    }
}
