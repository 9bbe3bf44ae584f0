/*
 * Formats a signed number of seconds as text. The S variants print only seconds, and the others
 * print hours, minutes and seconds. Each is followed by three-digit milliseconds or, given a frame
 * rate, two-digit frames within the second. Negative input gets a leading minus before the
 * formatted magnitude.
 */
using System;

namespace Braveren.AppFramework
{
    public static class TimeStringFormatter
    {
        public static string SecondsToTimeStringS(double v)
        {
            string sign = "";
            if (v < 0)
            {
                sign = "-";
                v *= -1;
            }
            // Seconds are not wrapped into minutes here, so 75.5 prints "75.500".
            int sec = (int)(v);
            v -= sec;
            // The 0.1 offset lets a fraction stored a hair below a whole millisecond still count
            // it. The result can reach 1000: for 59.99995, sec is 59 and the milliseconds are
            // 1000, which carry to "60.000".
            int mSec = (int)(v * 1000 + 0.1);
            if (mSec == 1000)
            {
                sec++;
                mSec = 0;
            }
            return sign + sec.ToString("D2") + "." + mSec.ToString("D3");
        }

        public static string SecondsToTimeStringWithFramesS(double v, double frameRate)
        {
            string sign = "";
            if (v < 0)
            {
                sign = "-";
                v *= -1;
            }
            // The total is rounded to the nearest frame, and the remainder is that total minus the
            // frames covered by whole seconds. Example at 25 fps: 1.5 s gives 38 frames and 38 -
            // 25 = 13, so "01.13". For 1.99 s the total is 50 frames; the remainder of 25 reaches
            // the rate and carries to "02.00".
            int frames = (int)Math.Floor(v * frameRate + 0.5);
            int sec = (int)(v);
            v -= sec;
            int restFrames = frames - (int)Math.Ceiling(sec * frameRate);
            if (restFrames >= frameRate)
            {
                sec++;
                restFrames = 0;
            }
            // With a fractional rate the ceiling can exceed the rounded total. At 23.976 fps, 30.0
            // s gives 719 frames against ceil(719.28) = 720, so the -1 is clamped to 0.
            if (restFrames < 0)
            {
                restFrames = 0;
            }
            return  sign + sec.ToString("D2") + "." + restFrames.ToString("D2");
        }

        public static string SecondsToTimeString(double v)
        {
            string sign = "";
            if (v < 0)
            {
                sign = "-";
                v *= -1;
            }
            // Hours are not wrapped, so inputs of a day or more print 24 hours or more.
            int hour = (int)(v) / 3600;
            v -= hour * 3600;
            int min = (int)(v) / 60;
            v -= min * 60;
            int sec = (int)(v);
            v -= sec;
            int mSec = (int)(v * 1000 + 0.1);
            // Carries ripple upward, so 59.99995 s becomes "00:01:00.000".
            if (mSec == 1000)
            {
                sec++;
                mSec = 0;
                if (sec == 60)
                {
                    sec = 0;
                    min++;
                }
                if (min == 60)
                {
                    min = 0;
                    hour++;
                }
            }
            return sign + hour.ToString("D2") + ":" + min.ToString("D2") + ":" + sec.ToString("D2") + "." + mSec.ToString("D3");
        }

        public static string SecondsToTimeStringWithFrames(double v, double frameRate)
        {
            string sign = "";
            if (v < 0)
            {
                sign = "-";
                v *= -1;
            }
            int frames = (int)Math.Floor(v * frameRate + 0.5);
            int hour = (int)(v) / 3600;
            v -= hour * 3600;
            int min = (int)(v) / 60;
            v -= min * 60;
            int sec = (int)(v);
            v -= sec;
            // The whole-second frame count covers all of the hours, minutes and seconds, matching
            // the S variant's rule.
            int restFrames = frames - (int)Math.Ceiling((sec + min * 60 + hour * 3600) * frameRate);
            if (restFrames >= frameRate)
            {
                sec++;
                restFrames = 0;
                if (sec == 60)
                {
                    sec = 0;
                    min++;
                }
                if (min == 60)
                {
                    min = 0;
                    hour++;
                }
            }
            if (restFrames < 0)
            {
                restFrames = 0;
            }
            return sign + hour.ToString("D2") + ":" + min.ToString("D2") + ":" + sec.ToString("D2") + "." + restFrames.ToString("D2");
        }
    }
}
