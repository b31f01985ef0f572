/*
 * Fills the child Text object with a confirmation question that names the boost in bold.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfirmBoost : MonoBehaviour
{
	public void SetText(string boost)
	{
		GameObject text = transform.Find("Text").gameObject;
		text.GetComponent<Text>().text = "Are you sure you want <b>" + boost + "</b>? ";
	}
}
