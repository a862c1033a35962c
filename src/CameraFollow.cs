/*
 * Orthographic camera rig that follows a target, led toward the mouse, with decaying shake, kick
 * offsets and tilt on top. LateUpdate sets the follow position. Update runs earlier in the frame,
 * adds shake, and smooths the curOffset and rotation that AddOffset and AddRot feed, scaled by
 * camEffectMult. Screen blood and crack sprites are parented to the camera so they stay fixed on
 * screen.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    public Transform target;
    public float screenShakeAmount;
    public bool isScoping;

    //A variable where you declare how smooth your camera should follow
    public float dampTime = 0.15f;

    private Vector3 velocity = Vector3.zero;

    //Normal and Scoped camera sizes
    private float normalSize = 8f;
    private float scopedSize = 6.5f;


    public bool active = true;
    public static CameraFollow cam;
    public Vector2 desiredOffset;
    public Vector2 curOffset;

    public float desiredRot;
    public AudioClip screenCrackSound;

    /// <summary>
    /// Multiplier on offset and rotation kicks: 1 normally, 4 in hard mode, or 2 in hard mode with
    /// the simple camera.
    /// </summary>
    public float camEffectMult;

    private bool simpleCam;
    int framesPassed;

    void Awake()
    {
        cam = this;
        Camera.main.orthographicSize = 6.4f;
    }

    void Start()
    {
        camEffectMult = 1;
        simpleCam = PlayerPrefs.GetInt("simpleCam") > 0;

        if(GameManager.main.hardMode)
        {
            if(!simpleCam)
            {
                camEffectMult = 4;
            }
            else
            {
                camEffectMult = 2;
            }
        }
        // Child 0 scales with the view: at size 6.4 and a 16:9 aspect it becomes about 1.56 by
        // 0.875 (6.4 / 18.285715 × 2.5).
        transform.GetChild(0).localScale = new Vector2(Camera.main.orthographicSize * Camera.main.aspect / 18.285715f * 2.5f, Camera.main.orthographicSize / 18.285715f * 2.5f);
    }

    public void CenterToPlayer()
    {
        if (!simpleCam)
        {
            transform.position = new Vector3(PlayerScript.player.bodyScript.transform.position.x, PlayerScript.player.bodyScript.transform.position.y, transform.position.z);
        }
    }

    Vector2 oldPos;
    void LateUpdate()
    {
        // The simple camera holds still for its first four LateUpdate calls, until framesPassed
        // exceeds 3.
        if(!simpleCam || framesPassed > 3)
        {
            if (target && active)
            {
                Vector3 mousePos = Input.mousePosition;
                // Mouse offset from the screen centre as a fraction of screen size, in −0.5..0.5;
                // times 10, or 20 for farAim weapons, the view leads the target by up to 5 or 10
                // units.
                mousePos = new Vector3(mousePos.x - Screen.width / 2, mousePos.y - Screen.height / 2, 0);
                mousePos.x /= Screen.width;
                mousePos.y /= Screen.height;
                float dist = 10;
                if (PlayerScript.player.bodyScript.weapon.stats.farAim)
                {
                    dist = 20;
                }
                Vector3 pos = target.position + (mousePos * dist);

                if (simpleCam)
                {
                    transform.position = new Vector3(pos.x, pos.y, -4f) + (Vector3)curOffset;
                }
                else
                {
                    // In a vehicle the view also leads by 0.3 times the body's velocity.
                    if (followedBody.inVehicle)
                    {
                        pos += (Vector3)followedBody.rb.velocity * 0.3f;
                    }

                    // Closes only dampTime × deltaTime of the gap per frame, about 0.0025 at 60
                    // fps.
                    transform.position = Vector3.Lerp(transform.position, new Vector3(pos.x, pos.y, -4f) + (Vector3)curOffset, dampTime * Time.deltaTime);
                }

                // Feeds camera motion, scaled by 12, into the player's canvas offset.
                PlayerScript.player.moveCanvasPos += ((Vector2)transform.position - oldPos) * 12;
                oldPos = transform.position;
            }
        }

        framesPassed++;
    }

    public void AddOffset(Vector2 offset)
    {
        desiredOffset += offset * camEffectMult;
    }

    public void AddRot(float rot)
    {
        desiredRot += rot * camEffectMult;
    }

    public float DistanceFromCam(Vector2 pos)
    {
        return Vector2.Distance(transform.position, pos);
    }

    public BodyScript followedBody;

    public void CreateBloodSplat(Vector2 pos, Color color)
    {
        if (ScreenFXManager.main.fullStopTime <= 0)
        {
            GameObject splat = Instantiate(Resources.Load("Spawnables/ScreenBlood"), pos, Quaternion.identity) as GameObject;
            splat.transform.SetParent(transform);
            splat.GetComponent<SpriteRenderer>().color = color;
        }
    }
    public void CreateScreenCrack()
    {
        if (ScreenFXManager.main.fullStopTime <= 0)
        {
            if (!MissionManager.main || !MissionManager.main.finished)
            {
                GameObject crack = Instantiate(Resources.Load("Spawnables/ScreenCrack"), Camera.main.ScreenToWorldPoint(new Vector2(Random.Range(0f, Screen.width), Random.Range(0f, Screen.height))), Quaternion.identity) as GameObject;
                crack.transform.SetParent(transform);
                crack.transform.position = (Vector2)crack.transform.position;
                Sound.Play(screenCrackSound, Vector2.zero, true, true);
            }
        }
    }

    void Update()
    {
        if (screenShakeAmount > 0)
        {
            screenShakeAmount -= Time.deltaTime * 1.5f;
        }

        if (screenShakeAmount > 1.5f)
        {
            screenShakeAmount = 1.5f;
        }

        if (screenShakeAmount < 0)
        {
            screenShakeAmount = 0;
        }
        // Each axis shifts by amount × Random(−amount, amount), so the peak is amount squared: 1.5
        // gives up to 2.25 units, 0.5 only 0.25.
        transform.position = transform.position + new Vector3(screenShakeAmount * Random.Range(-screenShakeAmount, screenShakeAmount), screenShakeAmount * Random.Range(-screenShakeAmount, screenShakeAmount), 0);

        // desiredOffset decays toward zero faster than curOffset chases it, so each AddOffset
        // gives a short pulse, not a lasting shift.
        curOffset = Vector2.Lerp(curOffset, desiredOffset, 3 * Time.deltaTime);
        desiredOffset = Vector2.Lerp(desiredOffset, Vector2.zero, 10 * Time.deltaTime);

        desiredRot = Mathf.LerpAngle(desiredRot, 0, Time.deltaTime * 3);
        transform.eulerAngles = new Vector3(0, 0, Mathf.LerpAngle(transform.eulerAngles.z, desiredRot, Time.deltaTime * 3));

        if(Mathf.Abs(transform.eulerAngles.z) < 0.2f && Mathf.Abs(desiredRot) < 0.2f)
        {
            desiredRot = 0;
            transform.eulerAngles = new Vector3(0, 0, 0);
        }
    }
}
