/*
 * Starts in the first scene, presses a key, and checks that the menu loads, that gravity is set,
 * and that one SceneLoader and one ErrorDetector exist.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void AnyKeyFadesOutAndLoadsTheMainMenuWithOneSceneLoader()
    {
        Assert.Equal(Scenes.First, Host.ActiveScene);
        Step(10);
        Assert.Single(Object.FindObjectsOfType<SceneLoader>());
        Assert.Equal(new Vector2(0, -25), Physics2D.gravity);
        Run("press Space");
        Step(60);
        Assert.Equal("LevelSelect", Host.ActiveScene);
        Assert.Single(Object.FindObjectsOfType<SceneLoader>());
        Assert.Single(Object.FindObjectsOfType<ErrorDetector>());
        // Loading the menu again must still leave a single SceneLoader.
        Run("load LevelSelect");
        Step(5);
        Assert.Single(Object.FindObjectsOfType<SceneLoader>());
    }
}
