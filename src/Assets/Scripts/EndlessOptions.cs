/*
 * Edits endless-mode tuning values, stored as PlayerPrefs ints, through child InputFields. Start
 * finds each field by child name and fills it with the saved value. SaveOptions parses every field
 * back into the same key, and GiveAllUpgrades marks a fixed list of upgrades as bought.
 * SaveOptions relies on the field objects that Start caches, so Start must have run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndlessOptions : MonoBehaviour
{
	private GameObject minTotalHealthPhase1;
	private GameObject maxTotalHealthPhase1;
	private GameObject minTotalHealthPhase2;
	private GameObject maxTotalHealthPhase2;
	private GameObject minTotalHealthPhase3;
	private GameObject maxTotalHealthPhase3;
	private GameObject minDelayBetweenWaves;
	private GameObject maxDelayBetweenWaves;
	private GameObject phase1Duration;
	private GameObject phase2Duration;

	void Start()
	{
		// Child names must match exactly; transform.Find returns null for a missing child, and the
		// .gameObject access then throws.
		minTotalHealthPhase1 = gameObject.transform.Find("minTotalHealthPhase1").gameObject;
		maxTotalHealthPhase1 = gameObject.transform.Find("maxTotalHealthPhase1").gameObject;
		minTotalHealthPhase2 = gameObject.transform.Find("minTotalHealthPhase2").gameObject;
		maxTotalHealthPhase2 = gameObject.transform.Find("maxTotalHealthPhase2").gameObject;
		minTotalHealthPhase3 = gameObject.transform.Find("minTotalHealthPhase3").gameObject;
		maxTotalHealthPhase3 = gameObject.transform.Find("maxTotalHealthPhase3").gameObject;
		minDelayBetweenWaves = gameObject.transform.Find("minDelayBetweenWaves").gameObject;
		maxDelayBetweenWaves = gameObject.transform.Find("maxDelayBetweenWaves").gameObject;
		phase1Duration = gameObject.transform.Find("phase1Duration").gameObject;
		phase2Duration = gameObject.transform.Find("phase2Duration").gameObject;

		// Unset keys read as 0, so on a fresh install every field shows 0.
		minTotalHealthPhase1.GetComponent<InputField>().text = PlayerPrefs.GetInt("minTotalHealthPhase1").ToString();
		maxTotalHealthPhase1.GetComponent<InputField>().text = PlayerPrefs.GetInt("maxTotalHealthPhase1").ToString();
		minTotalHealthPhase2.GetComponent<InputField>().text = PlayerPrefs.GetInt("minTotalHealthPhase2").ToString();
		maxTotalHealthPhase2.GetComponent<InputField>().text = PlayerPrefs.GetInt("maxTotalHealthPhase2").ToString();
		minTotalHealthPhase3.GetComponent<InputField>().text = PlayerPrefs.GetInt("minTotalHealthPhase3").ToString();
		maxTotalHealthPhase3.GetComponent<InputField>().text = PlayerPrefs.GetInt("maxTotalHealthPhase3").ToString();
		minDelayBetweenWaves.GetComponent<InputField>().text = PlayerPrefs.GetInt("minDelayBetweenWaves").ToString();
		maxDelayBetweenWaves.GetComponent<InputField>().text = PlayerPrefs.GetInt("maxDelayBetweenWaves").ToString();
		phase1Duration.GetComponent<InputField>().text = PlayerPrefs.GetInt("phase1Duration").ToString();
		phase2Duration.GetComponent<InputField>().text = PlayerPrefs.GetInt("phase2Duration").ToString();
	}

	/// <summary>
	/// Fields are parsed in order with int.Parse, which throws on empty or non-integer text. Keys
	/// saved before the failing field keep their new values, and the remaining keys keep their old
	/// ones.
	/// </summary>
	public void SaveOptions()
	{
		PlayerPrefs.SetInt("minTotalHealthPhase1", int.Parse(minTotalHealthPhase1.GetComponent<InputField>().text));
		PlayerPrefs.SetInt("maxTotalHealthPhase1", int.Parse(maxTotalHealthPhase1.GetComponent<InputField>().text));
		PlayerPrefs.SetInt("minTotalHealthPhase2", int.Parse(minTotalHealthPhase2.GetComponent<InputField>().text));
		PlayerPrefs.SetInt("maxTotalHealthPhase2", int.Parse(maxTotalHealthPhase2.GetComponent<InputField>().text));
		PlayerPrefs.SetInt("minTotalHealthPhase3", int.Parse(minTotalHealthPhase3.GetComponent<InputField>().text));
		PlayerPrefs.SetInt("maxTotalHealthPhase3", int.Parse(maxTotalHealthPhase3.GetComponent<InputField>().text));
		PlayerPrefs.SetInt("minDelayBetweenWaves", int.Parse(minDelayBetweenWaves.GetComponent<InputField>().text));
		PlayerPrefs.SetInt("maxDelayBetweenWaves", int.Parse(maxDelayBetweenWaves.GetComponent<InputField>().text));
		PlayerPrefs.SetInt("phase1Duration", int.Parse(phase1Duration.GetComponent<InputField>().text));
		PlayerPrefs.SetInt("phase2Duration", int.Parse(phase2Duration.GetComponent<InputField>().text));
	}

	/// <summary>
	/// Sets a flag of 1 under each listed key, spaces included; nothing here checks that a key
	/// names a real upgrade.
	/// </summary>
	public void GiveAllUpgrades()
	{
		PlayerPrefs.SetInt("Bought Reinforced glass 1", 1);
		PlayerPrefs.SetInt("Bought Reinforced glass 2", 1);
		PlayerPrefs.SetInt("Bought Reinforced glass 3", 1);
		PlayerPrefs.SetInt("Bought Reinforced glass 4", 1);
		PlayerPrefs.SetInt("Bought Reinforced glass 5", 1);
		PlayerPrefs.SetInt("Bought Piercing light", 1);
		PlayerPrefs.SetInt("Bought Shield 1", 1);
		PlayerPrefs.SetInt("Bought Shield 2", 1);
		PlayerPrefs.SetInt("Bought Shield 3", 1);
		PlayerPrefs.SetInt("Bought Phase ring 1", 1);
		PlayerPrefs.SetInt("Bought Phase ring 2", 1);
		PlayerPrefs.SetInt("Bought Portal charm", 1);
	}
}
