/*
 * Fills the dialog's child "Text" with a question about swapping the equipped consumable for the
 * wanted one, both names in bold.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlreadyHaveConsumable : MonoBehaviour
{
	public void SetText(string equipped, string wanted)
	{
		GameObject text = transform.Find("Text").gameObject;
		text.GetComponent<Text>().text = "You already have <b>" + equipped + "</b>. Do you want to replace it with <b>" + wanted + "</b>? ";
	}
}
