/*
 * Energy display and regeneration, driven by timers named "Energy_0" up to "Energy_{maxEnergy-1}".
 * On the first run it grants 5 energy and 1000 coins. Once per second, Check shows the countdown
 * of the timer that ends soonest and calls CheckTimers. CheckTimers turns ended timers into energy
 * and queues new timers so that each finishes timeToNextTimer seconds after the previous one.
 * Update redraws the energy text only when Stats.energy changes.
 */
using UnityEngine;
using System;
using System.Linq;

public class EnergyTab : MonoBehaviour {

    /// <summary>
    /// Holds the last drawn energy value, so the text is only rebuilt when Stats.energy changes.
    /// </summary>
    public int energy;

    public TextMesh energyText;
    public TextMesh time;

    float oldCheckTimer = 0;

    /// <summary>
    /// Each point of energy takes 1800 seconds to regenerate.
    /// </summary>
    public static int timeToNextTimer = 1800;
    public static string nameTimer = "Energy";

	// Use this for initialization
	void Start () {

        if(Prefs.GetInt("energyFirst") == 0)
        {
            Prefs.SetInt("energyFirst", 1);
            Stats.energy = 5;
            Stats.coins = 1000;
        }

        energyText.text = Stats.energy.ToString("# ### ##0").Trim();
        print("Start count Timers: " + CheckTimers());

	}

    /// <summary>
    /// Shows the countdown of the timer that ends first; times under an hour show as mm:ss,
    /// longer as hh:mm:ss.
    /// </summary>
    void Check()
    {
        var timers = Enumerable.Range(0, Stats.maxEnergy).Select(i => Timer.Instance.GetTimer(nameTimer + "_" + i));
        var timer = timers.Where(t => t != null).OrderBy(t => t.end).FirstOrDefault();

        if (timer != null)
        {
            var seconds = (int)timer.GetSeconds();

            if (seconds < 60 * 60)
            {
                time.text = TimeSpan.FromSeconds(seconds).Minutes.ToString("00") + ":" + TimeSpan.FromSeconds(seconds).Seconds.ToString("00");
            }
            else
            {
                time.text = TimeSpan.FromSeconds(seconds).Hours.ToString("00") + ":" + TimeSpan.FromSeconds(seconds).Minutes.ToString("00") + ":" + TimeSpan.FromSeconds(seconds).Seconds.ToString("00");
            }

            // A timer at zero or below blanks the countdown. This check runs after the formatting
            // branches, so it overrides them.
            if (seconds <= 0)
            {
                time.text = string.Empty;
            }
        }

        CheckTimers();
    }

    /// <summary>
    /// Обновляет таймеры, возвращает кол-во таймеров
    /// </summary>
    public static int CheckTimers()
    {
        int countTimers = 0;
        int lastSeconds = 0;
        
        // Считаем кол-во таймеров
        for(int i = 0; i < Stats.maxEnergy; i++)
        {
            var tm = Timer.Instance.GetTimer(nameTimer + "_" + i);

            if (tm != null)
            {
                countTimers += 1;
                // lastSeconds becomes the longest remaining time, so new timers are queued after
                // the latest one.
                lastSeconds = Math.Max(lastSeconds, (int)tm.GetSeconds());
            }
        }

        // Находим законченные таймеры и удаляем
        for(int i = 0; i < Stats.maxEnergy; i++)
        {
            var tm = Timer.Instance.GetTimer(nameTimer + "_" + i);

            // Each ended timer with a matching id is removed and adds exactly one energy.
            if (tm != null && tm.id == nameTimer + "_" + i && tm.isEnded)
            {
                Timer.Instance.RemoveTimer(nameTimer + "_" + i);
                Stats.energy += 1;
            }
        }

        int cnt = 1;

        // Добавляем новые таймеры
        for (int i = 0; i < Stats.maxEnergy; i++)
        {
            var tm = Timer.Instance.GetTimer(nameTimer + "_" + i);

            // A slot gets a timer only while missing energy covers all existing timers plus this
            // one. For example, with maxEnergy 5, energy 2 and no timers: cnt 1 starts at 1800 s,
            // cnt 2 at 3600 s, cnt 3 at 5400 s, and cnt 4 fails because 3 < 4.
            if(tm == null && Stats.energy < Stats.maxEnergy && (Stats.maxEnergy - Stats.energy) >= (cnt + countTimers))
            {
                Timer.Instance.AddTimer(nameTimer + "_" + i, lastSeconds + timeToNextTimer);
                lastSeconds += timeToNextTimer;
                cnt++;
            }
        }

        // Returns how many timers were added on this call, not how many are running.
        return cnt - 1;
    }

	// Update is called once per frame
	void Update () {

        // Time.time throttles Check to roughly once per second.
        if(oldCheckTimer < Time.time)
        {
            Check();
            oldCheckTimer = Time.time + 1;
        }
        
        if(Stats.energy != energy)
        {
            // Energy above the maximum, such as after a bonus, is shown without the "/max" part.
            if (Stats.energy <= Stats.maxEnergy)
            {
                energyText.text = Stats.energy.ToString("# ### ##0").Trim() + "/" + Stats.maxEnergy;
            }
            else
            {
                energyText.text = Stats.energy.ToString("# ### ##0").Trim();
            }

            energy = Stats.energy;
        }
	}
}
