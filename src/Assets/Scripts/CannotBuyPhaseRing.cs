/*
 * Fills the child Text object with a message naming the level needed before the ring can be
 * bought.
 */
using UnityEngine;
using UnityEngine.UI;

public class CannotBuyPhaseRing : MonoBehaviour
{
	public void SetLevel(int level)
	{
		GameObject text = transform.Find("Text").gameObject;
		text.GetComponent<Text>().text = "You must reach level " + level.ToString() + " before you can buy this ring.";
	}
}
