/*
 * Builds buildable flying versions of three vanilla boats. Each one clones its source boat, gets a
 * storage chest, can be placed away from water, has the matching flight essence added to its build
 * cost, is registered on the hammer and gets a FlightController with a fuel efficiency. CreateAll
 * runs Create once for each entry of ShipVariants. The fuel prefabs must be registered first, or
 * the ship is built without the fuel requirement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FlyingShips.Components;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace FlyingShips.Prefabs;

public static class FlyingShipFactory
{
    /// <summary>
    /// Each entry lists the source prefab, the new prefab name, the display name, the storage grid
    /// width and height, the number of essence items added to the build cost and the prefab name of
    /// that essence.
    /// </summary>
    private static readonly (string source, string name, string display, int storageWidth, int storageHeight, int fuelCost, string fuelPrefabName)[] ShipVariants = new[]
    {
        ("Raft", "FlyingRaft", "Latajaca Tratwa", 3, 2, 5, "FlyingShipFuel_Weak"),
        ("Karve", "FlyingKarve", "Latajaca Karave", 4, 3, 10, "FlyingShipFuel"),
        ("VikingShip", "FlyingVikingShip", "Latajacy Langskip", 6, 4, 15, "FlyingShipFuel_Pure")
    };

    public static void CreateAll()
    {
        foreach (var s in ShipVariants)
        {
            // Each variant is built inside its own try block, so an exception in one is logged and
            // the others are still created.
            try { Create(s.source, s.name, s.display, s.storageWidth, s.storageHeight, s.fuelCost, s.fuelPrefabName); }
            catch (Exception ex) { Jotunn.Logger.LogError("Blad przy tworzeniu " + s.name + " z " + s.source + ": " + ex); }
        }
    }

    private static void Create(string sourceName, string newName, string displayName, int storageWidth, int storageHeight, int fuelCost, string fuelPrefabName)
    {
        var source = PrefabManager.Instance.GetPrefab(sourceName);
        if (source == null) { Jotunn.Logger.LogWarning("Nie znaleziono prefaba: " + sourceName); return; }
        // Returns early when the name is already registered, so calling CreateAll again does not
        // clone a second time.
        if (PrefabManager.Instance.GetPrefab(newName) != null) return;
        var sourcePiece = source.GetComponent<Piece>();
        if (sourcePiece == null) { Jotunn.Logger.LogWarning(sourceName + ": brak komponentu Piece"); return; }

        var clone = PrefabManager.Instance.CreateClonedPrefab(newName, source);
        ShipStorageHelper.Ensure(clone, "$fs_ship_storage_name", storageWidth, storageHeight);
        var piece = clone.GetComponent<Piece>();
        piece.m_waterPiece = false;
        piece.m_groundOnly = false;
        piece.m_noInWater = false;
        piece.m_name = displayName;
        piece.m_description = (sourcePiece.m_description ?? string.Empty) +
            $"\n<color=#8be9fd>$fs_ship_req {fuelCost} $item_esencja_lotu</color>" +
            "\n<color=#8be9fd>$fs_ship_controls</color>" +
            "\n<color=#8be9fd>$fs_ship_storage</color>";

        var requirements = new List<Piece.Requirement>();
        // Copies the source boat's costs into new Requirement objects and skips entries without an
        // item, so the clone's list can be extended without changing the source.
        foreach (var r in sourcePiece.m_resources)
            if (r.m_resItem != null)
                requirements.Add(new Piece.Requirement { m_resItem = r.m_resItem, m_amount = r.m_amount, m_recover = r.m_recover });

        var fuelPrefab = PrefabManager.Instance.GetPrefab(fuelPrefabName);
        if (fuelPrefab == null)
            Jotunn.Logger.LogWarning(newName + ": nie znaleziono prefabu '" + fuelPrefabName + "', brak wymagania Esencji Lotu.");
        else
        {
            var fuelItemDrop = fuelPrefab.GetComponent<ItemDrop>();
            if (fuelItemDrop == null)
                Jotunn.Logger.LogWarning(newName + ": '" + fuelPrefabName + "' nie ma komponentu ItemDrop.");
            else
                requirements.Add(new Piece.Requirement
                {
                    m_resItem = fuelItemDrop,
                    m_amount = fuelCost,
                    m_recover = true
                });
        }

        piece.m_resources = requirements.ToArray();

        var pieceConfig = new PieceConfig
        {
            Name = displayName,
            Description = piece.m_description,
            PieceTable = "_HammerPieceTable",
            Icon = sourcePiece.m_icon
        };
        var customPiece = new CustomPiece(clone, false, pieceConfig);
        PieceManager.Instance.AddPiece(customPiece);

        var flightController = clone.GetComponent<FlightController>();
        if (flightController == null) flightController = clone.AddComponent<FlightController>();

        // Chosen by the new prefab name rather than by the tuple; an unlisted name gets 1.0, the
        // same value as the raft.
        flightController.FuelEfficiency = newName switch
        {
            "FlyingRaft"     => 1.0f,
            "FlyingKarve"    => 0.7f,
            "FlyingVikingShip" => 0.5f,
            _                => 1.0f
        };
    }
}
