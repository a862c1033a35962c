/*
 * Registers the level editor's part prefabs, each a factory keyed "Editor/" plus a part path.
 * RegisterEditorParts calls Part once per kind with its menu category, label, description, tiling
 * and default size. Part's factory builds the object in a fixed order: sprite and collider, then
 * the LevelEditType category, then the LevelPartGame with a fresh LevelPart record. The per-part
 * `fields` callback then picks which fields show, renames their labels and overrides the record's
 * defaults. The optional `extra` callback adds components or children last.
 */
using System;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

/// <summary>
/// The level editor's parts, as the prefabs under Resources/Editor would hold them: a sprite (the
/// menu icon and the held ghost), a collider (for selecting), LevelEditType (the menu) and
/// LevelPartGame (the name, description, shown fields and the part record whose path, without
/// "Editor/", names the play prefab that LevelLoader builds).
/// </summary>
public static partial class Scenes
{
    /// <summary>
    /// Every part gets its size twice from one value: the sprite and the collider both start at the
    /// Vector2 given here.
    /// </summary>
    static void RegisterEditorParts()
    {
        Part("Building/WhiteTile", LevelEditType.Category.Basic, "White Tile", "A plain white block to build floors and walls with. Resize it freely.", true, new Vector2(1, 1),
            p => p.showSize = true);
        // Size is shown but fixedYSize is also set, so the platform's description says only its
        // width can change; its default height is 0.5.
        Part("Building/Platform", LevelEditType.Category.Basic, "Platform", "A thin platform. Only its width can be changed.", true, new Vector2(2, 0.5f),
            p => { p.showSize = true; p.fixedYSize = true; });
        // The extra callback runs after the sprite exists, so it can tag the object "Backwall" and
        // drop its alpha to 0.3 on the renderer Part already made.
        Part("Building/BackWall", LevelEditType.Category.Basic, "Back Wall", "A wall behind everything. Edit it in wall mode (B).", true, new Vector2(2, 2),
            p => p.showSize = true, g => { g.tag = "Backwall"; g.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.3f); });
        // No defaults are set here, so the crate's id and activId keep whatever the LevelPart
        // constructor gives; only the two labels change.
        Part("Obstacles/Crate", LevelEditType.Category.Obstacle, "Crate", "A wooden crate that breaks when hit.", false, new Vector2(1, 1),
            p => { p.showId = true; p.idNameOverride = "Invincible"; p.showActiveId = true; p.targetIdNameOverride = "Static"; });
        // Defaults id 1 and activId 2, the same pair the Q Door uses, except that the Q Door's id
        // is 69.
        Part("Obstacles/Door", LevelEditType.Category.Obstacle, "Door", "Slides to its open position when something activates its ID.", true, new Vector2(0.5f, 3),
            p => { p.showSize = true; p.showId = true; p.showActiveId = true; p.targetIdNameOverride = "Speed"; p.showForce = true; p.forceNameOverride = "Open Pos"; p.part.activId = 2; p.part.id = 1; });
        // The button's default id is 1, equal to the door's default id.
        Part("Obstacles/Button", LevelEditType.Category.Obstacle, "Button", "Activates its ID when used.", false, new Vector2(0.5f, 0.5f),
            p => { p.showId = true; p.showActiveId = true; p.targetIdNameOverride = "Once"; p.part.id = 1; });
        // Defaults to the "badguys" team, the only enemy part besides the Drone to preset a team.
        Part("Enemies/Enemy", LevelEditType.Category.Enemy, "Enemy", "An armed enemy of the given team.", false, new Vector2(1, 2),
            p => { p.showTeam = true; p.part.team = "badguys"; p.showId = true; p.idNameOverride = "Crate Damage"; p.showActiveId = true; p.targetIdNameOverride = "Move Idle"; });
        // Force (1, 0) gives a starting intensity of 1 from Force X, and team "#FFFFFF" a white
        // colour in the #RRGGBB form the description names.
        Part("Building/Lamp", LevelEditType.Category.Decor, "Colored Lamp", "A lamp. Force X is the intensity, Team the colour (#RRGGBB).", false, new Vector2(0.5f, 0.5f),
            p => { p.showForce = true; p.forceNameOverride = "Intensity"; p.showTeam = true; p.part.force = new Vector2(1, 0); p.part.team = "#FFFFFF"; },
            g =>
            {
                g.AddComponent<Light2D>();
                g.AddComponent<ColorLampTag>();
                // The bulb is a child of the lamp with no sprite set; the glow is a child of the
                // bulb, so moving or hiding the bulb also moves or hides the glow.
                Transform bulb = Obj("Bulb", g.transform, typeof(SpriteRenderer)).transform;
                Obj("Glow", bulb, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = Art("Sprites/LampGlow");
            });
        Part("Misc/PlayerSpawn", LevelEditType.Category.Misc, "Player Spawn", "Where the player starts.", false, new Vector2(1, 2),
            p => { p.showId = true; p.idNameOverride = "Spawn Weapon"; p.part.id = 1; });
        Part("Triggers/ActivateZone", LevelEditType.Category.Trigger, "Activate Zone", "Activates its ID once when a body of the team enters.", true, new Vector2(2, 2),
            p => { p.showSize = true; p.showId = true; p.showTeam = true; p.part.id = 1; p.part.team = "goodguys"; });
        Part("Triggers/DelayedTrigger", LevelEditType.Category.Trigger, "Delayed Trigger", "When its ID is activated, activates the target ID after Force X seconds.", false, new Vector2(0.5f, 0.5f),
            p => { p.showId = true; p.showActiveId = true; p.showForce = true; p.forceNameOverride = "Delay"; p.part.force = new Vector2(1, 0); });

        // The other kinds LevelLoader configures, so that any level code can be edited.
        Part("Building/GroundPoint", LevelEditType.Category.Basic, "Ground Point", "One corner of a ground shape; points with the same ID make one shape.", false, new Vector2(0.5f, 0.5f),
            p => { p.showId = true; p.idNameOverride = "Shape ID"; });
        Part("Building/Water", LevelEditType.Category.Obstacle, "Water", "Water to swim in, hurting by ID points a second.", true, new Vector2(4, 2),
            p => { p.showSize = true; p.showId = true; p.idNameOverride = "Damage"; });
        Part("Building/MovingBelt", LevelEditType.Category.Obstacle, "Moving Belt", "Carries what stands on it at Force.", true, new Vector2(3, 0.5f),
            p => { p.showSize = true; p.fixedYSize = true; p.showForce = true; p.forceNameOverride = "Speed"; p.part.force = new Vector2(2, 0); });
        // The default id 69 is the one the description ties to pressing Q, so changing it here
        // changes that default.
        Part("Obstacles/QDoor", LevelEditType.Category.Obstacle, "Q Door", "A door that opens when Q is pressed near it (ID 69), or when its ID is activated.", true, new Vector2(0.5f, 3),
            p => { p.showSize = true; p.showId = true; p.showActiveId = true; p.targetIdNameOverride = "Speed"; p.showForce = true; p.forceNameOverride = "Open Pos"; p.part.activId = 2; p.part.id = 69; });
        // An empty callback leaves only Part's own defaults: the 1×1 size, team "" and the
        // constructor's values.
        Part("Obstacles/Saw", LevelEditType.Category.Obstacle, "Saw", "A spinning saw blade.", false, new Vector2(1, 1), p => { });
        // Force (3, 0) sets a three-second cooldown through Force X; Force Y is unused by the
        // description.
        Part("Obstacles/MiniCrateSpawner", LevelEditType.Category.Obstacle, "Crate Spawner", "Drops a small crate every Force X seconds.", false, new Vector2(1, 1),
            p => { p.showForce = true; p.forceNameOverride = "Cooldown"; p.part.force = new Vector2(3, 0); });
        Part("Enemies/Drone", LevelEditType.Category.Enemy, "Drone", "A flying drone of the given team.", false, new Vector2(1, 1),
            p => { p.showTeam = true; p.part.team = "badguys"; });
        Part("Enemies/WeaponChanger", LevelEditType.Category.Enemy, "Weapon Changer", "Gives enemies the weapon named in Team.", false, new Vector2(1, 1),
            p => { p.showTeam = true; p.showId = true; p.idNameOverride = "Give Weapon"; });
        Part("Enemies/MakeFollower", LevelEditType.Category.Enemy, "Make Follower", "Placed on an enemy, makes it follow the player and fight beside them.", false, new Vector2(0.5f, 0.5f), p => { });
        // The default team text "Text" is what the part shows until edited.
        Part("Decor/Text", LevelEditType.Category.Decor, "Text", "Shows the text typed in Team.", true, new Vector2(4, 1),
            p => { p.showSize = true; p.showTeam = true; p.part.team = "Text"; });
        Part("Misc/WepSpawn", LevelEditType.Category.Misc, "Weapon Spawn", "Places the weapon named in Team, with ID rounds.", false, new Vector2(1, 0.5f),
            p => { p.showTeam = true; p.showId = true; p.idNameOverride = "Ammo"; });
        Part("Misc/CamFinishPoint", LevelEditType.Category.Misc, "Camera Point", "A point of the camera tour at the end.", false, new Vector2(1, 1), p => { });
        Part("Misc/Volume", LevelEditType.Category.Misc, "Volume", "A post-processing area; ID is its blend distance.", true, new Vector2(4, 4),
            p => { p.showSize = true; p.showId = true; p.idNameOverride = "Blend"; });
        Part("Triggers/PushZone", LevelEditType.Category.Trigger, "Push Zone", "Pushes bodies inside by Force.", true, new Vector2(2, 2),
            p => { p.showSize = true; p.showForce = true; p.part.force = new Vector2(0, 10); });
        Part("Triggers/KillZone", LevelEditType.Category.Trigger, "Kill Zone", "Kills bodies that enter.", true, new Vector2(2, 2),
            p => { p.showSize = true; p.showId = true; p.idNameOverride = "Gib Head"; });
        Part("Triggers/TeleportZone", LevelEditType.Category.Trigger, "Teleport Zone", "Moves bodies that enter to Force.", true, new Vector2(2, 2),
            p => { p.showSize = true; p.showId = true; p.showForce = true; p.forceNameOverride = "Target"; });
        Part("Triggers/OxygenlessArea", LevelEditType.Category.Trigger, "No Oxygen Zone", "Bodies inside can't breathe.", true, new Vector2(2, 2),
            p => p.showSize = true);
        // Force (1, 0) makes the default cycle one second.
        Part("Triggers/TimedTrigger", LevelEditType.Category.Trigger, "Timed Trigger", "Activates the target ID every Force X seconds.", false, new Vector2(0.5f, 0.5f),
            p => { p.showId = true; p.showActiveId = true; p.showForce = true; p.forceNameOverride = "Cycle"; p.part.force = new Vector2(1, 0); });
        // Force (0, -25) is the default gravity vector.
        Part("Triggers/GravityTrigger", LevelEditType.Category.Trigger, "Gravity Trigger", "Sets gravity to Force when its ID is activated.", false, new Vector2(0.5f, 0.5f),
            p => { p.showId = true; p.showForce = true; p.forceNameOverride = "Gravity"; p.part.force = new Vector2(0, -25); });
        Part("Triggers/SpecialTrigger", LevelEditType.Category.Trigger, "Special Trigger", "Runs action Target ID with Force X and the Team text when its ID is activated.", false, new Vector2(0.5f, 0.5f),
            p => { p.showId = true; p.showActiveId = true; p.targetIdNameOverride = "Action"; p.showForce = true; p.forceNameOverride = "Number"; p.showTeam = true; });
        Part("Triggers/DoorPosChanger", LevelEditType.Category.Trigger, "Door Mover", "Moves the open position of the target door to Force.", false, new Vector2(0.5f, 0.5f),
            p => { p.showId = true; p.showActiveId = true; p.showForce = true; p.forceNameOverride = "Position"; });
        Part("Triggers/WeatherChanger", LevelEditType.Category.Trigger, "Weather Changer", "Sets weather Target ID (type) to Force X when its ID is activated.", false, new Vector2(0.5f, 0.5f),
            p => { p.showId = true; p.showActiveId = true; p.targetIdNameOverride = "Type"; p.showForce = true; p.forceNameOverride = "Value"; });
    }

    /// <summary>Registers "Editor/" + path: sprite, collider, category and part metadata.</summary>
    static void Part(string path, LevelEditType.Category category, string fullName, string description, bool tiled, Vector2 size,
        Action<LevelPartGame> fields, Action<GameObject> extra = null)
    {
        // For example, "Obstacles/Door" is registered as "Editor/Obstacles/Door", while the record
        // keeps "Obstacles/Door".
        Host.Prefab("Editor/" + path, () =>
        {
            // The object's name is the text after the last '/': "Obstacles/Door" gives "Door". A
            // path without '/' gives LastIndexOf -1, +1 = 0, which keeps the whole path.
            GameObject g = Obj(path.Substring(path.LastIndexOf('/') + 1));
            SpriteRenderer sr = g.AddComponent<SpriteRenderer>();
            // The sprite is looked up by that short name, so "Sprites/Door" serves
            // "Obstacles/Door"; two paths ending in the same name would share a sprite.
            sr.sprite = Art("Sprites/" + g.name);
            // Tiled parts repeat their sprite to fill `size` instead of stretching it, so resizing
            // them keeps the texture's scale.
            sr.drawMode = tiled ? SpriteDrawMode.Tiled : SpriteDrawMode.Simple;
            sr.size = size;
            BoxCollider2D col = g.AddComponent<BoxCollider2D>();
            col.size = size;
            // With autoTiling, the collider follows the tiled sprite's size when that changes;
            // untiled parts keep a fixed box of the starting size.
            col.autoTiling = tiled;
            g.AddComponent<LevelEditType>().category = category;
            LevelPartGame part = g.AddComponent<LevelPartGame>();
            part.fullName = fullName;
            part.description = description;
            // The record starts at the origin with rotation 0, the default size and an empty team.
            // Because `fields` runs after this line, its overrides win, as the Lamp's team
            // "#FFFFFF" replaces "" here.
            part.part = new LevelPart(Vector2.zero, 0f, path) { size = size, team = "" };
            fields(part);
            // `extra` runs last, after all the fields are set; when it is null, nothing more is
            // added.
            extra?.Invoke(g);
            return g;
        });
    }
}
