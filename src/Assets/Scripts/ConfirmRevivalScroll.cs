/*
 * Handles the two answers to the revival scroll prompt: die, or spend the equipped scroll by
 * clearing it and reviving.
 */
using UnityEngine;

public class ConfirmRevivalScroll : MonoBehaviour
{

	public void Die()
	{
		FindObjectOfType<MainScript>().Die();
	}

	public void UseRevivalScroll()
	{
		PlayerPrefs.SetString("Equipped consumable", "");
		FindObjectOfType<MainScript>().Revive();
	}
}
