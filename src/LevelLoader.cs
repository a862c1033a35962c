/*
 * Builds a playable level at startup from the JSON in SceneLoader.main.levelEditString. Each
 * LevelPart is loaded from Resources by path and placed, and its generic fields (id, activId,
 * team, size, force) are then written into whichever components the spawned object carries, each
 * component reading them its own way. When all parts exist, GroundPoint markers are grouped by id,
 * chained nearest-first into one SpriteShape outline per group, and destroyed. Last, the player
 * body is moved to the spawn marker and the lights and camera colour are set from the level.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.U2D;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.Experimental.Rendering.Universal;

/// <summary>
/// One placed object as stored in the level JSON; the constructor fills only pos, rot and path, and
/// the other fields keep their defaults until JsonUtility sets them.
/// </summary>
[Serializable]
public class LevelPart {
  public Vector2 pos;
  public float rot;
  public string path;
  public int id;
  public int activId;
  public string team;
  public Vector2 size;
  /// <summary>
  /// id, activId, team, size and force have no single meaning: for a lamp, force.x is the intensity
  /// and team holds a hex colour, while other components read the same fields differently.
  /// </summary>
  public Vector2 force;

  public LevelPart(Vector2 pos, float rot, string path){
    this.pos = pos;
    this.rot = rot;
    this.path = path;
  }
}
public class LevelEditType : MonoBehaviour {
  public Category category;
  public enum Category {
    Basic,
    Obstacle,
    Enemy,
    Decor,
    Misc,
    Trigger
  }
}
/// <summary>
/// The negative execution order makes this Start run before the Start of default-order scripts, so
/// the level objects exist early.
/// </summary>
[DefaultExecutionOrder(-60)]
public class LevelLoader : MonoBehaviour {
  public string levelCode;
  Level level;
  public Light2D globalLight;
  GroundPoint[] pts;
  public Transform moveBod;
  public PlayerScript plr;
  bool firstCamPoint;
    /// <summary>
    /// Parses an HTML-style colour string with ColorUtility; any string it cannot parse gives white
    /// instead of an error.
    /// </summary>
    public static Color HexToColor(string tex) {
        if (ColorUtility.TryParseHtmlString(tex, out var color))
            return color;

        return Color.white;
    }
  /// <summary>
  /// The grandchild sprite gets the light colour with alpha intensity*0.2, and the first child, if
  /// it has a SpriteRenderer, is moved 80% toward a faint white. With intensity 2 the grandchild
  /// alpha is 0.4 and the child alpha is 0.4 + (0.2 - 0.4) * 0.8 = 0.24. The grandchild is reached
  /// without a check, so the lamp prefab needs that hierarchy.
  /// </summary>
  public static void UpdateLampColor(GameObject obj, float intensity, Color color){
    obj.GetComponent<Light2D>().color = color;
    obj.GetComponent<Light2D>().intensity = intensity;
    obj.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().color = new Color(color.r,color.g,color.b,intensity*0.2f);
    if (obj.transform.GetChild(0).GetComponent<SpriteRenderer>()){
      obj.transform.GetChild(0).GetComponent<SpriteRenderer>().color = Color.Lerp(new Color(color.r,color.g,color.b,intensity*0.2f), new Color(1,1,1,0.2f),0.8f); 
    }
  }
  /// <summary>
  /// Loads every WeaponPreset under Resources/Weapons on each call and returns the first whose name
  /// matches ignoring case, or null if none does.
  /// </summary>
  public static WeaponPreset GetWeaponByName(string name){
    var weapons = Resources.LoadAll<WeaponPreset>("Weapons");
    foreach (var item in weapons)
    {
      if (item.name.ToLower() == name.ToLower()){
        return item;
      }
    }
    return null;
  }
  void Start() {
    firstCamPoint = true;
    levelCode = SceneLoader.main.levelEditString;
    level = JsonUtility.FromJson<Level>(levelCode);
    globalLight.color = level.lightColor;
    globalLight.intensity = level.lightIntensity;
    // Stays true when the level has no PlayerSpawn part; otherwise the id of the last such part
    // decides it.
    bool hasPlrSpawnWep = true;
    foreach (var item in level.parts)
    {   
      // The checks below are independent ifs, so an object carrying several of these components
      // gets each of them configured.
      var obj = Instantiate(Resources.Load<GameObject>(item.path),item.pos,Quaternion.Euler(0,0,item.rot));
      if (obj.TryGetComponent<SpriteRenderer>(out SpriteRenderer spr)){
        if (spr.drawMode == SpriteDrawMode.Tiled){
          spr.size = item.size;
        }
      }
      if (obj.GetComponent<ColorLampTag>()){
          UpdateLampColor(obj, item.force.x, HexToColor(item.team));
      }
      if (obj.TryGetComponent<BoxCollider>(out BoxCollider col)){
        col.size = new Vector3(item.size.x, item.size.y, 9999);
      }
      if (obj.TryGetComponent<Volume>(out Volume vol)){
        vol.blendDistance = item.id;
      }
      if (obj.GetComponentInChildren<BodyScript>()){
        obj.GetComponentInChildren<BodyScript>().team = item.team;
        obj.GetComponentInChildren<BodyScript>().crateDamage = (item.id > 0);
        obj.GetComponent<AIScript>().moveIdle = (item.activId > 0);
      }
      if (obj.GetComponentInChildren<DoorScript>()){
        var door = obj.GetComponentInChildren<DoorScript>();
        door.GetComponent<SpriteRenderer>().size = item.size;
        door.speed = item.activId;
        door.id = item.id;
        door.point2.transform.position = item.force;
      }
      if (obj.GetComponent<MovingBelt>()){
        obj.GetComponent<MovingBelt>().speed = item.force;
      }
      if (obj.TryGetComponent<ButtonScript>(out ButtonScript button)){
        button.id = item.id;
        button.activateOnce = (item.activId > 0);
      }
      if (obj.TryGetComponent<ActivateZoneScript>(out ActivateZoneScript activateZone)){
        activateZone.id = item.id;
        activateZone.activateOnce = true;
        activateZone.team = item.team;
        obj.GetComponent<BoxCollider2D>().size = item.size;
      }
      if (obj.TryGetComponent<TeleportZone>(out TeleportZone teleportZone)){
        teleportZone.id = item.id;
        teleportZone.teleportPoint.position = item.force;
        teleportZone.GetComponent<BoxCollider2D>().size = item.size;
      }
      if (obj.CompareTag("Zone")){
        obj.transform.localScale = item.size;
      }
      if (obj.TryGetComponent<PushZoneScript>(out PushZoneScript pushZone)){
        pushZone.force = item.force;
        obj.GetComponent<BoxCollider2D>().size = item.size;
      }
      if (obj.TryGetComponent<KillZone>(out KillZone killZone)){
        obj.GetComponent<BoxCollider2D>().size = item.size;
        killZone.gibHead = (item.id > 0);
      }
      if (obj.TryGetComponent<TimedTrigger>(out TimedTrigger timedTrigger)){
        timedTrigger.cycleTime = item.force.x;
        timedTrigger.id = item.id;
        timedTrigger.targetId = item.activId;
      }
      if (obj.TryGetComponent<GravityTrigger>(out GravityTrigger gravityTrigger)){
        gravityTrigger.id = item.id;
        gravityTrigger.gravity = item.force;
      }
      if (obj.TryGetComponent<DelayedTrigger>(out DelayedTrigger delayedTrigger)){
        delayedTrigger.id = item.id;
        delayedTrigger.targetId = item.activId;
        delayedTrigger.desiredDelay = item.force.x;
      }
      if (obj.TryGetComponent<SpecialTrigger>(out SpecialTrigger specialTrigger)){
        specialTrigger.id = item.id;
        specialTrigger.number = item.force.x;
        specialTrigger.action = item.activId;
        specialTrigger.text = item.team;
      }
      if (obj.TryGetComponent<DoorPosChanger>(out DoorPosChanger doorPosChanger)){
        doorPosChanger.id = item.id;
        doorPosChanger.targetId = item.activId;
        doorPosChanger.pos = item.force;
      }
      if (obj.TryGetComponent<CrateScript>(out CrateScript crate)){
        if (item.id > 0){
          crate.health = 9999999;
        }
        if (item.activId > 0){
          crate.GetComponent<Rigidbody2D>().isKinematic = true;
        }
      }
      if (obj.TryGetComponent<GroundPoint>(out GroundPoint groundPoint)){
        groundPoint.id = item.id;
      }
      if (obj.TryGetComponent<WaterScript>(out WaterScript water)){
        // Puts the buoyancy surface at half the sprite height, e.g. 2 for a sprite 4 units tall.
        water.GetComponent<BuoyancyEffector2D>().surfaceLevel = obj.GetComponent<SpriteRenderer>().size.y * 0.5f;
        water.damagePerSecond = item.id;
      }
      if (obj.TryGetComponent<MiniCrateSpawner>(out MiniCrateSpawner crateSpawner)){
        crateSpawner.spawnCool = item.force.x;
      }
      if (obj.TryGetComponent<DroneScript>(out DroneScript drone)){
        drone.team = item.team;
      }
      if (obj.TryGetComponent<WeatherChanger>(out WeatherChanger weatherChanger)){
        weatherChanger.id = item.id;
        weatherChanger.value = item.force.x;
        weatherChanger.type = item.activId;
      }
      if (obj.TryGetComponent<EnemyWeaponChanger>(out EnemyWeaponChanger weaponChanger)){
        weaponChanger.wepName = item.team;
        weaponChanger.giveWeapon = (item.id > 0);
      }
      if (obj.GetComponentInChildren<TextMeshPro>()){
        obj.GetComponentInChildren<TextMeshPro>().text = item.team;
        obj.GetComponentInChildren<TextMeshPro>().enableWordWrapping = true;
        obj.GetComponentInChildren<RectTransform>().sizeDelta = item.size;
      }
      if (obj.CompareTag("WepSpawn")){
        var wep = GetWeaponByName(item.team);
        if (wep){
          Instantiate(Resources.Load<GameObject>("Spawnables/PickupWeapon"), obj.transform.position, obj.transform.rotation).GetComponent<DroppedWeapon>().ChangeWeapon(wep, item.id);
        }
        // The marker is removed whether or not a weapon was found; Unity defers Destroy to the end
        // of the frame, so the tag checks below still run on obj.
        Destroy(obj);
      }
      if (obj.CompareTag("CamFinishPoint")){
        if (!firstCamPoint){
            // Later finish points are re-parented under the MissionManager's second child, keeping
            // their world position.
            obj.transform.SetParent(FindObjectOfType<MissionManager>().transform.GetChild(1), true);
        }
        else {
            // The first finish point only moves the existing first child of that container and is
            // itself left in place.
            FindObjectOfType<MissionManager>().transform.GetChild(1).GetChild(0).transform.position = obj.transform.position;
            firstCamPoint = false;
        }
      }
      if (obj.CompareTag("PlayerSpawn")){
        hasPlrSpawnWep = (item.id > 0);
      }
    }
    // Every GroundPoint in the scene is grouped by id, and each id becomes one separate ground
    // shape.
    var dict = new Dictionary<int, List<GroundPoint>>();
    pts = FindObjectsOfType<GroundPoint>();
    foreach (var item in pts)
    {
      if (!dict.ContainsKey(item.id)){
        dict[item.id] = new List<GroundPoint>();
      }
      dict[item.id].Add(item);
    }
    foreach (var item in dict)
    {
      var shape = Instantiate(Resources.Load<GameObject>("Building/GroundShape"), Vector2.zero, Quaternion.identity).GetComponent<SpriteShapeController>();
      int i = 0;
      var itemP = item.Value;
      // The spline is cleared so it holds only this group's points, inserted in chain order with
      // linear tangents for straight edges.
      shape.spline.Clear();
      // The order comes from GetPointcurve starting at the group's first found point, not from the
      // order in which the points were placed.
      itemP = GetPointcurve(itemP[0], itemP);
      foreach (var pt in itemP)
      {
        shape.spline.InsertPointAt(i, pt.transform.position);
        shape.spline.SetTangentMode(i, ShapeTangentMode.Linear);
        i++;
      }
    }
    // The markers are destroyed only after every spline has copied their positions.
    for (int i = 0; i < pts.Length; i++)
    {
      Destroy(pts[i].gameObject);
    }
    if (level.hasBackground){
      Instantiate(Resources.Load("Building/Background/BackgroundParallax"));
    }
    if (GameObject.FindGameObjectWithTag("PlayerSpawn")){
      moveBod.transform.position = GameObject.FindGameObjectWithTag("PlayerSpawn").transform.position;
      if (!hasPlrSpawnWep){
        plr.removeSpawnWep = true;
      }
      Destroy(GameObject.FindGameObjectWithTag("PlayerSpawn"));
    }
    // Example: light colour (1, 0.5, 0.5, 1) at intensity 2 gives (0.6, 0.3, 0.3, 0.6).
    Camera.main.backgroundColor = (level.lightColor * 0.3f) * level.lightIntensity;
  }
  /// <summary>
  /// Steps repeatedly to the nearest unused point until none is left. startPoint is not marked
  /// used, so it can be picked later: for points at x = 0, 1 and 3 starting at 0, the result is 1,
  /// 3, 0, which closes the outline at the start.
  /// </summary>
  public List<GroundPoint> GetPointcurve(GroundPoint startPoint, List<GroundPoint> pts){
    var newList = new List<GroundPoint>();
    GroundPoint point = startPoint;
    bool goUntilDone = true;
    while (goUntilDone){;
      var closest = FindClosestPoint(point, pts);
      if (closest){
        goUntilDone = true;
        newList.Add(closest);
        point = closest;
      }
      else {
        goUntilDone = false;
      }
    }
    return newList;
  }
  /// <summary>
  /// Returns the nearest point closer than 99999 units that is neither point nor already used, and
  /// marks it used so each point is taken at most once; null ends the chain.
  /// </summary>
  public GroundPoint FindClosestPoint(GroundPoint point, List<GroundPoint> pts){
    var minDist = 99999f;
    GroundPoint closest = null;
    foreach (var item in pts)
    {
      if (item != point && !item.used && Vector2.Distance(point.transform.position, item.transform.position) < minDist){
        closest = item;
        minDist = Vector2.Distance(point.transform.position, item.transform.position);
      }
    }
    if (closest){
      closest.used = true;
    }
    return closest;
  }
}
