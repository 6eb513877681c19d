using System;

namespace BillionWorlds.Core
{
    /// <summary>
    /// Cities, improvements, technologies and income.
    /// </summary>
    public partial class Battle
    {
        public void BuildImprovement(ImprovementTypeId improvementTypeId, string hexId, string playerId)
        {
            throw new NotImplementedException();
        }

        public void BuyTechnology(TechnologyTypeId technologyTypeId, string playerId)
        {
            throw new NotImplementedException();
        }

        public void UpgradeCity(string hexId, string playerId, CityUpgradeTypeId upgradeTypeId)
        {
            throw new NotImplementedException();
        }
    }
}
