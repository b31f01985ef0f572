using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

public class StartMenu : MonoBehaviour {

    public bool currentlyInGame;

    // Called by the sound effects slider (SoundEffectsVolume) when it is let go.
    public void SoundEffectsVolumeChanged() {
        float volume = FindObjectOfType<SoundEffectsVolume>().GetComponent<Slider>().value;
        PlayerPrefs.SetFloat("SoundEffectsVolume", volume);
        Resources.Load<AudioMixer>("Audio/MasterMixer").SetFloat("SoundEffectsVolume", volume);
    }
}
