using UnityEngine;

/// <summary>
/// Plays the game's sounds at the settings' sound volume and its two music tracks at the music
/// volume.
/// </summary>
public class SoundManager : MonoBehaviour
{
    private static SoundManager mInstance;

    public AudioSource bgMusicSrc;
    public AudioSource mapMusicSrc;
    public AudioSource soundSrc;

    public static SoundManager instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = FindObjectOfType(typeof(SoundManager)) as SoundManager;
                if (mInstance == null)
                {
                    var obj = new GameObject("_" + typeof(SoundManager));
                    mInstance = obj.AddComponent<SoundManager>();
                }
            }
            return mInstance;
        }
    }

    private void Awake()
    {
        if (soundSrc == null) soundSrc = gameObject.AddComponent<AudioSource>();
    }

    /// <summary>
    /// Plays the sound named in Resources/Sounds at volume times the settings' sound volume.
    /// </summary>
    public void PlaySound(string soundName, float volume, float pitch = 1)
    {
        soundSrc.pitch = pitch;
        soundSrc.PlayOneShot(Resources.Load<AudioClip>("Sounds/" + soundName), volume * ServiceController.instance.settings.soundVolume);
    }

    public void ApplyVolumes()
    {
        bgMusicSrc.volume = ServiceController.instance.settings.musicVolume;
        mapMusicSrc.volume = ServiceController.instance.settings.musicVolume;
    }
}
