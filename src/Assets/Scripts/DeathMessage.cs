/*
 * Forwards the restart and revive buttons of the death message to MainScript.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeathMessage : MonoBehaviour
{
	public void Restart()
    {
		FindObjectOfType<MainScript>().Restart();
	}

	public void Revive()
	{
		FindObjectOfType<MainScript>().Revive();
	}
}
