using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// What the pause menu, the music, the overlays and the secrets read from a game scene's
/// inspector: the pause menu's quotes and the plazma mode's sprites and sounds on the player.
/// (The plazma mode's music is src/Resources/MusicPref/*.json, loaded by the player.)
/// </summary>
public static partial class Scenes
{
    static readonly string[] Quotes =
    {
        "\"Stay low.\"", "\"Reload before you need to.\"", "\"Every body is a second chance.\"",
        "\"Aim for the head.\"", "\"Crates hide more than dust.\"", "\"Water slows everyone down.\"",
    };

    /// <summary>The pause menu's quotes: GameManager.Pause shows the current song instead of the
    /// entry at index 60, so the list holds more than 60.</summary>
    public static string[] PauseQuotes()
    {
        return Enumerable.Range(0, 64).Select(i => i == 60 ? "(the current song)" : Quotes[i % Quotes.Length]).ToArray();
    }

    /// <summary>The plazma mode's look and sounds that the konami sequence puts on.</summary>
    public static void PlazmaAssets(PlayerScript p)
    {
        p.plazmaGroundSprite = Art("Plazma/Ground");
        p.plazmaWallSprite = Art("Plazma/Wall");
        p.plazmaDot = Art("Plazma/CrossDot");
        p.plazmaLine = Art("Plazma/CrossLine");
        p.pbPainSounds = new List<AudioClip> { Clip("Sounds/Plazma/Pain1"), Clip("Sounds/Plazma/Pain2") };
        p.pbDeathSounds = new List<AudioClip> { Clip("Sounds/Plazma/Death") };
        p.pbAlienSounds = new List<AudioClip> { Clip("Sounds/Plazma/AlienPain1"), Clip("Sounds/Plazma/AlienPain2") };
        p.pbAlienDeaths = new List<AudioClip> { Clip("Sounds/Plazma/AlienDeath") };
        p.pbDoorStart = Clip("Sounds/Plazma/DoorStart");
        p.pbDoorLoop = Clip("Sounds/Plazma/DoorLoop");
        p.pbDoorStop = Clip("Sounds/Plazma/DoorStop");
        p.pbButton = Clip("Sounds/Plazma/Button");
    }
}
