/*
 * Computes the game's balance numbers from tuning values, read by key from
 * MainInfo.Instance.Parameter, together with the player's saved level, story round and miles: hero
 * and partner damage, enemy HP, crystal income, and upgrade, skill and revival costs. Most results
 * build on _MaximumDPSFomula. Hero DPS scales it, enemy HP multiplies it by a battle-time factor
 * and a difficulty factor, and crystal income multiplies it by a rate. GameTime turns that rate
 * into a price, so every upgrade cost goes through MaximumCrystalCostLVBase. All members are
 * static and keep no state, so a result changes only when the parameters or the save data change.
 */
using UnityEngine;

public class FormulaUtility {

    #region Basic

    //--------
    // 通物
    //--------

    public static int GameTime(int _km){
		int resultLv = 0;
		// Curve value is a * ceil(km)^b + c, worked out in float.
		float result = MainInfo.Instance.Parameter["game_time_parameter_a"] * Mathf.Pow(Mathf.CeilToInt(_km), MainInfo.Instance.Parameter["game_time_parameter_b"]) + MainInfo.Instance.Parameter["game_time_parameter_c"];
		// Scales the curve value by game_days expressed in seconds, then divides by
		// game_time_curve_sum, so the value becomes that share of the whole game length, rounded
		// up.
		resultLv = Mathf.CeilToInt((MainInfo.Instance.Parameter["game_days"] * 24 * 60 * 60 * result) / MainInfo.Instance.Parameter["game_time_curve_sum"]);
        // Clamps to at least 1, so a zero or negative curve value still gives a usable multiplier
        // for the crystal cost methods.
        if (resultLv <= 1) {
            resultLv = 1;
        }
		return resultLv;
    }

    #endregion

    #region Hero

    //--------
    // 勇者
    //--------

    //勇者每擊點擊傷害
    public static SuperBigNum HeroDamagePerClick {
		get {
			// Early-level protection applies in story round 2 up to level 6, or in round 3 and
			// later up to level 20. During it, click damage is just the level, e.g. level 5 hits
			// for 5. Round 1 is never protected.
			if ((PlayerSave.Instance.Info.storyRound == 2 && PlayerSave.Instance.Info.lv <= 6)
				|| (PlayerSave.Instance.Info.storyRound >= 3 && PlayerSave.Instance.Info.lv <= 20)) {
				//新手保護
				return new SuperBigNum(PlayerSave.Instance.Info.lv, 0);
			} else {
				// Spreads one second of DPS across the configured clicks per second, e.g. 500 DPS
				// at 10 clicks per second gives 50 per click.
				return HeroDPS * (1f /MainInfo.Instance.Parameter["click_count_per_second"]);
			}
		}
	}
    public static SuperBigNum NextHeroDamagePerClickIncreased {
		get {
			// Mirrors the protection rule in HeroDamagePerClick; both must change together, and
			// under protection this returns the one-point gain per level.
			if ((PlayerSave.Instance.Info.storyRound == 2 && PlayerSave.Instance.Info.lv <= 6)
				|| (PlayerSave.Instance.Info.storyRound >= 3 && PlayerSave.Instance.Info.lv <= 20)) {
				//新手保護
				return new SuperBigNum(1, 0);
			} else {
				// Under normal play the per-click gain is the DPS gain divided by the same click
				// rate used in HeroDamagePerClick.
				return NextHeroDPSIncreased * (1f /MainInfo.Instance.Parameter["click_count_per_second"]);
			}
		}
	}

    //勇者DPS
    public static SuperBigNum HeroDPS {
        get {
			string baseValue = null;
			// Picks the base-value key by story round: round 1 and round 2 each have their own
			// key, and every other round, including 0, uses the default key.
			if (PlayerSave.Instance.Info.storyRound == 1) {
				baseValue = "hero_damage_base_value_R1";
			} else if (PlayerSave.Instance.Info.storyRound == 2) {
				baseValue = "hero_damage_base_value_R2";
			} else {
				baseValue = "hero_damage_base_value";
			}
			// Hero DPS is the maximum-DPS curve at the hero's level, scaled by an overall
			// proportion and the round's base value.
			return _MaximumDPSFomula(PlayerSave.Instance.Info.lv) * MainInfo.Instance.Parameter["hero_damage_overall_proportion"] * MainInfo.Instance.Parameter[baseValue];
        }
    }
    public static SuperBigNum NextHeroDPSIncreased {
        get {
			string baseValue = null;
			if (PlayerSave.Instance.Info.storyRound == 1) {
				baseValue = "hero_damage_base_value_R1";
			} else if (PlayerSave.Instance.Info.storyRound == 2) {
				baseValue = "hero_damage_base_value_R2";
			} else {
				baseValue = "hero_damage_base_value";
			}
			// Gain from the next level: the same formula at lv + 1 minus the current HeroDPS, so
			// both must keep the same key selection.
			return _MaximumDPSFomula(PlayerSave.Instance.Info.lv + 1) * MainInfo.Instance.Parameter["hero_damage_overall_proportion"] * MainInfo.Instance.Parameter[baseValue]- HeroDPS;
        }
    }

    public static SuperBigNum MaximumDPS {
        get {
            // Uses the player's miles, rounded up, as the curve input instead of the hero level;
            // the crystal KM-based values depend on this.
            return _MaximumDPSFomula(Mathf.CeilToInt(PlayerSave.Instance.Info.miles));
        }
    }

    #endregion

    #region Enemy

    //--------
    // 怪物
    //--------

    private static SuperBigNum _EnemyHPBase(int _level) {
        //怪物基礎生命力固定為英雄不升級的最大DPS
        return _MaximumDPSFomula(_level);
    }

    private static SuperBigNum _MaximumDPSFomula(int _powerValue) {
        float A = MainInfo.Instance.Parameter["maximum_dps_base_value"];
        // The exponent is truncated by the cast, so a configured 2.7 acts as 2.
        int X = (int)MainInfo.Instance.Parameter["maximum_dps_parameter"];
        SuperBigNum Y = new SuperBigNum(MainInfo.Instance.Parameter["maximum_dps_parameter_y"], 0);
        SuperBigNum result = new SuperBigNum(_powerValue, 0);
        // Applies CCPower with exponent X to the input, multiplies by A, then adds the flat offset
        // Y.
        result = SuperBigNum.CCPower(result, X);
        result *= A;
        result += Y;
        result.RefreshMetric(true);
        return result;
    }

	//購買那隻夥伴的index(Start from 0) , 他目前的階數
    public static SuperBigNum PartnerDamagePerHit(int _idx, int _level) {
		#region 各夥伴參數個別調整

		float powerValue = 0;
		SuperBigNum result;
		float X = 0;
		float Y = 0;
		float Z = 0;

		// Indexes 0 to 7 map to partner1 to partner8 keys. Any other index leaves X, Y and Z at 0,
		// so the formula's inputs are all zero.
		switch(_idx){
		case 0:
			X = MainInfo.Instance.Parameter["damage_partner1_dps_parameter_x"];
			Y = MainInfo.Instance.Parameter["damage_partner1_dps_parameter_y"];
			Z = MainInfo.Instance.Parameter["damage_partner1_dps_parameter_z"];
			break;
		case 1:
			X = MainInfo.Instance.Parameter["damage_partner2_dps_parameter_x"];
			Y = MainInfo.Instance.Parameter["damage_partner2_dps_parameter_y"];
			Z = MainInfo.Instance.Parameter["damage_partner2_dps_parameter_z"];
			break;
		case 2:
			X = MainInfo.Instance.Parameter["damage_partner3_dps_parameter_x"];
			Y = MainInfo.Instance.Parameter["damage_partner3_dps_parameter_y"];
			Z = MainInfo.Instance.Parameter["damage_partner3_dps_parameter_z"];
			break;
		case 3:
			X = MainInfo.Instance.Parameter["damage_partner4_dps_parameter_x"];
			Y = MainInfo.Instance.Parameter["damage_partner4_dps_parameter_y"];
			Z = MainInfo.Instance.Parameter["damage_partner4_dps_parameter_z"];
			break;
		case 4:
			X = MainInfo.Instance.Parameter["damage_partner5_dps_parameter_x"];
			Y = MainInfo.Instance.Parameter["damage_partner5_dps_parameter_y"];
			Z = MainInfo.Instance.Parameter["damage_partner5_dps_parameter_z"];
			break;
		case 5:
			X = MainInfo.Instance.Parameter["damage_partner6_dps_parameter_x"];
			Y = MainInfo.Instance.Parameter["damage_partner6_dps_parameter_y"];
			Z = MainInfo.Instance.Parameter["damage_partner6_dps_parameter_z"];
			break;
		case 6:
			X = MainInfo.Instance.Parameter["damage_partner7_dps_parameter_x"];
			Y = MainInfo.Instance.Parameter["damage_partner7_dps_parameter_y"];
			Z = MainInfo.Instance.Parameter["damage_partner7_dps_parameter_z"];
			break;
		case 7:
			X = MainInfo.Instance.Parameter["damage_partner8_dps_parameter_x"];
			Y = MainInfo.Instance.Parameter["damage_partner8_dps_parameter_y"];
			Z = MainInfo.Instance.Parameter["damage_partner8_dps_parameter_z"];
			break;
		}
		// level^Y is computed in float before entering SuperBigNum; e.g. X=3, Y=2, Z=10, level 4
		// gives 16*3+10 = 58.
		powerValue = Mathf.Pow((float)_level, Y);
		result = new SuperBigNum(powerValue, 0) * X + new SuperBigNum(Z, 0);
		result.RefreshMetric(true);
		return result;

		#endregion
    }

    public static SuperBigNum PartnerDPS(int _idx, int _level, float _launchInterval = 0.0f) {
        // A non-zero launch interval overrides the configured attack speed: damage per hit is
        // divided by the interval, e.g. 0.5 s doubles it.
        if (_launchInterval != 0) {
            return PartnerDamagePerHit(_idx, _level) * (1.0f/_launchInterval);
        } else {
            float attackspeed = 0;
            switch(_idx) {
            case 0:
                attackspeed = MainInfo.Instance.Parameter["damage_partner1_dps_attack_speed"];
                break;
            case 1:
                attackspeed = MainInfo.Instance.Parameter["damage_partner2_dps_attack_speed"];
                break;
            case 2:
                attackspeed = MainInfo.Instance.Parameter["damage_partner3_dps_attack_speed"];
                break;
            case 3:
                attackspeed = MainInfo.Instance.Parameter["damage_partner4_dps_attack_speed"];
                break;
            case 4:
                attackspeed = MainInfo.Instance.Parameter["damage_partner5_dps_attack_speed"];
                break;
            case 5:
                attackspeed = MainInfo.Instance.Parameter["damage_partner6_dps_attack_speed"];
                break;
            case 6:
                attackspeed = MainInfo.Instance.Parameter["damage_partner7_dps_attack_speed"];
                break;
            case 7:
                attackspeed = MainInfo.Instance.Parameter["damage_partner8_dps_attack_speed"];
                break;
            }
            // With no interval, DPS is damage per hit times the partner's configured attack speed;
            // an index outside 0 to 7 uses speed 0.
            return PartnerDamagePerHit(_idx, _level) * attackspeed;
        }
    }

    public static SuperBigNum NextPartnerDPSIncreased (int _idx, int _nextLevel) {
        // Both calls use the default interval, so the gain always reflects the configured attack
        // speed rather than any launch interval.
        return PartnerDPS(_idx, _nextLevel) - PartnerDPS(_idx, _nextLevel - 1);
    }

    public static SuperBigNum MaximumEnemyHP(int _level) {
		float _time;
		// From 979 miles on, battle time is fixed at 10 instead of following the level curve.
		if (PlayerSave.Instance.Info.miles >= 979) {
			_time = 10;
		} else {
			// Battle time is level^X * base + Y, i.e. how many seconds of maximum DPS one enemy's
			// HP should last.
			_time = (Mathf.Pow((float)_level,MainInfo.Instance.Parameter["normal_monster_battle_time_X"]) * MainInfo.Instance.Parameter["normal_monster_battle_time_base"]) + MainInfo.Instance.Parameter["normal_monster_battle_time_Y"];
		}
		SuperBigNum result = _EnemyHPBase(_level) * _time;
		float multiplyDifficulty = 1;

		// The difficulty multiplier applies only in main-level battles that are not an escape from
		// a boss; otherwise it stays 1.
		if (BattleManager.Instance.CurType == E_BattleType.MainLevel && !BattleManager.IsEscapeFromBoss) {
			// Checks go from the largest milestone down, so the first match wins: 2000 miles takes
			// the 1000 value, while 1600 fails %1000 and takes the 800 value.
			if (PlayerSave.Instance.Info.miles % 1000 == 0) {
				multiplyDifficulty = MainInfo.Instance.Parameter["monster_difficaulty_1000km"];
			} else 
			if (PlayerSave.Instance.Info.miles % 800 == 0) {
				multiplyDifficulty = MainInfo.Instance.Parameter["monster_difficaulty_800km"];
			} else 
			if (PlayerSave.Instance.Info.miles % 500 == 0) {
				multiplyDifficulty = MainInfo.Instance.Parameter["monster_difficaulty_500km"];
			} else 
			if (PlayerSave.Instance.Info.miles % 100 == 0) {
				multiplyDifficulty = MainInfo.Instance.Parameter["monster_difficaulty_per100km"];
			} else 
			if (PlayerSave.Instance.Info.miles % 50 == 0) {
				multiplyDifficulty = MainInfo.Instance.Parameter["monster_difficaulty_per50km"];
			} else 
			if (PlayerSave.Instance.Info.miles % 1 == 0) {
				multiplyDifficulty = MainInfo.Instance.Parameter["monster_difficaulty_per1km"];
			} else {
				multiplyDifficulty = BattleManager.Instance.Enemy.GrouthType == E_GrowthType.Crystal ?
					MainInfo.Instance.Parameter ["monster_difficaulty_gem"] : MainInfo.Instance.Parameter ["monster_difficaulty_normal"];
			}
		} 
		result *= multiplyDifficulty;
		return result;
    }

    #endregion

    #region Crystal

    //--------
    // 水晶
    //--------

    public static SuperBigNum MaximumCrystalGetPerSecKMBase {
        get {
            // Crystal income per second is the miles-based maximum DPS times a conversion rate.
            SuperBigNum result = MaximumDPS * MainInfo.Instance.Parameter["maximum_crystal_per_second_parameter"];
            return result;
        }
    }

    public static SuperBigNum MaximumCrystalCostKMBase {
        get {
            // Cost is the per-second income times GameTime at the rounded-up miles, i.e. how much
            // income that stretch of play would earn.
            SuperBigNum result = MaximumCrystalGetPerSecKMBase * GameTime(Mathf.CeilToInt(PlayerSave.Instance.Info.miles));
            return result;
        }
    }

    public static SuperBigNum MaximumCrystalGetPerSecLVBase(int _level) {
        // Level-based counterpart of MaximumCrystalGetPerSecKMBase, using the given level in place
        // of miles.
        SuperBigNum result = _MaximumDPSFomula(_level) * MainInfo.Instance.Parameter["maximum_crystal_per_second_parameter"];
        return result;
    }

    public static SuperBigNum MaximumCrystalCostLVBase(int _level) {
		// Level-based crystal cost; every upgrade cost below is derived from this.
		SuperBigNum result = MaximumCrystalGetPerSecLVBase(_level) * GameTime(_level);
		return result;
    }

    public static SuperBigNum EnemyCrystalDrop(E_GrowthType _enemyType, float _gem_size = 1.0f) {

        SuperBigNum result;

        float mult = 1.0f;
        // Normal and Boss enemies use multiplier 1. A Crystal enemy adds the gem size, e.g. size 1
        // gives 2. Any other growth type keeps 1.
        switch (_enemyType) {
            case (E_GrowthType.Normal) : {
                    mult = 1.0f;
                break;
            }
            case(E_GrowthType.Boss) : {
                    mult = 1.0f;
                break;
            }
            case(E_GrowthType.Crystal) : {
                    mult += _gem_size;
                break;
            }
        }
		// A drop equals ten seconds' worth of the enemy crystal rate, times the type multiplier.
		result = _EnemyCrystalDropPerSec * 10 * mult;
        return result;
    }

    private static SuperBigNum _EnemyCrystalDropPerSec {
        get {
            // Enemy crystal rate is the miles-based income scaled by the overall proportion and
            // the base value.
            return MaximumCrystalGetPerSecKMBase * MainInfo.Instance.Parameter["monster_crystal_get_overall_proportion"] * MainInfo.Instance.Parameter["monster_crystal_get_base_value"];
        }
    }

    #endregion

    #region Upgrade

    //--------
    // 升級
    //--------

    public static SuperBigNum HeroUpgradeCost(int _level) {
        // Hero upgrade cost is the level's crystal cost times a fixed proportion.
        return MaximumCrystalCostLVBase(_level) * MainInfo.Instance.Parameter["hero_upgrade_crystal_cost_proportion"];
    }

    public static SuperBigNum PartnerUpgradeCost(int _idx, int _level) {
        float ratio = 0.0f;
        // Each partner index selects its own cost ratio; an index outside 0 to 7 leaves the ratio
        // at 0, so the cost is zero.
        switch (_idx) {
            case 0:
                ratio = MainInfo.Instance.Parameter["upgrade_cost_partner1_cost_proportion"];
                break;
            case 1:
                ratio = MainInfo.Instance.Parameter["upgrade_cost_partner2_cost_proportion"];
                break;
            case 2:
                ratio = MainInfo.Instance.Parameter["upgrade_cost_partner3_cost_proportion"];
                break;
            case 3:
                ratio = MainInfo.Instance.Parameter["upgrade_cost_partner4_cost_proportion"];
                break;
            case 4:
                ratio = MainInfo.Instance.Parameter["upgrade_cost_partner5_cost_proportion"];
                break;
            case 5:
                ratio = MainInfo.Instance.Parameter["upgrade_cost_partner6_cost_proportion"];
                break;
            case 6:
                ratio = MainInfo.Instance.Parameter["upgrade_cost_partner7_cost_proportion"];
                break;
            case 7:
                ratio = MainInfo.Instance.Parameter["upgrade_cost_partner8_cost_proportion"];
                break;
        }

        // Combines the level's crystal cost, the shared partner proportion and the per-partner
        // ratio.
        return MaximumCrystalCostLVBase(_level) * MainInfo.Instance.Parameter["partner_upgrade_crystal_cost_proportion"] * ratio;
    }

    public static SuperBigNum SummonUpgradeCost(int _idx, int _level) {
        float X = 0.0f;
        float upgrade_summon_proportion = 0.0f;
        // Each summon index selects its own parameter X; an index outside 0 to 7 leaves X at 0, so
        // the cost is zero.
        switch (_idx) {
            case 0:
                X = MainInfo.Instance.Parameter["summon1_upgrade_crystal_cost_parameter"];
                break;
            case 1:
                X = MainInfo.Instance.Parameter["summon2_upgrade_crystal_cost_parameter"];
                break;
            case 2:
                X = MainInfo.Instance.Parameter["summon3_upgrade_crystal_cost_parameter"];
                break;
            case 3:
                X = MainInfo.Instance.Parameter["summon4_upgrade_crystal_cost_parameter"];
                break;
            case 4:
                X = MainInfo.Instance.Parameter["summon5_upgrade_crystal_cost_parameter"];
                break;
            case 5:
                X = MainInfo.Instance.Parameter["summon6_upgrade_crystal_cost_parameter"];
                break;
            case 6:
                X = MainInfo.Instance.Parameter["summon7_upgrade_crystal_cost_parameter"];
                break;
            case 7:
                X = MainInfo.Instance.Parameter["summon8_upgrade_crystal_cost_parameter"];
                break;
        }

        upgrade_summon_proportion = MainInfo.Instance.Parameter["summon_upgrade_crystal_cost_proportion"];

        // Summon cost is the level's crystal cost times the shared summon proportion and the
        // per-summon X.
        return MaximumCrystalCostLVBase(_level) * upgrade_summon_proportion * X;
    }

    #endregion

    #region Passive Skill

    //--------
    // 被動技能
    //--------

    public static float PassiveSkillValue(int _idx, int _level) {
        float _baseF = 0.0f;
        float _dist = 0.0f;
        // Skill indexes 0 to 3 have their own parameters; any other index returns 0.
        switch (_idx) {
            case 0:
                _baseF = MainInfo.Instance.Parameter["passive_skill_click_critical_parameter"];
                _dist = MainInfo.Instance.Parameter["passive_skill_click_critical_difference"];
                break;
            case 1:
                _baseF = MainInfo.Instance.Parameter["passive_skill_star_fall_parameter"];
                _dist = MainInfo.Instance.Parameter["passive_skill_star_fall_difference"];
                break;
            case 2:
                _baseF = MainInfo.Instance.Parameter["passive_skill_double_goblin_parameter"];
                _dist = MainInfo.Instance.Parameter["passive_skill_double_goblin_difference"];
                break;
            case 3:
                _baseF = MainInfo.Instance.Parameter["passive_skill_summon_cooldown_parameter"];
                _dist = MainInfo.Instance.Parameter["passive_skill_summon_cooldown_difference"];
                break;
        }
        // Linear in level: e.g. base 5 and difference 0.5 at level 4 gives 7.
        return _baseF + _dist * _level;
    }

    public static SuperBigNum PassiveSkillUpgradeCost(int _idx, int _level) {
        SuperBigNum result;
        int temp = 0;
        float _factor = 0.0f, _base = 0.0f;
        float skill_upgrade_crystal_cost_proportion = 0.0f;
        float _baseC = 0.0f;
        // Skill indexes 0 to 3 have their own cost inputs; any other index leaves them all at 0.
        switch (_idx) {
            case 0:
                _factor = MainInfo.Instance.Parameter["passive_skill_click_critical_value_parameter"];
                _base = MainInfo.Instance.Parameter["passive_skill_click_critical_value_base"];
                _baseC = MainInfo.Instance.Parameter["passive_skill_click_critical_cost_parameter"];
                break;
            case 1:
                _factor = MainInfo.Instance.Parameter["passive_skill_star_fall_value_parameter"];
                _base = MainInfo.Instance.Parameter["passive_skill_star_fall_value_base"];
                _baseC = MainInfo.Instance.Parameter["passive_skill_star_fall_cost_parameter"];
                break;
            case 2:
                _factor = MainInfo.Instance.Parameter["passive_skill_double_goblin_value_parameter"];
                _base = MainInfo.Instance.Parameter["passive_skill_double_goblin_value_base"];
                _baseC = MainInfo.Instance.Parameter["passive_skill_double_goblin_cost_parameter"];
                break;
            case 3:
                _factor = MainInfo.Instance.Parameter["passive_skill_summon_cooldown_value_parameter"];
                _base = MainInfo.Instance.Parameter["passive_skill_summon_cooldown_value_base"];
                _baseC = MainInfo.Instance.Parameter["passive_skill_summon_cooldown_cost_parameter"];
                break;
        }
        skill_upgrade_crystal_cost_proportion = MainInfo.Instance.Parameter["skill_upgrade_crystal_cost_proportion"];

        // Maps the skill level to an equivalent crystal-cost level, e.g. base 10 and factor 5 at
        // skill level 3 gives 20. Mathf.RoundToInt sends .5 to the even neighbour.
        temp = Mathf.RoundToInt(_base + _factor * (_level - 1));

        // Cost is the crystal cost at that equivalent level, times the shared skill proportion and
        // the per-skill cost parameter.
        result = MaximumCrystalCostLVBase(temp) * skill_upgrade_crystal_cost_proportion * _baseC;

        return result;
    }

    #endregion

    #region Special Code Area

    //--------
    //自行定義
    //--------

    //計算死掉的夥伴會死多久
    public static int PartnerResurrectDuration(int _level) {
        // Division is in float, so levels are counted in whole steps rounded up, e.g. 30 s per 10
        // levels at level 25 gives ceil(2.5) = 3, so 90 s. Level 0 gives 0.
        return Mathf.FloorToInt(MainInfo.Instance.Parameter["partner_dead_time_sec"] * Mathf.Ceil(_level / MainInfo.Instance.Parameter["partner_dead_time_level"]));
    }
    
    //夥伴死掉會花多少錢
    public static int PartnerResurrectCost(int _timeLeft) {
        // The cost rounds up, e.g. 90 s left with a parameter of 20 gives ceil(4.5) = 5.
        return Mathf.CeilToInt(_timeLeft / MainInfo.Instance.Parameter["partner_dead_gold_param"]);
    }

    #endregion
}
