/*
 * Converts playback positions into a timer string, and converts between millisecond positions and
 * a slider scale that runs from 0 to MaxProgress.
 */
using System;

namespace DeepSoundDesktop.Functions;

public class MusicUtils
{
    public static readonly int MaxProgress = 10000;

    /// <summary>
    /// function to convert seconds time to timer format
    /// Hours:Minutes:Seconds
    /// </summary>
    public static string SecondsToTimer(double sec)
    {
        try
        {
            var finalTimerString = "";
            var secondsString = "";
            // Convert total duration into time
            var hours = (int)(sec / 3600);
            int minutes = (int) (sec % 3600 / 60);
            var seconds = (int) (sec % 60);

            // Add hours if there
            if (hours > 0)
            {
                finalTimerString = hours + ":";
            }

            // Prepending 0 to seconds if it is one digit
            if (seconds < 10)
            {
                secondsString = "0" + seconds;
            }
            else
            {
                secondsString = "" + seconds;
            }

            finalTimerString = finalTimerString + minutes + ":" + secondsString;

            // return timer string
            return finalTimerString;
        }
        catch (Exception e)
        {
            IMethods.DisplayReportResultTrack(e);
            return "";
        }
    }

    public double GetProgressSlider(long currentDuration, long totalDuration)
    {
        // A position of 30000 out of 120000 gives 0.25 × 10000 = 2500.
        var progressSlider = (double)currentDuration / totalDuration * MaxProgress;
        return progressSlider;
    }

    public int ProgressToTimer(int progress, int totalDuration)
    {
        var currentDuration = 0;
        // The total is truncated to whole seconds before scaling and then scaled back to
        // milliseconds. Progress 2500 of 125400 ms gives 125 s × 0.25 = 31.25, truncated to 31 and
        // returned as 31000.
        totalDuration = totalDuration / 1000;
        currentDuration = (int)((((double)progress) / MaxProgress) * totalDuration);

        return currentDuration * 1000;
    }

}
