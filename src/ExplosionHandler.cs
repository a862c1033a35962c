/*
 * Applies one explosion at a point. Every rigidbody in range with a clear Ground-layer line gets a
 * mass-scaled push and spin. Each body takes damage once, whether it is reached through a limb or
 * its own collider, and crates are damaged too. It then throws fire onto nearby ground with evenly
 * spread rays. It shakes the camera and adds music intensity and player tinnitus. It plays the
 * sound and leaves wall and floor cracks. Finally it alerts AI bodies within 45 units.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExplosionHandler : MonoBehaviour
{
    public static void CreateExplosion(GameObject explosionObj, Vector2 pos, float range, float force, float damage, int fireAmount, AudioClip sound)
    {
        // No layer mask, so colliders on every layer are collected.
        Collider2D[] colls = Physics2D.OverlapCircleAll(pos, range);
        // Tracks damaged bodies so a body with several overlapping limb colliders is damaged once
        // per explosion.
        List<BodyScript> bodies = new List<BodyScript>();
        foreach (Collider2D coll in colls)
        {
            if (coll.TryGetComponent(out Rigidbody2D rb))
            {
                // A Ground hit that is neither the explosion object nor the target's own object
                // blocks that rigidbody completely: it gets no force and no damage.
                RaycastHit2D[] hits = Physics2D.LinecastAll(pos, coll.transform.position, LayerMask.GetMask("Ground"));
                bool wasObstructed = false;
                foreach (var hit in hits)
                {
                    if (hit.collider.gameObject != explosionObj && hit.collider.gameObject != rb.gameObject)
                    {
                        wasObstructed = true;
                        print(hit.collider.gameObject.name);
                        break;
                    }
                }
                if (!wasObstructed)
                {
                    Vector3 dir = coll.transform.position - (Vector3)pos;
                    dir.z = 0;
                    dir = dir.normalized;
                    // Scaling by mass gives every rigidbody the same velocity change. With force
                    // 20 and mass 3 the impulse is 60 and the speed change is 20.
                    rb.AddForce(dir * force * rb.mass, ForceMode2D.Impulse);
                    rb.AddTorque(Random.Range(-force, force), ForceMode2D.Impulse);
                    if (rb.TryGetComponent(out LimbScript limb))
                    {
                        if (!bodies.Contains(limb.body))
                        {
                            if (limb.body.fireImmune)
                            {
                                // Fire-immune bodies take a fifth of the damage, so 50 becomes 10.
                                limb.body.health -= damage * 0.2f;
                            }
                            else
                            {
                                limb.body.health -= damage;
                            }
                            GameManager.main.DamageNumber(limb.body.transform.position, damage, limb.body);
                            limb.body.Damaged(false);
                            if (!limb.body.fullHealthOnSwap)
                            {
                                // Dismember damage goes only to dead or non-player bodies. The
                                // random factor in [-1, 1] can lower it: damage 40 adds between
                                // -40 and 40.
                                if (!limb.body.isAlive || !limb.body.isPlayer)
                                {
                                    foreach (var _limb in limb.body.limbs)
                                        if (_limb.passer && _limb.passer.relevantDismember)
                                        {
                                            _limb.passer.relevantDismember.currentDamage += damage * Random.Range(-1f, 1f);
                                        }
                                }
                            }
                            // The smoke sits on limbs[8], so the body needs more than 8 limbs.
                            if (limb.body.limbs.Count > 8)
                            {
                                var smokeObj = Instantiate(Resources.Load<GameObject>($"Spawnables/SmokeBodyExplosion"), limb.body.limbs[8].transform);
                                smokeObj.transform.localPosition = Vector3.zero;
                                Destroy(smokeObj, 5f);
                            }
                            bodies.Add(limb.body);
                        }
                    }
                    else if (rb.TryGetComponent(out BodyScript body))
                    {
                        if (!bodies.Contains(body))
                        {
                            // A directly hit body stores its current velocity in lastMoveDir
                            // before entering half control.
                            body.lastMoveDir = body.rb.velocity;
                            body.EnterHalfControl();
                            if (body.fireImmune)
                            {
                                body.health -= damage * 0.2f;
                            }
                            else
                            {
                                body.health -= damage;
                            }
                            GameManager.main.DamageNumber(body.transform.position, damage, body);
                            body.Damaged(false);
                            bodies.Add(body);
                            // Every limb gets random spin. Limb dismember damage follows the same
                            // dead-or-non-player rule, without the fullHealthOnSwap check used in
                            // the limb branch.
                            foreach (var _limb in body.limbs)
                            {
                                _limb.rb.AddTorque(Random.Range(-force, force), ForceMode2D.Impulse);
                                if (!_limb.body.isAlive || !_limb.body.isPlayer)
                                {
                                    if (_limb.passer && _limb.passer.relevantDismember)
                                    {
                                        _limb.passer.relevantDismember.currentDamage += damage * Random.Range(-1f, 1f);
                                    }
                                }
                            }
                            if (body.limbs.Count > 8)
                            {
                                var smokeObj = Instantiate(Resources.Load<GameObject>($"Spawnables/SmokeBodyExplosion"), body.limbs[8].transform);
                                smokeObj.transform.localPosition = Vector3.zero;
                                Destroy(smokeObj, 5f);
                            }
                        }
                    }
                    else if (rb.TryGetComponent(out CrateScript crate))
                    {
                        // Crates are not tracked in bodies, so each collider found on a crate's
                        // rigidbody calls Damage.
                        crate.Damage(damage);
                    }
                }
            }
        }
        // Any exception while spawning fire is caught and logged as an error rather than stopping
        // the rest of the explosion.
        try
        {
            for (int i = 0; i < fireAmount; i++)
            {
                // Rays are spaced 360/fireAmount degrees apart with ±20 degrees of jitter, so 4
                // rays aim near 0, 90, 180 and 270. With fireAmount 0 the loop does not run.
                Vector2 thisDir = Quaternion.AngleAxis((i * 360f / fireAmount) + Random.Range(-20f, 20f), Vector3.forward) * Vector2.right;
                var hits = Physics2D.RaycastAll(pos, thisDir, range, LayerMask.GetMask("Ground"));
                foreach (var hit in hits)
                {
                    if (hit.collider.gameObject != explosionObj)
                    {
                        // Fire lands at the first Ground hit that is not the explosion object. It
                        // is parented to what it hit so it moves with that object.
                        Instantiate(Resources.Load<GameObject>($"Spawnables/FireParticle"), hit.point, Quaternion.identity).transform.SetParent(hit.transform);
                        break;
                    }
                }
            }
        } catch
        {
            Debug.LogError($"Something went wrong with fire spawning.");
        }
        if (CameraFollow.cam)
        {
            // Camera roll and music intensity apply only within 15 units of the camera.
            if (CameraFollow.cam.DistanceFromCam(pos) < 15)
            {
                CameraFollow.cam.AddRot(Random.Range(-10f, 10f));
                if (NewMusicManager.main)
                {
                    NewMusicManager.main.intensity += 0.25f;
                }
            }
            // Runs whenever a camera exists and adds 15 minus the player's distance. At 5 units it
            // adds 10; past 15 units the value is negative and lowers actTin.
            PlayerScript.player.actTin += 15f - Vector2.Distance(PlayerScript.player.bodyScript.transform.position, pos);
        }
        Sound.Play(sound, pos);
        bool wallBit = false;
        foreach (var wall in GameManager.wallColls)
        {
            // Destroyed wall colliders are skipped. A crack appears if the point lies inside any
            // remaining one.
            if (wall)
            {
                if (wall.OverlapPoint(pos))
                {
                    wallBit = true;
                }
            }
        }
        if (wallBit)
        {
            var crack = (GameObject)Instantiate(Resources.Load("Spawnables/BackgroundCrack"), pos, Quaternion.Euler(0, 0, Random.Range(0f, 360f)));
            crack.GetComponent<SpriteRenderer>().flipX = Random.Range(0f, 1f) > 0.5f;
            crack.GetComponent<SpriteRenderer>().flipY = Random.Range(0f, 1f) > 0.5f;
        }
        var floorHits = Physics2D.RaycastAll(pos, Vector2.down, 10, LayerMask.GetMask("Ground"));
        foreach (var hit in floorHits)
        {
            // Only the first Ground hit within 10 units below that has no rigidbody gets a floor
            // crack, so movable objects are passed over.
            if (!hit.rigidbody)
            {
                ((GameObject)Instantiate(Resources.Load("Spawnables/FloorCrack"), hit.point, Quaternion.identity)).GetComponent<SpriteRenderer>().flipX = Random.Range(0f, 1f) > 0.5f;
                break;
            }
            
        }
        foreach (Collider2D coll in Physics2D.OverlapCircleAll(pos, 45, LayerMask.GetMask("Default")))
        {
            // Only non-player bodies whose parent holds an AIScript are alerted. Those within 12
            // units also get the explosion's x as their target.
            if (coll.TryGetComponent(out BodyScript body) && !body.isPlayer && body.transform.parent.TryGetComponent(out AIScript ai))
            {
                ai.alerted = true;
                if (Vector2.Distance(body.transform.position, pos) < 12)
                {
                    ai.targetX = pos.x;
                }

                ai.CustomLook(pos, 6.5f);
            }
        }
    }
}
