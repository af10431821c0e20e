/*
 * Holds a team's name and three ratings clamped to 1–5, and turns them into the bonuses Player
 * applies.
 */
using UnityEngine;

public class Team {

    public string Name = "Star Blue";
    public int Aim = 1;
    public int Time = 1;
    public int Force = 1;

    public Team(string name, int aim, int time, int force)
    {
        if(name != string.Empty)
        {
            Name = name;
        }

        Aim = aim;
        if (Aim < 1) Aim = 1;
        if (Aim > 5) Aim = 5;

        Time = time;
        if (Time < 1) Time = 1;
        if (Time > 5) Time = 5;

        Force = force;
        if (Force < 1) Force = 1;
        if (Force > 5) Force = 5;
    }    

    /// <summary>
    /// Extra turn seconds, 0 to 8.
    /// </summary>
    public int GetAddTime()
    {
        return (Time - 1) * 2;
    }

    /// <summary>
    /// Extra kick force, 0 to 80.
    /// </summary>
    public float GetAddForce()
    {
        return (Force - 1f) * 20f;
    }

    /// <summary>
    /// Aim-marker scale, 0.6 to 1.32, e.g. Aim 5 gives 1.32.
    /// </summary>
    public float GetAddAim()
    {
        return 0.6f + (Aim - 1f) * 0.18f;
    }
}
