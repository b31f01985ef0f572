/*
 * Fills the dialog's child "Text" with a note that the named consumable is already carried and
 * only one fits.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlreadyHaveThisConsumable : MonoBehaviour
{
	public void SetText(string equipped)
	{
		GameObject text = transform.Find("Text").gameObject;
		text.GetComponent<Text>().text = "You already have <b>" + equipped + "</b>. You can carry only one.";
	}
}
