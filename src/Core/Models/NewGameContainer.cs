/*
 * Carries a new game's settings: the multiplayer flag and id, map settings, number of AI
 * opponents, turns and game type.
 */
namespace BillionWorlds.Core.Models
{
    public class NewGameContainer
    {
        public bool IsMultiplayer { get; set; }
        public string GameMultiplayerID { get; set; }
        public MapSettings MapSettings { get; set; }
        public int OpponentsAI { get; set; }
        public int Turns { get; set; }
        public BattleType GameType { get; set; }
    }
}
