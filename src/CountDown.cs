/*
 * Holds a time value that drops by each frame's elapsed time with no lower bound, so it keeps
 * falling below zero. The string form rounds to whole units, so 12.6 shows as "13".
 */
using System;
using UnityEngine;

public class CountDown : MonoBehaviour
{
    private double countDownTime = 0.0d;

    // Countdown time
    public double CountDownTime
    {
        get
        {
            return countDownTime;
        }
        set
        {
            countDownTime = value;
        }
    }
    public string CountDownTimeAsString
    {
        get
        {
            return String.Format( "{0:0.}", CountDownTime );
        }
    }

    void Update()
    {
        countDownTime -= Time.deltaTime;
    }
}
