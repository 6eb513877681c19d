/*
 * A player's public record: id, display name, games played, wins, losses and whether they are
 * online.
 */
namespace BillionWorlds.Core.Models
{
    public class PlayerInfo
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public int Played { get; set; }
        public int Wins { get; set; }
        public int Losses { get; set; }
        public bool Online { get; set; }
    }
}
