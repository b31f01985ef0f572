/*
 * Hides this GameObject when GoalClosed is called.
 */
using UnityEngine;

public class GoalStatement : MonoBehaviour {

	public GoalStatement() {}

	public void GoalClosed()
	{
		gameObject.SetActive(false);
	}
}
