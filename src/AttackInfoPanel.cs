/*
 * Shows an attack's expected damage to the defender and to the attacker as two lines of the
 * DamageText label.
 */
using BillionWorlds.Core;
using UnityEngine;
using UnityEngine.UI;

public class AttackInfoPanel : MonoBehaviour
{
    public Text DamageText;

    public void UpdateAttackInfoPanel(AttackInfo info)
    {
        DamageText.text = "Damage to defender: " + info.DamageToDefender + "\nDamage to attacker: " + info.DamageToAttacker;
    }
}
