// The host's part, as BepInEx and the game would play it: brings up the game's stand-in world, loads FlyingShipsMod
// as BepInEx does, starts the world, spawns the local player, then plays the player's actions from standard input,
// one a line, in simulated time. The plug-in's messages print as the game shows them; a status line once a second.
using System;
using System.Globalization;
using System.Linq;
using FlyingShips;
using FlyingShips.Components;
using FlyingShips.Flight;
using UnityEngine;

// Reads one action per line and applies it to the world between reads. Only hold and wait move
// time on, through Run, which steps the engine one fixed step at a time and prints a status line
// on each whole second. The actions share player and ship: ship stays null until a build succeeds,
// and give ship, take, leave and hit are refused until then. Bad keys, items, recipes, pieces or
// numbers throw, print as a bad argument, and the loop reads on.
GameWorld.Create();
new GameObject("BepInEx_Manager").AddComponent<FlyingShipsMod>();
GameWorld.Start();
var player = GameWorld.SpawnPlayer();
Ship ship = null;
// Due time of the next status line. It moves by exactly one second per line, so lines fall on
// whole seconds however the runs are split.
float nextStatus = 1f;

void Run(float seconds)
{
    // Rounds the span to whole steps: with a 0.02 s step, 1.5 s gives 75 steps, and a span under
    // half a step gives none.
    for (int i = (int)Math.Round(seconds / Time.fixedDeltaTime); i > 0; i--)
    {
        Engine.Step();
        // The 1e-4 slack stops float error from pushing a line one step late when the summed steps
        // read 0.99999 instead of 1.
        if (Time.time + 1e-4f < nextStatus) continue;
        nextStatus += 1f;
        Status();
    }
}

void Status()
{
    var flight = ship != null ? ship.GetComponent<FlightController>() : null;
    if (flight == null) return;
    var body = ship.GetComponent<Rigidbody>();
    // The second recorded GUI draw is reported as the fill, by its width and colour; with fewer
    // than two draws it prints hidden.
    var fill = GUI.Draws.Count > 1 ? $"{GUI.Draws[1].rect.width:F0}px {GUI.Draws[1].color}" : "hidden";
    var effects = string.Join(", ", player.GetSEMan().GetStatusEffects().Select(se => se.m_name));
    Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
        "t={0:F0}s height={1:F1}m forward={2:F1}m/s vertical={3:F1}m/s heading={4:F0} flying={5} forced={6} glow={7:F1} " +
        "fuelTimer={8:F1}s fuel ship={9} player={10} hud={11} effects=[{12}] sound={13} health={14:F0}",
        Time.time, ship.transform.position.y - ZoneSystem.instance.GetGroundHeight(ship.transform.position),
        Vector3.Dot(body.linearVelocity, ship.transform.forward), body.linearVelocity.y, ship.transform.eulerAngles.y,
        flight.IsFlying, flight.ForcedDescent, flight.Glow != null ? flight.Glow.intensity : 0f, flight.FuelTimer,
        FlightFuel.CountFuel(FlightFuel.GetShipInventory(ship)), FlightFuel.CountFuel(player.GetInventory()), fill, effects,
        ship.gameObject.GetComponents<AudioSource>().Any(a => a.isPlaying) ? "on" : "off", ship.GetComponent<WearNTear>().m_health));
}

void PrintInventory() => Console.WriteLine("inventory: " + string.Join(", ", player.GetInventory().GetAllItems()
    .Select(i => Localization.instance.Localize(i.m_shared.m_name) + " x" + i.m_stack)));

// Key names must match KeyCode's case, and None is refused; a plain number also parses, as the
// KeyCode with that value.
KeyCode Key(string name) => Enum.TryParse<KeyCode>(name, out var key) && key != KeyCode.None ? key : throw new ArgumentException("unknown key " + name);
// NaN fails the s >= 0 test, so it is refused as a negative time.
float Seconds(string text) => float.Parse(text, CultureInfo.InvariantCulture) is var s && s >= 0 ? s : throw new ArgumentException("negative time");

string line;
while ((line = Console.ReadLine()) != null)
{
    var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (a.Length == 0 || a[0].StartsWith("#")) continue;
    Console.WriteLine("> " + line.Trim());
    try
    {
        switch (a[0])
        {
            case "lang" when a.Length == 2 && (a[1] == "English" || a[1] == "Polish"):
                Localization.instance.SetLanguage(a[1]);
                break;
            case "build" when a.Length == 2:
                ship = GameWorld.Build(a[1], Vector3.zero) ?? throw new ArgumentException("no piece " + a[1] + " in the hammer's table");
                break;
            // && binds tighter than ||, so give player always qualifies, while give ship needs a
            // built ship.
            case "give" when a.Length == 4 && (a[1] == "player" || a[1] == "ship" && ship != null):
                var inventory = a[1] == "ship" ? FlightFuel.GetShipInventory(ship) : player.GetInventory();
                if (ObjectDB.instance.GetItemPrefab(a[2]) == null) throw new ArgumentException("unknown item " + a[2]);
                // A full inventory prints a message instead of throwing; a count that isn't an int
                // throws and is caught below.
                if (!inventory.AddItem(a[2], int.Parse(a[3]))) Console.WriteLine("no room for " + a[3] + " " + a[2]);
                break;
            case "craft" when a.Length == 2:
                if (ObjectDB.instance.GetRecipe(a[1]) == null) throw new ArgumentException("no recipe for " + a[1]);
                InventoryGui.instance.Craft(player, a[1]);
                PrintInventory();
                break;
            case "hold" when a.Length == 3:
                // Every key and the time are parsed before any key is pressed, so a bad argument
                // leaves nothing held; keys join with +, as in W+Space 2.
                var keys = a[1].Split('+').Select(Key).ToList();
                float seconds = Seconds(a[2]);
                keys.ForEach(k => Input.HeldKeys.Add(k));
                Run(seconds);
                Input.HeldKeys.Clear();
                // One more step after release lets the world see the keys up before the next
                // action runs.
                Run(Time.fixedDeltaTime);
                break;
            case "wait" when a.Length == 2:
                Run(Seconds(a[1]));
                break;
            case "leave" when ship != null:
                player.StopShipControl();
                break;
            case "take" when ship != null:
                player.StartShipControl(ship);
                break;
            case "hit" when a.Length == 2 && ship != null:
                ship.GetComponent<WearNTear>().Damage(new HitData { m_damage = float.Parse(a[1], CultureInfo.InvariantCulture) });
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "health {0:F0}", ship.GetComponent<WearNTear>().m_health));
                break;
            case "relog":
                player = GameWorld.Relog();
                PrintInventory();
                break;
            default:
                Console.WriteLine("unknown action or bad arguments: " + line.Trim());
                break;
        }
    }
    catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
    {
        Console.WriteLine("bad argument: " + ex.Message);
    }
}
