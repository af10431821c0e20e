using System;

/// <summary>
/// Named countdowns on the wall clock. Each end time is kept in Prefs, so a countdown goes on while
/// the game is closed.
/// </summary>
public class Timer
{
    public class Countdown
    {
        public string id;
        public DateTime end;

        public bool isEnded
        {
            get { return GetSeconds() <= 0; }
        }

        public double GetSeconds()
        {
            return Math.Max(0, (end - DateTime.UtcNow).TotalSeconds);
        }
    }

    private static Timer Instance_;
    public static Timer Instance
    {
        get
        {
            if (Instance_ == null)
            {
                Instance_ = new Timer();
            }
            return Instance_;
        }
    }

    static string Key(string id)
    {
        return "Timer_" + id;
    }

    /// <summary>
    /// The countdown of that name, or null when there is none.
    /// </summary>
    public Countdown GetTimer(string id)
    {
        string end = Prefs.GetString(Key(id));
        if (end == string.Empty)
        {
            return null;
        }
        Countdown timer = new Countdown();
        timer.id = id;
        timer.end = new DateTime(long.Parse(end), DateTimeKind.Utc);
        return timer;
    }

    public void AddTimer(string id, int seconds)
    {
        Prefs.SetString(Key(id), DateTime.UtcNow.AddSeconds(seconds).Ticks.ToString(), true);
    }

    public void RemoveTimer(string id)
    {
        Prefs.SetString(Key(id), string.Empty, true);
    }
}
