/*
 * Saves an endless run to PlayerPrefs and restores it when the scene starts. Start reads mob and
 * drop counts plus per-index keys, then respawns each entry through the "Main" pool or SpawnDrops.
 * Update rewrites the same keys from the live scene every 60 frames: AddMobsData and AddDropsData
 * collect them into an EndlessStateData, which is then written out. The class also owns a
 * single-slot boost timer: StartExpiration sets the BoostIdx/Boost1 keys and the countdown, and
 * Update calls ExpireActiveBoost when the countdown runs out. Key names on the save and load sides
 * must stay identical.
 */
using UnityEngine;
using PathologicalGames;

public class Endless : MonoBehaviour
{
	/// <summary>
	/// Full length in seconds of a boost started by StartExpiration; also the divisor in
	/// ExpirationAmount.
	/// </summary>
	public float expireDuration;

	/// <summary>
	/// Seconds left on the active boost; zero means no countdown runs.
	/// </summary>
	private float expireTimeLeft;
	/// <summary>
	/// Frames since the last save. Starting far above 60 makes the first Update save at once.
	/// </summary>
	private int frameIdx = 10000;
	private SpawnDrops spawnDrops;

	/// <summary>
	/// One mob's saved tag, world position and health; SpawnMob uses the tag as the pool prefab
	/// name.
	/// </summary>
	private class MobData
	{
		public string tag;
		public Vector3 pos;
		public int health;
	}

	/// <summary>
	/// Pending save, split by PlayerPrefs value type so Update can write each dictionary with the
	/// matching setter.
	/// </summary>
	private class EndlessStateData
	{
		public System.Collections.Generic.Dictionary<string, int> Ints = new System.Collections.Generic.Dictionary<string, int>();
		public System.Collections.Generic.Dictionary<string, string> Strings = new System.Collections.Generic.Dictionary<string, string>();
		public System.Collections.Generic.Dictionary<string, float> Floats = new System.Collections.Generic.Dictionary<string, float>();
	}

	void Start()
	{
		// Set again before any Update so the first frame saves immediately: 10000 + 1 is already
		// past 60.
		frameIdx = 10000;

		spawnDrops = FindObjectOfType<SpawnDrops>();


		// Spawning mobs
		int nrMobs = PlayerPrefs.GetInt("EndlessNrMobs");
		// Missing keys read as 0 or empty, so with no save nrMobs is 0 and nothing spawns. Every
		// record is read before the first spawn.
		System.Collections.Generic.List<MobData> mobsData = new System.Collections.Generic.List<MobData>();

		for (int i = 0; i < nrMobs; ++i)
		{
			MobData mobData = new MobData();

			mobData.tag = PlayerPrefs.GetString("EndlessMobTag" + i);
			mobData.pos.x = PlayerPrefs.GetFloat("EndlessMobPosX" + i);
			mobData.pos.y = PlayerPrefs.GetFloat("EndlessMobPosY" + i);
			mobData.pos.z = PlayerPrefs.GetFloat("EndlessMobPosZ" + i);
			mobData.health = PlayerPrefs.GetInt("EndlessMobHealth" + i);
			mobsData.Add(mobData);
		}

		foreach (var mobData in mobsData)
		{
			SpawnMob(mobData);
		}

		// Spawning drops
		spawnDrops = FindObjectOfType<SpawnDrops>();

		// Each saved boost drop is recreated at its position and then given its boost by name, so
		// the pickup keeps the boost it had when saved.
		int boostDropNr = PlayerPrefs.GetInt("EndlessNrBoostDrops");
		for (int i = 0; i < boostDropNr; ++i)
		{
			string boostName = PlayerPrefs.GetString("EndlessBoostDropName" + i);
			Vector3 pos;
			pos.x = PlayerPrefs.GetFloat("EndlessBoostDropPosX" + i);
			pos.y = PlayerPrefs.GetFloat("EndlessBoostDropPosY" + i);
			pos.z = PlayerPrefs.GetFloat("EndlessBoostDropPosZ" + i);
			var boostDrop = spawnDrops.InstantiateBoostDrop(pos);
			boostDrop.GetComponent<BoostDrop>().Initialize(boostName);
		}

		// Restores the remaining boost time; with no saved value it reads 0 and Update runs no
		// countdown.
		expireTimeLeft = PlayerPrefs.GetFloat("EndlessBoostExpiration");

		int firestormDropNr = PlayerPrefs.GetInt("EndlessNrFirestorms");
		for (int i = 0; i < firestormDropNr; ++i)
		{
			Vector3 pos;
			pos.x = PlayerPrefs.GetFloat("EndlessFirestormPosX" + i);
			pos.y = PlayerPrefs.GetFloat("EndlessFirestormPosY" + i);
			pos.z = PlayerPrefs.GetFloat("EndlessFirestormPosZ" + i);
			spawnDrops.InstantiateFirestormDrop(pos);
		}

		int stopwatchDropNr = PlayerPrefs.GetInt("EndlessNrStopwatches");
		for (int i = 0; i < stopwatchDropNr; ++i)
		{
			Vector3 pos;
			pos.x = PlayerPrefs.GetFloat("EndlessStopwatchPosX" + i);
			pos.y = PlayerPrefs.GetFloat("EndlessStopwatchPosY" + i);
			pos.z = PlayerPrefs.GetFloat("EndlessStopwatchPosZ" + i);
			spawnDrops.InstantiateStopwatchDrop(pos);
		}

		// Heart keys put the index before the field name, e.g. EndlessHeart3PosX, unlike the other
		// drops; AddDropsData writes the same layout.
		int heartsNr = PlayerPrefs.GetInt("EndlessHeartsNr");
		for (int i = 0; i < heartsNr; ++i)
		{
			string basePrefsName = "EndlessHeart" + i.ToString();

			Vector3 pos;
			pos.x = PlayerPrefs.GetFloat(basePrefsName + "PosX");
			pos.y = PlayerPrefs.GetFloat(basePrefsName + "PosY");
			pos.z = PlayerPrefs.GetFloat(basePrefsName + "PosZ");
			spawnDrops.InstantiateHealthDrop(pos);
		}
	}

	void Update()
	{
		// Counts down only while positive. On reaching zero it clamps to 0 and expires the boost
		// once, and later frames skip the block.
		if (expireTimeLeft > 0)
		{
			expireTimeLeft -= Time.deltaTime;
			if (expireTimeLeft <= 0)
			{
				expireTimeLeft = 0;
				ExpireActiveBoost();
			}
		}


		// Save throttle: once frameIdx is reset to 0, the next save runs when it climbs back to
		// 60, so saves happen every 60th frame.
		++frameIdx;
		if (frameIdx < 60)
		{
			return;
		}

		frameIdx = 0;

		// SAVE

		EndlessStateData stateData = new EndlessStateData();

		// Both collectors fill stateData, and the dictionaries are written afterwards with one
		// setter per type.
		AddMobsData(ref stateData);
		AddDropsData(ref stateData);

		foreach (var entry in stateData.Ints)
		{
			PlayerPrefs.SetInt(entry.Key, entry.Value);
		}
		foreach (var entry in stateData.Strings)
		{
			PlayerPrefs.SetString(entry.Key, entry.Value);
		}
		foreach (var entry in stateData.Floats)
		{
			PlayerPrefs.SetFloat(entry.Key, entry.Value);
		}
	}

	/// <summary>
	/// Records every saveable mob under EndlessMob* keys. A mob is kept only if it is non-null, not
	/// expired, alive and has no RejectionAI. For the Depression, SocialAnxiety and Anger tags, its
	/// AI must also not report IsFictional. Entries above the new count from an older save stay in
	/// PlayerPrefs, but Start reads only up to EndlessNrMobs.
	/// </summary>
	private void AddMobsData(ref EndlessStateData stateData)
	{
		System.Collections.Generic.List<MobData> mobsData = new System.Collections.Generic.List<MobData>();
		System.Collections.Generic.List<GameObject> mobs = GetAllMobs.Get();
		foreach (GameObject mob in mobs)
		{
			if (mob != null && !mob.GetComponent<MobExpiration>().Expired() && mob.GetComponent<MobHealth>().alive && mob.GetComponent<RejectionAI>() == null)
			{
				bool isFictional = false;
				if (mob.tag == "Depression" && mob.GetComponent<DepressionAI>().IsFictional())
				{
					isFictional = true;
				}
				if (mob.tag == "SocialAnxiety" && mob.GetComponent<SocialAnxietyAI>().IsFictional())
				{
					isFictional = true;
				}
				if (mob.tag == "Anger" && mob.GetComponent<AngerAI>().IsFictional())
				{
					isFictional = true;
				}
				if (!isFictional)
				{
					mobsData.Add(GetMobData(mob.GetComponent<MobExpiration>()));
				}
			}
		}

		stateData.Ints["EndlessNrMobs"] = mobsData.Count;
		for (int i = 0; i < mobsData.Count; ++i)
		{
			stateData.Strings["EndlessMobTag" + i] = mobsData[i].tag;
			stateData.Floats["EndlessMobPosX" + i] = mobsData[i].pos.x;
			stateData.Floats["EndlessMobPosY" + i] = mobsData[i].pos.y;
			stateData.Floats["EndlessMobPosZ" + i] = mobsData[i].pos.z;
			stateData.Ints["EndlessMobHealth" + i] = mobsData[i].health;
		}
	}

	/// <summary>
	/// Groups drops from SpawnDrops.GetAllDrops by BoostDrop component or by tag, and stores
	/// positions per group. Each count goes straight to PlayerPrefs here, while the per-index
	/// entries go through stateData and are written when Update flushes it.
	/// </summary>
	private void AddDropsData(ref EndlessStateData stateData)
	{
		// nr drops
		var allDrops = spawnDrops.GetAllDrops();


		var boostDrops = new System.Collections.Generic.List<GameObject>();
		foreach (var drop in allDrops) {
			if (drop.GetComponent<BoostDrop> () != null) {
				boostDrops.Add (drop);
			}
		}
		PlayerPrefs.SetInt("EndlessNrBoostDrops", boostDrops.Count);
		for (int i = 0; i < boostDrops.Count; ++i)
		{
			// Saves the boost's InternalName, which Start later passes back to
			// BoostDrop.Initialize.
			stateData.Strings["EndlessBoostDropName" + i] = boostDrops[i].GetComponent<BoostDrop>().GetChosenBoost().InternalName;
			stateData.Floats["EndlessBoostDropPosX" + i] = boostDrops[i].transform.position.x;
			stateData.Floats["EndlessBoostDropPosY" + i] = boostDrops[i].transform.position.y;
			stateData.Floats["EndlessBoostDropPosZ" + i] = boostDrops[i].transform.position.z;
		}

		// Remaining boost time is saved with the drops so Start can resume the countdown.
		PlayerPrefs.SetFloat("EndlessBoostExpiration", expireTimeLeft);

		// firestorm drops
		{
			var firestormDrops = new System.Collections.Generic.List<GameObject>();
			foreach (var drop in allDrops) {
			if (drop.tag == "FirestormConsumable") {
					firestormDrops.Add (drop);
				}
			}
			PlayerPrefs.SetInt("EndlessNrFirestorms", firestormDrops.Count);
			for (int i = 0; i < firestormDrops.Count; ++i)
			{
				stateData.Floats["EndlessFirestormPosX" + i] = firestormDrops[i].transform.position.x;
				stateData.Floats["EndlessFirestormPosY" + i] = firestormDrops[i].transform.position.y;
				stateData.Floats["EndlessFirestormPosZ" + i] = firestormDrops[i].transform.position.z;
			}
		}


		// stopwatch drops
		{
			var stopwatchDrops = new System.Collections.Generic.List<GameObject>();
			foreach (var drop in allDrops) {
				if (drop.tag == "StopwatchConsumable") {
					stopwatchDrops.Add (drop);
				}
			}

			PlayerPrefs.SetInt("EndlessNrStopwatches", stopwatchDrops.Count);
			for (int i = 0; i < stopwatchDrops.Count; ++i)
			{
				stateData.Floats["EndlessStopwatchPosX" + i] = stopwatchDrops[i].transform.position.x;
				stateData.Floats["EndlessStopwatchPosY" + i] = stopwatchDrops[i].transform.position.y;
				stateData.Floats["EndlessStopwatchPosZ" + i] = stopwatchDrops[i].transform.position.z;
			}
		}

		// health drops
		{
			var healthDrops = new System.Collections.Generic.List<GameObject>();
			foreach (var drop in allDrops) {
				if (drop.tag == "Health") {
					healthDrops.Add (drop);
				}
			}

			PlayerPrefs.SetInt("EndlessHeartsNr", healthDrops.Count);
			for (int i = 0; i < healthDrops.Count; ++i)
			{
				string basePrefsName = "EndlessHeart" + i.ToString();
				stateData.Floats[basePrefsName + "PosX"] = healthDrops[i].transform.position.x;
				stateData.Floats[basePrefsName + "PosY"] = healthDrops[i].transform.position.y;
				stateData.Floats[basePrefsName + "PosZ"] = healthDrops[i].transform.position.z;
			}
		}
	}

	/// <summary>
	/// Copies tag, position and current health from the mob's object; MobExpiration serves only as
	/// the handle to that object.
	/// </summary>
	private MobData GetMobData(MobExpiration mob)
	{
		MobData mobData = new MobData();
		mobData.tag = mob.tag;
		mobData.pos = mob.transform.position;
		mobData.health = mob.GetComponent<MobHealth>().GetHealth();
		return mobData;
	}

	/// <summary>
	/// Spawns from the "Main" pool using the saved tag as the prefab name, then overwrites
	/// startHealth with the saved health.
	/// </summary>
	private void SpawnMob(MobData mob)
	{
		var spawnedMob = PoolManager.Pools["Main"].Spawn(mob.tag, mob.pos, Quaternion.identity).gameObject;
		spawnedMob.GetComponent<MobHealth>().startHealth = mob.health;
	}

	/// <summary>
	/// Any previous boost is cleared first, because only slot Boost1 exists. BoostIdx=1 then marks
	/// a boost as active, Boost1 holds its name, and a key named after the boost is set to 1. The
	/// countdown restarts at expireDuration.
	/// </summary>
	public void StartExpiration(string boostName)
	{
		ExpireActiveBoost();
		PlayerPrefs.SetInt("BoostIdx", 1);
		PlayerPrefs.SetString("Boost1", boostName);
		PlayerPrefs.SetInt(boostName, 1);

		expireTimeLeft = expireDuration;
	}

	/// <summary>
	/// Turns off the boost named in Boost1 by setting its key and BoostIdx to 0; does nothing when
	/// BoostIdx isn't 1.
	/// </summary>
	private void ExpireActiveBoost()
	{
		int boostIdx = PlayerPrefs.GetInt("BoostIdx");
		if (boostIdx == 1)
		{
			string boostName = PlayerPrefs.GetString("Boost1");
			PlayerPrefs.SetInt(boostName, 0);
			PlayerPrefs.SetInt("BoostIdx", 0);
		}
	}

	/// <summary>
	/// Fraction of boost time left: 5 s left of a 20 s duration gives 0.25, and it is 0 once
	/// expired.
	/// </summary>
	public float ExpirationAmount()
	{
		return expireTimeLeft / expireDuration;
	}

}
