using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FlyingShips.Components;
using FlyingShips.Flight;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FlyingShips.Tests;

/// <summary>
/// The world brought up as example/ brings it up, with the plug-in loaded as BepInEx loads it and the local player
/// spawned; the settings file starts from the given text, or from none. Disposing unloads the plug-in.
/// </summary>
public sealed class World : IDisposable
{
    public static readonly string ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", FlyingShipsMod.ModGUID + ".cfg");
    public readonly FlyingShipsMod Mod;
    public Ship Ship;

    public World(string config = null)
    {
        GameWorld.Create();
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        if (config == null) File.Delete(ConfigPath);
        else File.WriteAllText(ConfigPath, config);
        Mod = new GameObject("BepInEx_Manager").AddComponent<FlyingShipsMod>();
        GameWorld.Start();
        GameWorld.SpawnPlayer();
    }

    public void Dispose() => UnityEngine.Object.DestroyImmediate(Mod.gameObject);

    public Player Player => Player.m_localPlayer;
    public Inventory Bag => Player.m_localPlayer.GetInventory();
    public Inventory Storage => FlightFuel.GetShipInventory(Ship);
    public FlightController Flight => Ship.GetComponent<FlightController>();
    public Rigidbody Body => Ship.GetComponent<Rigidbody>();
    public float Speed => new Vector3(Body.linearVelocity.x, 0f, Body.linearVelocity.z).magnitude;
    public float Height => Ship.transform.position.y - ZoneSystem.instance.GetGroundHeight(Ship.transform.position);
    public List<string> Messages => MessageHud.instance.m_messages.Select(m => m.text).ToList();
    public List<string> Effects => Player.GetSEMan().GetStatusEffects().Select(se => se.m_name).ToList();

    public Ship Build(string piece = "FlyingRaft") => Ship = GameWorld.Build(piece, Vector3.zero);

    public void Hold(float seconds, params KeyCode[] keys)
    {
        foreach (var key in keys) Input.HeldKeys.Add(key);
        Engine.Run(seconds);
        Input.HeldKeys.Clear();
    }

    /// <summary>Builds the ship, puts fuel in its storage, presses PageUp and climbs for the given seconds.</summary>
    public void TakeOff(string piece = "FlyingRaft", string fuel = "FlyingShipFuel", int amount = 5, float climb = 0.1f)
    {
        Build(piece);
        if (amount > 0) Storage.AddItem(fuel, amount);
        Hold(climb, KeyCode.PageUp);
    }

    /// <summary>Steps until the condition holds, for at most the given seconds; returns the seconds taken.</summary>
    public float Until(Func<bool> condition, float seconds)
    {
        float start = Time.time;
        while (!condition() && Time.time - start < seconds) Engine.Step();
        Assert.True(condition(), "condition not reached in " + seconds + " s");
        return Time.time - start;
    }
}
