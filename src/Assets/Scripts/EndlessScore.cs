/*
 * Shows the CurrentScore PlayerPrefs value, prefixed with "SCORE: ", in this object's Text,
 * redrawing only when the stored value changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndlessScore : MonoBehaviour
{

	private int score = -1;

	void OnEnable()
	{
		DisplayScore();
	}

	void Update()
	{
		if (score != PlayerPrefs.GetInt("CurrentScore"))
		{
			DisplayScore();
		}
	}

	void DisplayScore()
	{
		Text text = GetComponent<Text>();
		text.text = "SCORE: " + PlayerPrefs.GetInt("CurrentScore").ToString();
		score = PlayerPrefs.GetInt("CurrentScore");
	}

}
