/*
 * Fills the child Text object with a confirmation question about buying the named item, shown in
 * bold.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfirmItemBuy : MonoBehaviour
{
	public void SetText(string item)
	{
		GameObject text = transform.Find("Text").gameObject;
		text.GetComponent<Text>().text = "Are you sure you want to buy <b>" + item + "</b>? ";
	}
}
