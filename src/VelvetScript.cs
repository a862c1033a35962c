/*
 * Gives a body a spit attack. Each frame, Shoot is called while the body is conscious and either
 * is the player holding Left Control or the left mouse button, or has an AI that is fighting and
 * sees the player. Shoot fires at most once per 1.25 seconds.
 */
using UnityEngine;

public class VelvetScript : MonoBehaviour
{
    float cooldown;
    public GameObject spawnPrefab;

    BodyScript body;

    AIScript ai;

    private void Start()
    {
        body = GetComponent<BodyScript>();
        ai = GetComponentInParent<AIScript>();
    }

    void Update()
    {
        cooldown -= Time.deltaTime;

        if (body.IsConsc())
        {
            if (body.isPlayer)
            {
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetMouseButton(0))
                {
                    Shoot();
                }
            }

            if(ai && ai.isFighting && ai.seesPlayer)
            {
                Shoot();
            }
        }
    }

    public void Shoot()
    {
        if(cooldown < 0)
        {
            cooldown = 1.25f;

            // The projectile and splash spawn 0.2 units below the head along its up axis and point
            // at targetLookPos. The projectile ignores the shooter's team.
            GameObject s = Instantiate(spawnPrefab, body.headTransform.position - body.headTransform.up * .2f, Quaternion.identity);

            s.GetComponent<WebScript>().ignoreTeam = body.team;

            s.transform.right = body.targetLookPos - (Vector2)body.headTransform.position;

            body.GetComponent<FacialExpression>().specialSpriteTime = .3f;

            Sound.Play(Resources.Load<AudioClip>("Sounds/spit"), body.headTransform.position, false, false, body.headTransform, .5f);

            GameObject fx = Instantiate(Resources.Load<GameObject>("Spawnables/WebSplashSpit"), body.headTransform.position - body.headTransform.up * .2f, Quaternion.identity);

            Destroy(fx, 10);

            fx.transform.right = body.targetLookPos - (Vector2)body.headTransform.position;

            body.crouchAmount += .25f;
        }
    }
}
