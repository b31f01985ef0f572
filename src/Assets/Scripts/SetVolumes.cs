/*
 * On start, copies the saved music and effects volumes from PlayerPrefs into the MasterMixer; an
 * unsaved key gives 0.
 */
using UnityEngine;

class SetVolumes : MonoBehaviour
{
    void Start()
    {
        UnityEngine.Audio.AudioMixer mixer = Resources.Load("Audio/MasterMixer") as UnityEngine.Audio.AudioMixer;

        mixer.SetFloat("MusicVolume", PlayerPrefs.GetFloat("MusicVolume"));
        mixer.SetFloat("SoundEffectsVolume", PlayerPrefs.GetFloat("SoundEffectsVolume"));
    }

}
