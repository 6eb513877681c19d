/*
 * Links a hex object to its core hex, its unit object and its city labels.
 */
using BillionWorlds.Core;
using UnityEngine;
using UnityEngine.UI;

public class HexInfo : MonoBehaviour
{
    public Hex CoreHex;
    public GameObject HexUnit;

    public Text CitySize;
    public Text CityName;
    public Text NextLevelPopulation;
    public Slider CityPopulation;
    public Slider CityUnitSupply;

    public int debugCurrentDistance = -1;

    internal Text Distance;

    private void Update()
    {
        // The label is cleared unless debug mode is on and a distance of 0 or more is set.
        Distance.text = GameManager.DebugMode && debugCurrentDistance >= 0 ? debugCurrentDistance.ToString() : string.Empty;
    }
}
