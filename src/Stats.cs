/*
 * Keeps the player's persistent stats in Prefs and derives level progress from total experience.
 * Coins, energy, goals, games, wins and experience are read from or written to Prefs on each
 * access, while level is computed from totalExp. AddExp adds experience, stores the new level and
 * raises OnLevelUp when it passes the remembered level. CalcExp and ReloadStats resync that
 * remembered level. Level 1 needs 50 experience, and each later level costs 10 more than the one
 * before: 50, 110, 180.
 */
using UnityEngine;
using System;

// Статистика для игрока
public static class Stats {

    //монеты
    public static int coins {
        get { return Prefs.GetInt("coins"); }
        set { Prefs.SetInt("coins", value); }
    }
    public static int energy {
        get {
            return Prefs.GetInt("energy");
        }
        // The setter clamps negatives to 0 before saving, then lets EnergyTab recheck its timers.
        set {            
            energy_ = value;            
            if (energy_ < 0) energy_ = 0;
            Prefs.SetInt("energy", energy_);
            EnergyTab.CheckTimers();
        }
    }
    private static int energy_ = Prefs.GetInt("energy");

    public static int countGoals {
        get { return Prefs.GetInt("CountGoals"); }
        set { Prefs.SetInt("CountGoals", value); }
    }

    public static int countGames {
        get { return Prefs.GetInt("CountGames"); }
        set { Prefs.SetInt("CountGames", value); }
    }

    public static int countWins {
        get { return Prefs.GetInt("CountWins"); }
        set { Prefs.SetInt("CountWins", value); }
    }

    public static int totalExp {
        get { return Prefs.GetInt("totalExp"); }

        set { Prefs.SetInt("totalExp", value); }
    }
    /// <summary>
    /// The getter ignores the saved "level" key and recomputes it from totalExp; the setter only
    /// saves.
    /// </summary>
    public static int level {
        get { return GetLevelFromExp(totalExp); }

        set { Prefs.SetInt("level", value); }
    }
    
    public static void CalcExp()
    {
        oldLevel = level;
    }

    /// <summary>
    /// Computed once when Stats is first used, as 5 plus one per 5 levels, e.g. level 12 gives 7.
    /// It does not change as the level rises.
    /// </summary>
    public static int maxEnergy = 5 + Mathf.FloorToInt((GetLevelFromExp(Stats.totalExp) / 5));

    /// <summary>
    /// OnLevelUp fires once per call with the new level, even when several levels are crossed at
    /// once.
    /// </summary>
    public static void AddExp(int exp)
    {
        totalExp += exp;
        level = GetLevelFromExp(totalExp);

        if (level > oldLevel)
        {
            oldLevel = level;
            OnLevelUp.Invoke(level);

            Debug.Log("Новый урвоень");
        }

        Prefs.SetInt("totalExp", totalExp);
        Prefs.SetInt("level", level);
    }

    static private int oldLevel = Prefs.GetInt("level");

    /// <summary>
    /// Counts x up to exp and raises level each time x reaches threshold s. E.g. exp 120 gives
    /// level 2, and exp 1 or less stops at x 1 and gives 0.
    /// </summary>
    public static int GetLevelFromExp(int exp)
    {
        int level = 0;

        int x = 0;
        int s = 50;
        while(true)
        {
            x += 1;


            if (x >= s)
            {
                level += 1;
                s += level * 10 + 50;
            }                
            if(x >= exp)
            {
                break;
            }
        }

        return level;
    }

    /// <summary>
    /// Same walk, but returns the threshold of the next level, e.g. 120 gives 180. Exactly 110 also
    /// gives 180, because reaching 110 already moved s on.
    /// </summary>
    public static int GetNextExp(int exp)
    {
        int x = 0;
        int s = 50;

        int level = 0;

        while (true)
        {
            x += 1;

            if (x >= s)
            {
                level += 1;
                s += level * 10 + 50;
            }
            if (x >= exp)
            {
                break;
            }
        }

        return s;
    }

    /// <summary>
    /// Returns the total experience at which a level is reached: 1 gives 50, 2 gives 110, and 0 or
    /// less gives 0.
    /// </summary>
    public static int GetExpFromLevel(int level)
    {
        int x = 0;
        int s = 50;

        int l = 0;
        if(level > l) {

            while (true)
            {
                x += 1;

                if (x >= s)
                {
                    l += 1;
                    s += l * 10 + 50;
                }
                if (l >= level)
                {
                    break;
                }
            }
        }
        return x;
    }

    /// <summary>
    /// Width of the current level, e.g. exp 120 gives 180 − 110 = 70.
    /// </summary>
    public static int GetLevelExpFromTotalExp(int exp)
    {
        int l = GetLevelFromExp(exp);
        return (GetExpFromLevel(l + 1) - GetExpFromLevel(l));
    }

    public static int GetCurrentExpFromExp(int exp)
    {
        int l = GetLevelFromExp(exp);
        return exp - GetExpFromLevel(l);
    }

    /// <summary>
    /// Share of the current level already earned, e.g. 10/70 ≈ 0.14 at exp 120.
    /// </summary>
    public static float GetFloatLevel()
    {
        return (float)GetCurrentExpFromExp(totalExp) / GetLevelExpFromTotalExp(totalExp);
    }

    public static void ReloadStats()
    {
        oldLevel = level;
    }

    /// <summary>
    /// Starts as a no-op so AddExp can invoke it with no subscribers.
    /// </summary>
    public static System.Action<int> OnLevelUp = (a => { });
}
