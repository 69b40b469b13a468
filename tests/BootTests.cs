// The start job: GameMain boots on the engine stand-in through the sample bundles to the Lua game.
using System;
using System.IO;
using NUnit.Framework;
using UnityEngine;

public class BootTests
{
    [Test]
    public void GameMainBootsToLuaAndTearsDown()
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            Host.Boot();
            EngineLoop.Quit();
        }
        finally { Console.SetOut(console); }
        string log = output.ToString();
        int start = log.IndexOf("Lua StartGame"), update = log.IndexOf("Lua Update 1 "), destroy = log.IndexOf("Lua DestroyGame");
        Assert.That(start, Is.GreaterThan(log.IndexOf("LuaFileManager: 2 scripts")), log);
        Assert.That(update, Is.GreaterThan(start), log);
        Assert.That(destroy, Is.GreaterThan(update), log);
    }
}
