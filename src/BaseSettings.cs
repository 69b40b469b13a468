/*
 * Holds audio switches and volumes in static fields, loads them from PlayerPrefs at startup,
 * pushes the volumes to SoundManager, and writes them back on save. It also estimates total device
 * memory in MB by reading the Linux meminfo file through Java, and falls back to Unity's own
 * figure when that fails.
 */
using UnityEngine;
public class BaseSettings
{
    public static bool allowLoadFromWebServer = false;
    public static bool musicEnabled = true;
    public static bool voiceEnabled = true;
    public static bool soundEnabled = true;

    public static float musicVolume = 0.3f;
    public static float soundVolume = 0.3f;
    public static float voiceVolume = 1f;

    /// <summary>
    /// Missing keys fall back to enabled and to volumes of 0.4 and 0.6, not the 0.3 field
    /// initializers. This needs the SoundManager instance that GameEngineModule.OnInit adds to the
    /// root.
    /// </summary>
    public static void InitBaseSettings(int roleid)
    {
        musicEnabled = PlayerPrefs.GetInt("MusicEnabled", 1) == 1;
        voiceEnabled = PlayerPrefs.GetInt("VoiceEnabled", 1) == 1;
        soundEnabled = PlayerPrefs.GetInt("SoundEnabled", 1) == 1;

        musicVolume = PlayerPrefs.GetFloat("MusicVolume", 0.4f);
        soundVolume = PlayerPrefs.GetFloat("SoundVolume", 0.6f);

        SingletonMonoBehaviour<SoundManager>.Instance.MusicVolume = musicVolume;
        SingletonMonoBehaviour<SoundManager>.Instance.SoundVolume = soundVolume;
    }

    public static void SaveBaseSettings(int roleid)
    {
        PlayerPrefs.SetInt("MusicEnabled", musicEnabled ? 1 : 0);
        PlayerPrefs.SetInt("VoiceEnabled", voiceEnabled ? 1 : 0);
        PlayerPrefs.SetInt("SoundEnabled", soundEnabled ? 1 : 0);

        PlayerPrefs.SetFloat("MusicVolume", musicVolume);
        PlayerPrefs.SetFloat("SoundVolume", soundVolume);

        // PlayerPrefs.Save writes the values to disk now instead of only when the app quits
        // cleanly.
        PlayerPrefs.Save();
    }

    public static int GetTotalMemory()
    {
        try
        {
            AndroidJavaObject reader = new AndroidJavaObject("java.io.FileReader", new object[] { "/proc/meminfo" });
            AndroidJavaObject bufferedReader = new AndroidJavaObject("java.io.BufferedReader", new object[] { reader, 2048 });
            // Only the first line is read. For a line such as "MemTotal: 3858224 kB" the regex
            // takes 3858224, and dividing by 1000 returns 3858.
            string line = bufferedReader.Call<string>("readLine");
            bufferedReader.Call("close");

            //Gets the line that contains MemTotal
            line = line.Substring(line.IndexOf("MemTotal:"));

            //Isolates the numeric string and converts it to a int
            line = System.Text.RegularExpressions.Regex.Match(line, @"(\d+)").Groups[1].Value;

            //Convert to MB, down from KB
            return int.Parse(line) / 1000;
        }
        catch (System.Exception)
        {
            // Any failure lands here and returns Unity's systemMemorySize in MB. Examples are no
            // Java runtime off Android, or a first line without MemTotal, which makes Substring
            // throw.
            return SystemInfo.systemMemorySize;
        }
    }
}
