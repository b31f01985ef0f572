using UnityEngine;

// Plays the sound effects through the AudioSource beside it, whose output goes to
// the SoundEffectsVolume group of Audio/MasterMixer (see SetVolumes).
public class AudioManager : MonoBehaviour
{
    private AudioSource audioSource;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }

    public void PlayPositionIndependentClip(AudioClip clip)
    {
        audioSource.PlayOneShot(clip);
    }

    public void PlayPositionIndependentClip(AudioClip clip, float volume)
    {
        audioSource.PlayOneShot(clip, volume);
    }

    // A sound from the map is heard only when its position is in the main view.
    public void PlayClip(AudioClip clip, Vector3 position)
    {
        Camera mainCamera = GameObject.Find("Main camera").GetComponent<Camera>();
        Vector3 vp = mainCamera.WorldToViewportPoint(position);
        if (new Rect(0, 0, 1, 1).Contains(vp))
        {
            audioSource.PlayOneShot(clip);
        }
    }
}
