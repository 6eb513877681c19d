using UnityEngine;
using UnityEngine.UI;

public class UnitInfo : MonoBehaviour
{
    public enum AnimationState { select, attack, damage, attack_damage, damage_attack, attack_die, damage_die }

    /// <summary>
    /// A plain integer: the game reads the previous health from it.
    /// </summary>
    public Text Health;

    internal GameObject Shield;

    public void PlayAnimation(AnimationState state)
    {
        GetComponent<Animator>().Play(state.ToString());
        // The die animations end by removing the unit.
        if (state == AnimationState.attack_die || state == AnimationState.damage_die)
        {
            DestroyObject();
        }
    }

    public void UpdateUnitShield(float defensiveMultiplier)
    {
        Shield.SetActive(defensiveMultiplier > 1);
    }

    public void DestroyObject()
    {
        transform.parent.GetComponent<HexInfo>().HexUnit = null;
        Destroy(gameObject);
    }
}
