using System;
using UnityEngine;
using UnityStub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty world with the game's assets, as the example builds them.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly Game Game;

    protected GameTest()
    {
        Engine.Reset();
        PlayerProxy.GlobalPlayerState = true;
        Game = new Game();
    }

    public void Dispose() => Engine.Reset();

    protected static T Find<T>(string name) => Game.Find<T>(name);

    protected static void Step(int frames = 1) => Engine.Step(frames);

    /// <summary>Presses a control for some frames, then releases it and runs one more.</summary>
    protected static void Hold(string path, int frames = 1)
    {
        InputHost.Press(path);
        Step(frames);
        InputHost.Release(path);
        Step();
    }

    protected static void Look(float x, float y)
    {
        InputHost.Set("<Mouse>/delta", new Vector2(x, y));
        Step(2);
    }
}
