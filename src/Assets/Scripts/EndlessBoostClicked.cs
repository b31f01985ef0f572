/*
 * Toggles a panel describing the active endless boost each time this object is pressed, and hides
 * it whenever BoostIdx drops to 0.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

public class EndlessBoostClicked : MonoBehaviour, IPointerDownHandler
{
	private bool isActive;
	private GameObject boostDescription;

	void Start()
	{
		// Looked up while still active and then hidden, because GameObject.Find does not return
		// inactive objects.
		boostDescription = GameObject.Find("BoostDescriptionEndless");
		boostDescription.SetActive(false);
	}


	public void OnPointerDown(PointerEventData eventData)
	{
		if (PlayerPrefs.GetInt("BoostIdx") == 1)
		{
			isActive = !isActive;
			if (isActive)
			{
				boostDescription.SetActive(true);
				Boosts boosts = new Boosts();
				List<Boosts.Boost> boostList = boosts.GetBoosts();

				foreach (Boosts.Boost boost in boostList)
				{
					// Uses the description of the Boosts entry whose InternalName matches Boost1.
					if (boost.InternalName == PlayerPrefs.GetString("Boost1"))
					{
						boostDescription.GetComponentInChildren<Text>().text = boost.DescriptionEndless;
					}
				}
			}
			else
			{
				boostDescription.SetActive(false);
			}
		}
	}

	void Update()
	{
		if (PlayerPrefs.GetInt("BoostIdx") == 0)
		{
			isActive = false;
			boostDescription.SetActive(false);
		}
	}
}
