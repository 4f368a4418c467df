/*
 * Links one settings toggle and slider to SoundControl according to Type. For music or sound, the
 * slider value becomes that volume, and a value above 0 turns the toggle on. For Vibrate, the
 * toggle either restores both volumes from the strings saved in PlayerPrefs or sets both to 0.
 */
using System;
using UnityEngine;

public class OptionItem : MonoBehaviour
{
    public enum OptionType
    {
        sound=0,
        music,
        Vibrate,
    };

    public  UnityEngine.UI.Toggle               TG = null;
    public  UnityEngine.UI.Slider               Sd = null;

    public OptionType                           Type= OptionType.music;
    
    /// <summary>
    /// A missing or empty saved value gives 0; a stored value is parsed and clamped to 0..1, and a
    /// non-numeric one makes float.Parse throw.
    /// </summary>
    public float GetMusicVolume()
    {      
        string musicValue = PlayerPrefs.GetString("MusicVolumnKey");        
        if (!string.IsNullOrEmpty(musicValue))
        {
            Debug.Log("musicVolum=" + musicValue);
            return ClampVolume(float.Parse(musicValue));
        }
        return 0;
    }

    public float GetSoundVolume()
    {    
        string soundValue = PlayerPrefs.GetString("EffectVolumnKey");          
        if (!string.IsNullOrEmpty(soundValue))
        {
            Debug.Log("musicVolum=" + soundValue);
            return ClampVolume(float.Parse(soundValue));
        }
        return 0;
    }

    /// <summary>
    /// E.g. 1.4 becomes 1 and -0.2 becomes 0.
    /// </summary>
    static float ClampVolume(float _value)
    {
        return Mathf.Clamp(_value, 0f, 1f);
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetValue()
    {
        switch (Type)
        {
            case OptionType.music:
                if (Sd != null)
                {
                    SoundControl.SetBackMusicVolume(Sd.value);                    
                    // The toggle is only switched on here, never off when the slider reaches 0.
                    if (TG !=null && Sd.value>0)
                    {
                        TG.isOn = true;
                    }
                }
                break;
            case OptionType.sound:
                if (Sd != null)
                {
                    SoundControl.SetSoundVolume(Sd.value);                   
                    if (TG != null && Sd.value>0)
                    {
                        TG.isOn = true;
                    }
                }
                break;
            case OptionType.Vibrate:                
                if (TG != null)
                {
                    // The saved strings are only read in this method, so muting does not change
                    // them and turning on again restores the old volumes.
                    if (TG.isOn)
                    {                        
                        SoundControl.SetBackMusicVolume(GetMusicVolume());                        
                        SoundControl.SetSoundVolume(GetSoundVolume());
                    }
                    else
                    {
                        SoundControl.SetBackMusicVolume(0f);                        
                        SoundControl.SetSoundVolume(0f);
                    }
                }
                break;
            default:break;
        }        
    }
}
