/*
 * Event data of the game client. MacroEventArgs says which account or list request finished and
 * whether it succeeded. GameEventArgs reports a created or joined battle, with its id in the
 * matching data field.
 */
namespace BillionWorlds.Core.Client
{
    public enum MacroEventType { PlayerLogin, PlayerRegister, GetFriends, AddFriend, GetPlayerBattles }

    public enum GameEventType { BattleCreated, PlayerJoinedBattle }

    public class MacroEventArgs
    {
        public MacroEventType Type { get; set; }
        public bool Success { get; set; }
    }

    public class BattleIdData
    {
        public string BattleId { get; set; }
    }

    public class GameEventArgs
    {
        public GameEventType Type { get; set; }
        public BattleIdData BattleCreatedData { get; set; }
        public BattleIdData JoinedBattleData { get; set; }
    }
}
