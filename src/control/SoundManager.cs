using UnityEngine;

namespace meldenex.control
{
    /// <summary>
    /// No audio plays here; the manager keeps the volume and mute flags in PlayerPrefs and
    /// records the last music and sound that would play (none while muted).
    /// </summary>
    public static class SoundManager
    {
        const string MusicVolumeKey = "soundMusicVolume";
        const string MusicMutedKey = "soundMusicMuted";
        const string SoundMutedKey = "soundSfxMuted";

        public static string lastMusic;
        public static string lastSound;

        public static void SetMusicVolume(float volume)
        {
            PlayerPrefs.SetFloat(MusicVolumeKey, volume);
        }

        public static void PlayMusic(string name)
        {
            if (!GetMusicMuted()) lastMusic = name;
        }

        public static void PlaySound(string name)
        {
            if (!GetSoundMuted()) lastSound = name;
        }

        public static void SetSoundMuted(bool muted)
        {
            PlayerPrefs.SetInt(SoundMutedKey, muted ? 1 : 0);
        }

        public static void SetMusicMuted(bool muted)
        {
            PlayerPrefs.SetInt(MusicMutedKey, muted ? 1 : 0);
        }

        public static bool GetSoundMuted()
        {
            return PlayerPrefs.GetInt(SoundMutedKey, 0) == 1;
        }

        public static bool GetMusicMuted()
        {
            return PlayerPrefs.GetInt(MusicMutedKey, 0) == 1;
        }
    }
}
