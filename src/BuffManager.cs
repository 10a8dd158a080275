/*
 * Keeps bonus values for each skill type, each type holding a list of ID/value entries, in a
 * dictionary that Init takes over from the player's saved info. Init then empties the
 * summon-related lists. SetPlusValue inserts or overwrites an entry by skill ID. GetPlusValue sums
 * a type's entries, optionally only those with one ID, onto a base of 1 for multipliers or 0
 * otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class BattlePlusValue
{
    public string ID = null; // SkillTable ID
    public float Value = 0f; // (1.0f === "100%", 0.f === "0%")
}

public class BuffManager
{
    [Serializable]
    public class SkillTypeComparer : IEqualityComparer<E_SkillType>
    {
        public bool Equals (E_SkillType x, E_SkillType y)
        {
            return x == y;
        }
     
        public int GetHashCode (E_SkillType obj)
        {
            return obj.GetHashCode();
        }
    }

    /// <summary>
    /// Init replaces this object, along with its comparer, with the saved dictionary by reference.
    /// Later writes therefore go into the saved info itself.
    /// </summary>
    public Dictionary<E_SkillType, List<BattlePlusValue>> SkillValues = new Dictionary<E_SkillType, List<BattlePlusValue>>(100, new SkillTypeComparer());

    /// <summary>
    /// Yields nothing and ends after one step, so a MEC coroutine runner finishes it at once.
    /// </summary>
    public IEnumerator<float> Init()
    {
        SkillValues = PlayerSave.Instance.Info.SkillValues;
        RemoveSummonEffect();

        yield break;
    }

    /// <summary>
    /// Empties the lists but keeps their keys. GetPlusValue then finds the type with no entries and
    /// returns only its base value.
    /// </summary>
    private void RemoveSummonEffect()
    {
        List<BattlePlusValue> temp;

        if (SkillValues.TryGetValue(E_SkillType.ClickDamage_bySummon, out temp))
        {
            SkillValues[E_SkillType.ClickDamage_bySummon].Clear();
        }
        if (SkillValues.TryGetValue(E_SkillType.ClickCriticalChance_bySummon, out temp))
        {
            SkillValues[E_SkillType.ClickCriticalChance_bySummon].Clear();
        }
        if (SkillValues.TryGetValue(E_SkillType.StarFallChance_bySummon, out temp))
        {
            SkillValues[E_SkillType.StarFallChance_bySummon].Clear();
        }
        if (SkillValues.TryGetValue(E_SkillType.AllPartnerDamage_bySummon, out temp))
        {
            SkillValues[E_SkillType.AllPartnerDamage_bySummon].Clear();
        }
        if (SkillValues.TryGetValue(E_SkillType.PartnerInvincible, out temp))
        {
            SkillValues[E_SkillType.PartnerInvincible].Clear();
        }
        if (SkillValues.TryGetValue(E_SkillType.Cat2Cute, out temp))
        {
            SkillValues[E_SkillType.Cat2Cute].Clear();
        }
    }

    /// <summary>
    /// Returns the entry's index in its type's list. A new type gets a one-item list and index 0.
    /// With two entries and a new ID, the entry is appended and 2 is returned. With an existing ID,
    /// only Value is overwritten and that entry's index is returned.
    /// </summary>
    public int SetPlusValue(E_SkillType _type, string _skillId, float _value)
    {
        int i = -1;
        List<BattlePlusValue> value;
        BattlePlusValue tempValue = null;

        if (!SkillValues.TryGetValue(_type, out value))
        {
            List<BattlePlusValue> newSkillList = new List<BattlePlusValue>();
            tempValue = new BattlePlusValue();
            tempValue.ID = _skillId;
            tempValue.Value = _value;
            newSkillList.Add(tempValue);
            SkillValues.Add(_type, newSkillList);
            i = 0;
        }
        else
        {
            i = value.FindIndex(x => x.ID.Equals(_skillId));
            if (i < 0)
            {
                tempValue = new BattlePlusValue();
                tempValue.ID = _skillId;
                tempValue.Value = _value;
                SkillValues[_type].Add(tempValue);
                i = SkillValues[_type].Count - 1;
            }
            else
            {
                SkillValues[_type][i].Value = _value;
            }
        }
        return i;
    }

    // Compare to ID second
    public float GetPlusValue(E_SkillType _type, bool _isMagnification = true, string _skillId = null)
    {
        // Base value: 1 for a multiplier, so entries of 0.2 and 0.3 give 1.5, that is 150%; 0 for
        // a plain sum, which gives 0.5.
        float value = _isMagnification ? 1f : 0;
        List<BattlePlusValue> type;
        bool exit = SkillValues.TryGetValue(_type, out type);
        if (type != null && !string.IsNullOrEmpty(_skillId))
        {
            type = type.FindAll(x => x.ID == _skillId);
            if (type == null)
                exit = false;
        }
        // An absent type skips the loop and returns the base.
        if (exit)
        {
            for (int i = 0; i < type.Count; ++i)
            {
                value += type[i].Value;
            }
        }
        return value;
    }
    
}
