// Stand-in for the Anti-Cheat Toolkit: obscured values hold the plain value, prefs go to PlayerPrefs, the speed-hack detector only reports when told.
using System;
using System.Globalization;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredInt
    {
        /// <summary>
        /// The value is kept in plain form in this stub, unlike the Anti-Cheat Toolkit, which keeps
        /// obscured values encrypted in memory.
        /// </summary>
        int value;

        public ObscuredInt(int value) { this.value = value; }

        public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
        public static implicit operator int(ObscuredInt value) { return value.value; }

        public override string ToString() { return value.ToString(); }
        public override bool Equals(object obj) { return obj is ObscuredInt && ((ObscuredInt)obj).value == value; }
        public override int GetHashCode() { return value.GetHashCode(); }
    }

    public struct ObscuredDouble
    {
        double value;

        public ObscuredDouble(double value) { this.value = value; }

        public static implicit operator ObscuredDouble(double value) { return new ObscuredDouble(value); }
        public static implicit operator double(ObscuredDouble value) { return value.value; }

        public override string ToString() { return value.ToString(); }
        public override bool Equals(object obj) { return obj is ObscuredDouble && ((ObscuredDouble)obj).value.Equals(value); }
        public override int GetHashCode() { return value.GetHashCode(); }
    }

    public struct ObscuredFloat
    {
        float value;

        public ObscuredFloat(float value) { this.value = value; }

        public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat(value); }
        public static implicit operator float(ObscuredFloat value) { return value.value; }

        public override string ToString() { return value.ToString(); }
        public override bool Equals(object obj) { return obj is ObscuredFloat && ((ObscuredFloat)obj).value.Equals(value); }
        public override int GetHashCode() { return value.GetHashCode(); }
    }

    public static class ObscuredPrefs
    {
        /// <summary>
        /// Keys and values go to PlayerPrefs unencrypted in this stub; the toolkit encrypts both.
        /// </summary>
        public static bool HasKey(string key) { return PlayerPrefs.HasKey(key); }

        public static int GetInt(string key, int defaultValue = 0) { return PlayerPrefs.GetInt(key, defaultValue); }
        public static void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); }

        public static float GetFloat(string key, float defaultValue = 0f) { return PlayerPrefs.GetFloat(key, defaultValue); }
        public static void SetFloat(string key, float value) { PlayerPrefs.SetFloat(key, value); }

        public static string GetString(string key, string defaultValue = "") { return PlayerPrefs.GetString(key, defaultValue); }
        public static void SetString(string key, string value) { PlayerPrefs.SetString(key, value); }

        public static long GetLong(string key, long defaultValue = 0)
        {
            long value;
            if (long.TryParse(PlayerPrefs.GetString(key, ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                return value;
            return defaultValue;
        }

        public static void SetLong(string key, long value) { PlayerPrefs.SetString(key, value.ToString(CultureInfo.InvariantCulture)); }
    }
}

namespace CodeStage.AntiCheat.Detectors
{
    public static class SpeedHackDetector
    {
        static Action callback;

        public static void StartDetection(Action callback)
        {
            // Only stores the callback; the toolkit's detector watches timing itself, while here
            // only ReportSpeedHack invokes it.
            SpeedHackDetector.callback = callback;
        }

        public static void ReportSpeedHack()
        {
            if (callback != null)
                callback();
        }
    }
}
