/*
 * Shows the two weapons a body is not holding on two sprites. The sprites are refreshed through
 * the body's OnWeaponChanged event and once at Start.
 */
using UnityEngine;

public class WeaponBackShow : MonoBehaviour
{
    BodyScript body;
    public SpriteRenderer sprite1;
    public SpriteRenderer sprite2;

    public bool active;

    void Start()
    {
        body = GetComponent<BodyScript>();

        // The listener is added before the first call, so later switches update without polling.
        body.OnWeaponChanged.AddListener(WepChanged);

        // When inactive, both sprites are cleared here and WepChanged never sets them again.
        if (!active)
        {
            sprite1.sprite = null;
            sprite2.sprite = null;
        }

        WepChanged();
    }

    public void WepChanged()
    {
        if (active)
        {
            // For a held slot from 0 to 2, sprite1 shows the lower of the other two slots and
            // sprite2 the higher; holding 1 shows slots 0 and 2. An empty slot clears its sprite,
            // and any other value leaves both unchanged.
            switch (body.currentWeapon)
            {
                default:

                    break;

                case 0:
                    if (body.weapons[1])
                    {
                        sprite1.sprite = body.weapons[1].sprite;
                    }
                    else
                    {
                        sprite1.sprite = null;
                    }

                    if (body.weapons[2])
                    {
                        sprite2.sprite = body.weapons[2].sprite;
                    }
                    else
                    {
                        sprite2.sprite = null;
                    }

                    break;

                case 1:
                    if (body.weapons[0])
                    {
                        sprite1.sprite = body.weapons[0].sprite;
                    }
                    else
                    {
                        sprite1.sprite = null;
                    }

                    if (body.weapons[2])
                    {
                        sprite2.sprite = body.weapons[2].sprite;
                    }
                    else
                    {
                        sprite2.sprite = null;
                    }
                    break;
                case 2:
                    if (body.weapons[0])
                    {
                        sprite1.sprite = body.weapons[0].sprite;
                    }
                    else
                    {
                        sprite1.sprite = null;
                    }

                    if (body.weapons[1])
                    {
                        sprite2.sprite = body.weapons[1].sprite;
                    }
                    else
                    {
                        sprite2.sprite = null;
                    }
                    break;

            }
        }
    }
}
