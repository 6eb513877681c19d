/*
 * Renders a map, and optionally a battle, as plain game objects. RenderMap creates one object per
 * hex, keyed by hex id, and every other method finds hex objects through that dictionary, so
 * RenderMap must run first. Hex names reflect terrain, improvement, city site and fog for the
 * local player. Units, borders, city labels and action markers are added as children of hex
 * objects. The map-only constructor leaves the battle null, so methods that read players or cities
 * need the battle constructor.
 */
using System.Collections.Generic;
using BillionWorlds.Core;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each value's name becomes the name of the marker object that CreateGameObjectAction adds.
/// </summary>
public enum ActionType { Selected, Move, Attack }

/// <summary>
/// Draws a map or a battle with game objects made in code: hexes, city labels, borders, units and highlights.
/// </summary>
public class MapHelper
{
    private readonly bool _disableFogOfWar;
    private readonly Battle _battle;
    private readonly string _localPlayerId;
    private readonly Map _map;
    /// <summary>
    /// Border objects by hex id, created on first activation and toggled afterwards.
    /// </summary>
    private readonly Dictionary<string, GameObject> _borders = new Dictionary<string, GameObject>();

    public Dictionary<string, GameObject> CurrentGameObjectHexesMap = new Dictionary<string, GameObject>();

    public MapHelper(bool disableFogOfWar, Battle battle, string localPlayerId)
        : this(disableFogOfWar, battle.Map)
    {
        _battle = battle;
        _localPlayerId = localPlayerId;
    }

    public MapHelper(bool disableFogOfWar, Map map)
    {
        _disableFogOfWar = disableFogOfWar;
        _map = map;
    }

    public void CreateGameObjectHexMap()
    {
        RenderMap(_map);
    }

    public void RenderMap(Map map)
    {
        var root = new GameObject("HexMap");
        foreach (var hex in map.AllHexes)
        {
            var hexObject = Child(root, "Hex");
            hexObject.transform.position = GetHexPosition(hex);
            // The collider matches one hex: width 1 and height 0.866, the row spacing that
            // GetHexPosition uses.
            hexObject.AddComponent<BoxCollider>().size = new Vector3(1, 0.866f, 0);
            var info = hexObject.AddComponent<HexInfo>();
            info.CoreHex = hex;
            info.Distance = Child(hexObject, "Distance").AddComponent<Text>();
            // The object is registered before ReplaceGameObjectHex is called, because that method
            // looks it up by id.
            CurrentGameObjectHexesMap[hex.Id] = hexObject;
            ReplaceGameObjectHex(hex);
        }
    }

    public void AddGameObjectUnitsToMap()
    {
        foreach (var player in _battle.Players)
        {
            foreach (var unit in player.Units)
            {
                if (!unit.IsDestroyed)
                {
                    // A multiplier of 1 keeps the shield hidden, since the shield shows only above
                    // 1.
                    CreateGameObjectUnit(_map.GetHex(unit.Location), unit.IsEmbarked, unit.UnitTypeId, unit.OwningPlayer, unit.Health.ToString(), 1);
                }
            }
        }
    }

    public void InitAllBorders()
    {
        foreach (var city in _battle.AllEstablishedCities.Keys)
        {
            ActivateBordersForCity(_map.GetHex(city), true);
        }
    }

    public void ActivateBordersForCity(Hex cityHex, bool active)
    {
        foreach (var hex in _map.AllHexes)
        {
            // Every map hex is checked; only those whose OwnedByCity is this city's hex id get a
            // border.
            if (hex.OwnedByCity == cityHex.Id)
            {
                GameObject border;
                if (!_borders.TryGetValue(hex.Id, out border))
                {
                    border = Child(CurrentGameObjectHexesMap[hex.Id], "Border");
                    _borders[hex.Id] = border;
                }
                border.SetActive(active);
            }
        }
    }

    /// <summary>
    /// Brings the hex's object up to date in place: its name, and the labels of a city that has become visible.
    /// </summary>
    public void ReplaceGameObjectHex(Hex hex)
    {
        var hexObject = CurrentGameObjectHexesMap[hex.Id];
        var info = hexObject.GetComponent<HexInfo>();
        // An undiscovered hex is named Fog unless fog is disabled. Otherwise the name joins the
        // terrain, the improvement and an unestablished city site, so a Hills hex with Gold
        // becomes "Hills+Gold". Without a battle, every city site gets +CitySite.
        hexObject.name = !_disableFogOfWar && !hex.DiscoveredByPlayer(_localPlayerId) ? "Fog"
            : hex.HexTypeId + (hex.BuiltImprovement == ImprovementTypeId.None ? string.Empty : "+" + hex.BuiltImprovement)
            + (_map.Cities.Contains(hex.Id) && (_battle == null || !_battle.AllEstablishedCities.ContainsKey(hex.Id)) ? "+CitySite" : string.Empty);
        // Labels are made only once, and only for an established city no longer in fog, so calling
        // this again after discovery adds them.
        if (info.CityName == null && hexObject.name != "Fog" && _battle != null && _battle.AllEstablishedCities.ContainsKey(hex.Id))
        {
            info.CityName = Child(hexObject, "CityName").AddComponent<Text>();
            info.CitySize = Child(hexObject, "CitySize").AddComponent<Text>();
            info.NextLevelPopulation = Child(hexObject, "NextLevelPopulation").AddComponent<Text>();
            info.CityPopulation = Child(hexObject, "CityPopulation").AddComponent<Slider>();
            info.CityUnitSupply = Child(hexObject, "CityUnitSupply").AddComponent<Slider>();
        }
    }

    /// <summary>
    /// Re-evaluates every hex, so fog names and city labels catch up with what the local player has
    /// discovered.
    /// </summary>
    public void DiscoverMap()
    {
        foreach (var hex in _map.AllHexes)
        {
            ReplaceGameObjectHex(hex);
        }
    }

    /// <summary>
    /// Odd-r layout: odd rows are shifted half a hex to the right.
    /// </summary>
    public Vector3 GetHexPosition(Hex hex)
    {
        // Rows step down by 0.866; for X 2 and Y 1 the position is (2.5, -0.866).
        return new Vector3(hex.X + (hex.Y % 2) * 0.5f, -hex.Y * 0.866f, 0);
    }

    public GameObject CreateGameObjectUnit(Hex hex, bool embarked, UnitTypeId unitTypeId, string playerId, string healthText, float defensiveMultiplier)
    {
        var hexObject = CurrentGameObjectHexesMap[hex.Id];
        var unitObject = Child(hexObject, unitTypeId + " " + playerId + (embarked ? " embarked" : string.Empty));
        unitObject.AddComponent<Animator>();
        var unitInfo = unitObject.AddComponent<UnitInfo>();
        // The health label is the unit's first Text.
        unitInfo.Health = Child(unitObject, "Health").AddComponent<Text>();
        unitInfo.Health.text = healthText;
        unitInfo.Shield = Child(unitObject, "Shield");
        unitInfo.UpdateUnitShield(defensiveMultiplier);
        // The hex records only this newest unit object as its HexUnit.
        hexObject.GetComponent<HexInfo>().HexUnit = unitObject;
        return unitObject;
    }

    public void UpdateUnitObjectShield(string hexId, float multiplier)
    {
        // A killed unit may still hold the hex without an object.
        var unitObject = CurrentGameObjectHexesMap[hexId].GetComponent<HexInfo>().HexUnit;
        if (unitObject != null)
        {
            unitObject.GetComponent<UnitInfo>().UpdateUnitShield(multiplier);
        }
    }

    public GameObject CreateGameObjectAction(Hex hex, ActionType actionType)
    {
        // The marker is named after the action, such as Attack, and sits at the hex's position.
        return Child(CurrentGameObjectHexesMap[hex.Id], actionType.ToString());
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        // The child is positioned before parenting so it starts at the parent's world position.
        child.transform.position = parent.transform.position;
        child.transform.parent = parent.transform;
        return child;
    }
}
