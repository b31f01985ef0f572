/*
 * Sets the colour, text and sound of a popup message.
 */
using UnityEngine.UI;
using UnityEngine;

public class FloatingText : MonoBehaviour
{
    public Color negativeColor;

    public Color positiveColor;

    //Called in inspector
    public AudioClip positiveAudio;

    //Called in inspector
    public AudioClip negativeAudio;

    //Negative because this is used to represent damage for the player
    public void Initialize(int amount)
    {
        var text = GetComponentInChildren<Text>();
        if (amount < 0)
        {
            text.color = negativeColor;
            text.text = amount.ToString();

            GetComponent<AudioSource>().clip = negativeAudio;
            GetComponent<AudioSource>().Play();
        }
        else
        {
            text.color = positiveColor;
            text.text = "+" + amount.ToString();

            GetComponent<AudioSource>().clip = positiveAudio;
            GetComponent<AudioSource>().Play();
        }
    }

    //Damage to the mobs
    public void Initialize(string message)
    {
        var text = GetComponentInChildren<Text>();
        {
            text.color = positiveColor;
            text.text = message;
            GetComponent<AudioSource>().clip = positiveAudio;
            GetComponent<AudioSource>().Play();
        }
    }
}
