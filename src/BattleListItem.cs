/*
 * One row of the multiplayer battle list. onUpdateItem takes the battle at the given index in the
 * client's list, names the object Battle<index> and writes the battle's id, type, map size and
 * player names. Select hands that battle to the first MainMenu found and opens its info. Play
 * requests a multiplayer game with the battle's id and loads scene 1.
 */
using System.Linq;
using BillionWorlds.Core;
using BillionWorlds.Core.Models;
using Mosframe;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// One battle of the multiplayer battle list.
/// </summary>
public class BattleListItem : MonoBehaviour, IDynamicScrollViewItem
{
    /// <summary>
    /// Set only by onUpdateItem, so Select and Play act on the battle of the row that was last
    /// filled.
    /// </summary>
    private Battle _battle;

    public void onUpdateItem(int index)
    {
        _battle = GameManager.Current.GlobalGameClient.AllPlayerBattles[index];
        gameObject.name = "Battle" + index;
        GetComponent<Text>().text = string.Format("{0} {1} {2}x{3}: {4}", _battle.Id, _battle.BattleType, _battle.Map.Width, _battle.Map.Height,
            string.Join(", ", _battle.Players.Select(p => p.OwningPlayerName)));
    }

    public void Select()
    {
        var menu = FindObjectsOfType<MainMenu>()[0];
        menu.CurrentBattleInfo = _battle;
        menu.OpenBattleInfo();
    }

    public void Play()
    {
        GameManager.Current.GameParameters = new NewGameContainer { IsMultiplayer = true, GameMultiplayerID = _battle.Id };
        SceneManager.LoadScene(1);
    }
}
