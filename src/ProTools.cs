/*
 * Exposes two native conversions to a pixel value, one taking a PCM value and one taking a decibel
 * value.
 */
using System.Runtime.InteropServices;

namespace Braveren.AppFramework
{
    public class ProTools
    {
        [DllImport("AfBaseToolsCPP.dll", CharSet = CharSet.Unicode)]
        public static extern double PCM2Pixel(double pcm);

        [DllImport("AfBaseToolsCPP.dll", CharSet = CharSet.Unicode)]
        public static extern double dB2Pixel(double pcm);
    }
}
