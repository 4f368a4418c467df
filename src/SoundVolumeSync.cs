/*
 * Copies the shared sound or music volume into this object's AudioSource whenever it changes.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SoundVolumeSync : MonoBehaviour
{
    private AudioSource AS;
    /// <summary>
    /// -1 lies outside the clamped 0–1 range, so the first LateUpdate always assigns a volume.
    /// </summary>
    private float volume = -1f;
    /// <summary>
    /// True follows soundVolume, false follows musicVolume.
    /// </summary>
    public bool isSound = true;

    void Start()
    {
        AS = transform.GetComponent<AudioSource>();
    }

    void LateUpdate()
    {
        if (isSound)
        {
            if (volume != SoundControl.soundVolume)
            {
                volume = SoundControl.soundVolume;
                AS.volume = volume;
            }
        }
        else
        {
            if (volume != SoundControl.musicVolume)
            {
                volume = SoundControl.musicVolume;
                AS.volume = volume;
            }
        }
    }
}
