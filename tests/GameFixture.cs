using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts the program afresh, as the example does, and fails on a logged error.</summary>
public abstract class GameTest : System.IDisposable
{
    protected GameTest()
    {
        Host.Reset();
        Scenes.Register();
        Host.Load(Scenes.First);
    }

    protected static void Step(int frames = 1) { Host.Step(frames); }

    protected static string Run(string command) { return Program.Run(command); }

    /// <summary>The menu writes the default settings and bindings on its first start; then the
    /// mission loads and settles. The player's body.</summary>
    protected internal static BodyScript Mission()
    {
        Run("load LevelSelect");
        Step(2);
        Run("load Mission1");
        Step(30);
        return PlayerScript.player.bodyScript;
    }

    /// <summary>One click of the fire button at a world point, with the mouse kept on it.</summary>
    protected internal static void Click(Vector2 at)
    {
        Host.MouseWorld(at);
        Host.Press(KeyCode.Mouse0);
        Step();
    }

    protected static T Find<T>(string name) where T : Component
    {
        GameObject g = Host.Find(name, true);
        Assert.True(g != null, "no object named " + name);
        return g.GetComponent<T>();
    }

    /// <summary>Holds the mouse over a world point for some frames while the camera moves.</summary>
    protected internal static void Aim(Vector2 at, int frames = 15)
    {
        Host.MouseWorld(at);
        Step(frames);
    }

    /// <summary>What an action prints to standard output.</summary>
    protected static string Console(Action action)
    {
        TextWriter old = System.Console.Out;
        StringWriter w = new StringWriter();
        System.Console.SetOut(w);
        try { action(); }
        finally { System.Console.SetOut(old); }
        return w.ToString();
    }

    public void Dispose()
    {
        Assert.True(Host.Errors.Count == 0, "logged: " + string.Join("\n", Host.Errors.Take(3)));
    }
}
