using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

/// <summary>
/// The play-test scene "LevelLoader": the game's base (camera, managers, HUD, player, mission, with
/// the way back to the editor) and the LevelLoader that turns SceneLoader.main.levelEditString, the
/// level code's JSON that the editor's PlayTest leaves there, into the level.
/// </summary>
public static partial class Scenes
{
    static partial void RegisterLoader()
    {
        PartPrefabs.Register();
        Scene("LevelLoader", BuildLevelLoaderScene);
    }

    static void BuildLevelLoaderScene()
    {
        // Its Start runs first (execution order -60), so it places the parts, the player spawn and
        // the camera points before the player, the managers and the mission look at the level.
        GameObject loaderObj = Obj("LevelLoader");
        Light2D globalLight = Obj("Global Light", null, typeof(Light2D)).GetComponent<Light2D>();
        GameParts game = GameBase(Vector2.zero, canGoToEditor: true);
        game.camera.gameObject.AddComponent<PixelCamFix>();
        LevelLoader loader = loaderObj.AddComponent<LevelLoader>();
        loader.globalLight = globalLight;
        loader.moveBod = game.body.transform.root;
        loader.plr = game.player;
    }
}
