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

    protected static T Find<T>(string name) where T : Component
    {
        GameObject g = Host.Find(name, true);
        Assert.True(g != null, "no object named " + name);
        return g.GetComponent<T>();
    }

    public void Dispose()
    {
        Assert.True(Host.Errors.Count == 0, "logged: " + string.Join("\n", Host.Errors.Take(3)));
    }
}
