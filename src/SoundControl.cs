/*
 * Keeps game-wide sound and music volumes in static fields, loaded from PlayerPrefs at Start and
 * clamped to 0–1. It plays one-shot effects and background music from the asset bundle that
 * matches whether the game is running. SoundVolumeSync components read these volumes to update
 * their AudioSources. In the Windows editor, the inspector text area periodically lists the
 * volumes and the clips recorded by AddClip.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(AudioSource))]
public class SoundControl : MonoBehaviour
{
    /// <summary>
    /// Static and set by Start, so PlayBackMusicName needs a started instance first, and the last
    /// instance to start wins.
    /// </summary>
    private static AudioSource audioSource;
    private int timeshow;

    private static List<AudioClip> clips = new List<AudioClip>();
    public static float soundVolume = 1f;
    public static float musicVolume = 1f;

    public string soundSaveName = string.Empty;
    public string musicSaveName = string.Empty;

    [TextArea(10,20)]
    public string Clips = string.Empty;

    void Start()
    {
        audioSource = transform.GetComponent<AudioSource>();

        // The keys come from the inspector fields. A stored value that float.Parse cannot read
        // throws here.
        string sound = PlayerPrefs.GetString(soundSaveName);
        if (!string.IsNullOrEmpty(sound))
        {
            Debug.Log("soudVolum=" + sound);
            soundVolume = ClampVolume(float.Parse(sound));
        }

        string music = PlayerPrefs.GetString(musicSaveName);
        if (!string.IsNullOrEmpty(music))
        {
            Debug.Log("musicVolum=" + music);
            musicVolume = ClampVolume(float.Parse(music));
            SetBackMusicVolume(musicVolume);
        }
    }

    void FixedUpdate()
    {
        // timeshow starts at 0, so the first qualifying step refreshes at once, then every 100
        // fixed steps.
        if (clips.Count > 0 && MethodLibrary.GetPlatform() == RuntimePlatform.WindowsEditor)
        {
            timeshow--;
            if (timeshow <= 0)
            {
                Clips = "soundVolume=" + soundVolume + "\nmusicVolume=" + musicVolume + "\n\n" + MethodLibrary.ArrayToString(clips);
                timeshow = 100;
            }
        }
    }

    /// <summary>
    /// 纪录添加过的音效
    /// </summary>
    /// <param name="_ac"></param>
    public static void AddClip(AudioClip _ac)
    {
        // Duplicates are skipped. PlaySound and PlayBackMusicName do not record clips here.
        if (!clips.Contains(_ac))
        {
            clips.Add(_ac);
        }
    }

    public  static void PlaySound(string _name)
    {
        //如果音效低于0.01逽不需要播放
        if (soundVolume<0.01f)
        {
            return;
        }

        AudioClip ac = null;
        //先从资源中加载
        if (UnityToLuaGCFrame.m_gInGame)
        {
            // In game the "bgm" bundle is used, otherwise the "_bgm" bundle, both looked up by
            // clip name.
            ac = AssetsBundleControl.GameAssetsDic["bgm"].LoadAsset(_name, typeof(AudioClip)) as AudioClip;
        }
        else
        {
            ac = AssetsBundleControl.AssetsDic["_bgm"].LoadAsset(_name, typeof(AudioClip)) as AudioClip;
        }

        if (ac == null)
        {
            return;
        }
        // The clip plays at the origin at soundVolume, separate from audioSource.
        AudioSource.PlayClipAtPoint(ac, Vector3.zero, soundVolume);
    }

    public static void SetSoundVolume(float _volume)
    {
        soundVolume = ClampVolume(_volume);
    }

    public static void PlayBackMusicName(string _name)
    {
        AudioClip ac = null;
        //先从资源中加载
        if (UnityToLuaGCFrame.m_gInGame)
        {
            ac = AssetsBundleControl.GameAssetsDic["bgm"].LoadAsset(_name, typeof(AudioClip)) as AudioClip;
        }
        else
        {
            ac = AssetsBundleControl.AssetsDic["_bgm"].LoadAsset(_name, typeof(AudioClip)) as AudioClip;
        }

        // The current music is stopped and cleared before the load check, so a missing clip leaves
        // silence.
        audioSource.Stop();
        audioSource.clip = null;
        if (ac == null)
        {
            Debug.LogError("加载游戏音效====Errir");
            return;
        }
        audioSource.clip = ac;
        audioSource.Play();
    }

    public static void SetBackMusicVolume(float _num)
    {
        musicVolume = ClampVolume(_num);
    }

    private static float ClampVolume(float _value)
    {
        return Mathf.Clamp(_value, 0f, 1f);
    }
}
