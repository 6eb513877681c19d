/*
 * Writes one standings line per player into StandingsText, with name, kingdom, points, cities and
 * surviving units, then names the winner if one is given.
 */
using System.Linq;
using System.Text;
using BillionWorlds.Core;
using UnityEngine;
using UnityEngine.UI;

public class EndGameInfo : MonoBehaviour
{
    public Text StandingsText;

    public void AddPlayerInfo(Battle battle, string winnerId)
    {
        var standings = new StringBuilder();
        foreach (var player in battle.Players)
        {
            // Destroyed units are left out of the unit count.
            standings.AppendLine(string.Format("{0} ({1}): {2} points, {3} cities, {4} units", player.OwningPlayerName,
                KingdomType.LookupType(player.RulerOfKingdom).Name, player.VictoryPoints, player.Cities.Count, player.Units.Count(u => !u.IsDestroyed)));
        }
        // A null or empty winnerId leaves the winner line out.
        if (!string.IsNullOrEmpty(winnerId))
        {
            standings.Append("Winner: " + battle.GetPlayerContext(winnerId).OwningPlayerName);
        }
        StandingsText.text = standings.ToString();
    }
}
