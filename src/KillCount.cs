/*
 * Tracks a unit's numeric stats, currencies, mission history and visited areas, and turns
 * experience into levels. AddMetric is the central path: it applies level-cap rules, clamps the
 * stat and prints a status line. When Experience passes xpForLevel, it carries the overflow into
 * the next level, recomputes xpForLevel and resets health through UpdateHealth. SetMetric does the
 * raw store and, for the player's own KillCount, caps Level and grants spec and skill points by
 * calling back into AddMetric. The static squelchConsole flag is shared by all instances and hides
 * the next status line; AddMetric clears it on every exit.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

[Serializable]
public class KillCount : MonoBehaviour
{
    /// <summary>
    /// Static, so it counts player-involved kills per unit name across all instances; AddKill reads
    /// and increments it.
    /// </summary>
    [NonSerialized] private static Dictionary<String, int> namedKills = new Dictionary<String, int>();
    /// <summary>
    /// Starts at 10 and is raised to registeredLevelCap by any Awake that runs while
    /// MasterMenu.hash is non-empty.
    /// </summary>
    [NonSerialized] public static int levelCap = 10;
    [NonSerialized] public static int registeredLevelCap = 40;
    /// <summary>
    /// Upper clamp for stats and currency, 2,000,000,000, which stays below int's maximum of
    /// 2,147,483,647.
    /// </summary>
    [NonSerialized] public static int metricLimit = (int)2e9;

    public int xpForLevel = 5000;
    [NonSerialized] public static bool squelchConsole;
    public TakeDamage td;
    public Dictionary<Metric, int> stats = new Dictionary<Metric, int>();
    public Dictionary<Metric, float> lastUpdate = new Dictionary<Metric, float>();
    public Dictionary<String, bool> missionHistory = new Dictionary<String, bool>();
    public Dictionary<String, int> discoveredAreas = new Dictionary<String, int>();
    public List<String> mostRecentAreas = new List<String>();
    public Dictionary<CurrencyType, int> currency = new Dictionary<CurrencyType, int>();

    /// <summary>
    /// Levels 15 and 45 each grant one spec point; SpecPointsForLevel is the running total, e.g. 1
    /// at level 30 and 2 at level 45.
    /// </summary>
    public static bool SpecPointAtLevel(int level)
    {
        // NOTE: Must also update SpecPointsForLevel.
        return level == 15 || level == 45;
    }

    public static int SpecPointsForLevel(int level)
    {
        // NOTE: After changing the level cap, update the generated spec points
        // in Player.
        return level >= 45 ? 2 : level >= 15 ? 1 : 0;
    }

    /// <summary>
    /// One skill point at every fifth level from 20 to 70 except 45; SkillPointsForLevel is the
    /// cumulative count, e.g. level 42 gives 5.
    /// </summary>
    public static bool SkillPointAtLevel(int level)
    {
        // NOTE: Must also update SkillPointsForLevel.
        return level == 20 || level == 25 || level == 30 || level == 35 || level == 40 ||
            level == 50 || level == 55 || level == 60 || level == 65 || level == 70;
    }

    public static int SkillPointsForLevel(int level)
    {
        // NOTE: After changing the level cap, update the generated skill points
        // in Player.
        return level >= 70 ? 10 : level >= 65 ? 9 : level >= 60 ? 8 : level >= 55 ? 7 :
            level >= 50 ? 6 : level >= 40 ? 5 : level >= 35 ? 4 : level >= 30 ? 3 :
            level >= 25 ? 2 : level >= 20 ? 1 : 0;
    }

    /// <summary>
    /// XP needed to leave the current level L is 25·L² + 200·L, rounded down to a multiple of 25,
    /// so level 1 needs 225 and level 2 needs 500; the value is also cached in xpForLevel.
    /// </summary>
    public virtual int XPForLevel()
    {
        int level = GetMetric(Metric.Level);
        xpForLevel = 25 * (level * level) + 200 * level;
        int remainder = xpForLevel % 25;
        return xpForLevel - remainder;
    }

    public virtual void Awake()
    {
        if (MasterMenu.hash != String.Empty) levelCap = registeredLevelCap;
        // Level must be set before XPForLevel runs, since it reads Level.
        SetMetric(Metric.Level, 1);
        xpForLevel = XPForLevel();
        td = (TakeDamage)GetComponent(typeof(TakeDamage));
    }

    public virtual void AddCurrency(CurrencyType currencyType, int amount)
    {
        if (currencyType == CurrencyType.None)
        {
            Debug.LogError("Tried to add a currency type of 'None'");
            return;
        }
        if (!currency.ContainsKey(currencyType)) currency[currencyType] = 0;
        // The sum is clamped to 0..metricLimit, so a negative amount can lower the balance but
        // never below zero.
        currency[currencyType] = Mathf.Clamp(currency[currencyType] + amount, 0, metricLimit);
    }

    public virtual bool DeductCurrency(CurrencyType currencyType, int amount)
    {
        // Fails with no change when the entry is missing or short, or when amount is negative;
        // otherwise subtracts and returns true.
        if (!currency.ContainsKey(currencyType) || currency[currencyType] < amount)
            return false;
        if (amount < 0) return false;
        currency[currencyType] -= amount;
        return true;
    }

    public virtual int GetCurrency(System.Object currencyType)
    {
        // The untyped argument is cast to CurrencyType, and an absent entry is stored as 0 before
        // being read.
        if (!currency.ContainsKey((CurrencyType)currencyType))
            currency[(CurrencyType)currencyType] = 0;
        return currency[(CurrencyType)currencyType];
    }

    public virtual void AddMetric(Metric metric, int amount)
    {
        int level = GetMetric(Metric.Level);
        // Reaching the cap only prints a notice, with an extra prompt when MasterMenu.hash is
        // empty; the level change still goes on to SetMetric.
        if (metric == Metric.Level && level + amount >= levelCap) {
            SubtitleConsole.Write("You have reached max level!", Color.red);
            if (MasterMenu.hash == String.Empty) {
                SubtitleConsole.Write("Raise the level cap to " + registeredLevelCap + " by purchasing Zigfrak!", Color.green);
                StatusConsole.Write("Raise the level cap to " + registeredLevelCap + " by purchasing Zigfrak!", Color.green);
                StatusConsole.Annoy();
            }
        }
        // Both research stats saturate at exactly 1000 and return early, skipping the status line
        // and the XP handling.
        if (metric == Metric.XenoidResearch && GetMetric(Metric.XenoidResearch) + amount >= 1000) {
            SetMetric(metric, 1000);
            squelchConsole = false;
            return;
        }
        if (metric == Metric.GuardianResearch && GetMetric(Metric.GuardianResearch) + amount >= 1000) {
            SetMetric(metric, 1000);
            squelchConsole = false;
            return;
        }
        // Once at the cap, Score gains are dropped and XP is paid out as Trade currency instead,
        // e.g. 300 XP becomes 3000 credits.
        if (level >= levelCap) {
            if (metric == Metric.Score) {
                squelchConsole = false;
                return;
            }
            if (metric == Metric.Experience) {
                int credits = TradeCreditsForXP(amount);
                AddCurrency(CurrencyType.Trade, credits);
                if (!squelchConsole) StatusConsole.Write("+" + String.Format(InventoryUI.numberFormat, credits) + " Credits (XP Conversion)", Zigfrak.game.green);
                squelchConsole = false;
                return;
            }
        }

        if (!stats.ContainsKey(metric)) stats[metric] = 0;
        int oldAmount = stats[metric];
        SetMetric(metric, Mathf.Clamp(oldAmount + amount, 0, metricLimit));
        // Only the player's gains are printed, and Hits, Score and Kills never are.
        if (!squelchConsole && transform == Zigfrak.player && metric != Metric.Hits && metric != Metric.Score && metric != Metric.Kills) {
            // Inserts a space before each inner capital of the enum name, so XenoidResearch prints
            // as Xenoid Research.
            string adding = Regex.Replace(metric + String.Empty, "(\\B[A-Z])", " $1");
            StatusConsole.Write("+" + String.Format(InventoryUI.numberFormat, amount) + " " + adding);
        }
        // Level-up trace: with xpForLevel 225 at level 1, reaching 300 XP resets Experience,
        // raises Level to 2, sets xpForLevel to 500 and re-adds the 75 overflow. The nested add
        // levels again if the overflow still exceeds the new threshold.
        if (metric == Metric.Experience && GetMetric(Metric.Experience) > xpForLevel) {
            int overflow = GetMetric(Metric.Experience) - xpForLevel;
            ResetMetric(Metric.Experience);
            AddMetric(Metric.Level, 1);
            xpForLevel = XPForLevel();
            // Set right before each nested AddMetric so its +XP line is hidden; the nested call
            // clears the flag again.
            squelchConsole = true;
            AddMetric(Metric.Experience, overflow);
            UpdateHealth();
            // Five percent of the Score gathered during the level is granted as bonus XP before
            // Score is zeroed, e.g. Score 2000 gives 100.
            int bonus = (int)(GetMetric(Metric.Score) * 0.05f);
            if (bonus > 0) {
                squelchConsole = true;
                AddMetric(Metric.Experience, bonus);
                StatusConsole.Write("+" + String.Format(InventoryUI.numberFormat, bonus) + " Bonus XP");
            }
            ResetMetric(Metric.Score);
            if (transform == Zigfrak.player) {
                if (bonus > 0 && Camera.main) CombatConsole.Write("+" + TargetAcquireUI.ShortNumber(bonus) + " Bonus XP", Zigfrak.game.green, transform);
                SubtitleConsole.Write("You have reached Level " + GetMetric(Metric.Level), Zigfrak.game.green);
                Zigfrak.playerInventory.Sort();
            }
        }
        squelchConsole = false;
    }

    public virtual void SetMetric(Metric metric, int amount)
    {
        // The cap, XP-freeze and level-reward rules apply only to the player's KillCount; other
        // units store values directly.
        if (this == Zigfrak.playerKC) {
            // A Level above the cap is stored as the cap and returns before any points are
            // granted.
            if (metric == Metric.Level && amount > levelCap) {
                stats[metric] = levelCap;
                return;
            }
            // At the cap, Experience writes are ignored, so XP stays frozen.
            if (metric == Metric.Experience && GetMetric(Metric.Level) == levelCap)
                return;
            // Points are granted when Level is set to exactly a reward level; AddMetric(Level, 1)
            // steps one level at a time, so it lands on each of them.
            if (metric == Metric.Level && SpecPointAtLevel(amount)) {
                AddMetric(Metric.SpecPoint, 1);
                Zigfrak.playerUnit.RecomputeLockedSkills();
            }
            if (metric == Metric.Level && SkillPointAtLevel(amount)) {
                AddMetric(Metric.SkillPoint, 1);
                Zigfrak.playerUnit.RecomputeLockedSkills();
            }
        }
        stats[metric] = amount;
        // Timestamps are kept only once PositionManager.madeFirstJump is set; LastUpdate returns 0
        // for a stat never stamped.
        if (PositionManager.madeFirstJump) lastUpdate[metric] = Time.time;
    }

    public virtual int GetMetric(Metric metric)
    {
        if (!stats.ContainsKey(metric)) return 0;
        int amount = stats[metric];
        return amount;
    }

    public virtual bool ResetMetric(Metric metric)
    {
        stats[metric] = 0;
        if (PositionManager.madeFirstJump) lastUpdate[metric] = Time.time;
        return true;
    }

    public virtual bool AddScore(int amount)
    {
        AddMetric(Metric.Score, amount);
        return true;
    }

    public virtual float LastUpdate(Metric metric)
    {
        if (!lastUpdate.ContainsKey(metric)) return 0;
        float time = lastUpdate[metric];
        return time;
    }

    public static int HealthForLevel(int health, int level, bool isPlayer)
    {
        // The multiplier blends from √level toward level as level nears 100: level 1 keeps the
        // base and level 100 multiplies it by 100. Non-players then get 75% of that, and the
        // result never drops below 10.
        float multiplier = Mathf.Lerp(Mathf.Sqrt(level), level, level/100f);
        int newHealth = (int)(health * multiplier);
        if (!isPlayer) newHealth = (int)(newHealth * 0.75f);
        if (newHealth < 10) newHealth = 10;
        return newHealth;
    }

    public virtual void UpdateHealth()
    {
        xpForLevel = XPForLevel();
        if ((bool)td) {
            int level = GetMetric(Metric.Level);
            bool isPlayer = transform == Zigfrak.player;
            int health = HealthForLevel((int)td.baseHealth, level, isPlayer);
            td.maxHealth = health;
            td.health = health;
            // Units with a shield port take capacity from the equipped shield, or zero without
            // one, instead of scaling baseShield.
            if (td.hasShieldPort) {
                if ((bool)td.hasShield) {
                    td.maxShield = td.hasShield.ShieldCapacity();
                    td.shield = td.maxShield;
                } else {
                    td.maxShield = 0;
                    td.shield = 0;
                }
            } else {
                int shield = HealthForLevel((int)td.baseShield, level, isPlayer);
                td.maxShield = shield;
                td.shield = shield;
            }
        } else Debug.LogError("BUG: Unable to update health for " + transform.name);
    }

    public virtual int AddKill(int xp, bool involvedPlayer, String unitName)
    {
        AddMetric(Metric.Kills, 1);
        // Hides the +XP status line; the player instead sees a CombatConsole popup when involved.
        squelchConsole = true;
        if (xp > 0) {
            int difficulty = Options.difficulty;
            // Difficulty 0 scales kill XP to 75% and 2 to 125%, truncating, so 101 XP becomes 75
            // or 126.
            if (difficulty == 0) xp = (int)(xp * 0.75f);
            else if (difficulty == 2) xp = (int)(xp * 1.25f);
            AddMetric(Metric.Experience, xp);
        }
        int num = 0;
        if (involvedPlayer) {
            // The return value is how many times the player has taken part in killing units with
            // this name, or 0 when not involved.
            if (namedKills.ContainsKey(unitName)) num = namedKills[unitName];
            num++;
            namedKills[unitName] = num;
        }
        if (involvedPlayer && Camera.main && xp > 0)
            CombatConsole.Write("+" + TargetAcquireUI.ShortNumber(xp) + " XP", transform);
        return num;
    }

    public static int TradeCreditsForXP(int xp)
    {
        return xp * 10;
    }

    public virtual void Main()
    {
    }
}
