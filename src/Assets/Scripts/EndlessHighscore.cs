/*
 * Shows the BestScore PlayerPrefs value in this object's Text, redrawing only when the stored
 * value differs from the last one shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndlessHighscore : MonoBehaviour
{

	private int score = -1;

	void OnEnable()
	{
		DisplayScore();
	}

	void Update()
	{
		if (score != PlayerPrefs.GetInt("BestScore"))
		{
			DisplayScore();
		}
	}

	void DisplayScore()
	{
		Text text = GetComponent<Text>();
		text.text = PlayerPrefs.GetInt("BestScore").ToString();
		score = PlayerPrefs.GetInt("BestScore");
	}

}
