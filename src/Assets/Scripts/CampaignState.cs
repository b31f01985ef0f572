/*
 * Takes periodic snapshots of the running campaign into PlayerPrefs and rebuilds them on demand.
 * Update fills three keyed dictionaries through AddMobsData, AddMobSpawnersData and AddDropsData,
 * then writes them out. LoadCampaignState reads the same keys back, removes existing non-rejection
 * mobs and respawns everything. Both sides share a flat key scheme of a count key plus indexed
 * keys such as CampaignMobTag0, so the names must stay identical in save and load. GetStartData
 * caches the SpawnDrops and PlayerPortal references, and both Start and LoadCampaignState call it
 * before use.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CampaignState : MonoBehaviour
{
	private SpawnDrops spawnDrops;
	private PlayerPortal playerPortal;

	/// <summary>
	/// Starting far above 60 pushes the first Update past the threshold, so a snapshot is saved on
	/// the very first frame; after that it counts up from 0 between saves.
	/// </summary>
	int frameIdx = 10000;

	/// <summary>
	/// Plain record of one mob to save or respawn: its prefab or pool key in tag, its world
	/// position and its health.
	/// </summary>
	class MobData
	{
		public string tag;
		public Vector3 pos;
		public int health;
	}


	/// <summary>
	/// Captures a mob's state; for an object tagged RejectionAux the object's name is stored
	/// instead of its tag, and SpawnMob later uses that value as the Resources prefab name.
	/// </summary>
	MobData GetMobData(MobExpiration mob)
	{
		MobData data = new MobData();
		if (mob.tag == "RejectionAux")
			data.tag = mob.gameObject.name;
		else
			data.tag = mob.tag;
		data.pos = mob.transform.position;
		data.health = mob.GetComponent<MobHealth>().GetHealth();
		return data;
	}

	void SpawnMob(MobData mob)
	{
		// Any value containing Rejection is instantiated from Resources/Prefabs/Mobs by name and
		// renamed to match, so a later save records the same name; other tags are spawned from the
		// Main pool with the tag as the pool prefab name. In both cases the saved health becomes
		// startHealth.
		if (mob.tag.Contains("Rejection"))
		{
			GameObject go = Instantiate(Resources.Load("Prefabs/Mobs/" + mob.tag), mob.pos, Quaternion.identity) as GameObject;
			go.name = mob.tag;
			go.GetComponent<MobHealth>().startHealth = mob.health;
		}
		else
		{
			GameObject go = PathologicalGames.PoolManager.Pools["Main"].Spawn(mob.tag, mob.pos, Quaternion.identity).gameObject;
			go.GetComponent<MobHealth>().startHealth = mob.health;
		}
	}

	/// <summary>
	/// Rebuilds the saved campaign in the current scene. PlayerPrefs returns 0 for a missing key,
	/// so with no save every count is 0 and nothing spawns, though the portal still moves to x 0, y
	/// 0.
	/// </summary>
	public void LoadCampaignState()
	{
		// May run before Start, and spawnDrops is needed below to recreate drops.
		GetStartData();

		// Remove all mobs except for rejection.

		MobHealth[] mobs = FindObjectsOfType<MobHealth>();
		foreach (MobHealth mob in mobs)
		{
			// Objects carrying RejectionAI are kept; DestroyImmediate removes the rest within this
			// call, before the saved mobs are spawned.
			if (mob.gameObject != null)
				if (mob.gameObject.GetComponent<RejectionAI>() == null)
					DestroyImmediate(mob.gameObject);
		}

		// Spawn mobs with properties.

		int nrMobs = PlayerPrefs.GetInt("CampaignNrMobs");
		{
			// Every record is read before any spawn happens.
			List<MobData> mobData = new List<MobData>();
			for (int i = 0; i < nrMobs; i++)
			{
				MobData data = new MobData();
				data.tag = PlayerPrefs.GetString("CampaignMobTag" + i.ToString());
				data.pos.x = PlayerPrefs.GetFloat("CampaignMobPosX" + i.ToString());
				data.pos.y = PlayerPrefs.GetFloat("CampaignMobPosY" + i.ToString());
				data.pos.z = PlayerPrefs.GetFloat("CampaignMobPosZ" + i.ToString());
				data.health = PlayerPrefs.GetInt("CampaignMobHealth" + i.ToString());

				mobData.Add(data);
			}

			foreach (MobData data in mobData)
			{
				SpawnMob(data);
			}
		}

		// Recreate mob spawners.

		int nrSpawners = PlayerPrefs.GetInt("CampaignNrSpawners");
		// Key names here, including the Pox spelling, must match AddMobSpawnersData exactly, or
		// the values read back as 0.
		for (int i = 0; i < nrSpawners; i++)
		{
			string spawnerId = "CampaignSpawner" + i.ToString();

			Vector3 pos;
			pos.x = PlayerPrefs.GetFloat(spawnerId + "PoxX");
			pos.y = PlayerPrefs.GetFloat(spawnerId + "PoxY");
			pos.z = PlayerPrefs.GetFloat(spawnerId + "PoxZ");

			GameObject go = Instantiate(Resources.Load("Prefabs/Mobs/MobSpawner"), pos, Quaternion.identity) as GameObject;
			MobSpawner spawner = go.GetComponent<MobSpawner>();

			spawner.NrDepressions = PlayerPrefs.GetInt(spawnerId + "NrDepressions");
			spawner.NrSocialAnxieties = PlayerPrefs.GetInt(spawnerId + "NrSocialAnxieties");
			spawner.NrAngers = PlayerPrefs.GetInt(spawnerId + "NrAngers");
			spawner.NrParanoias = PlayerPrefs.GetInt(spawnerId + "NrParanoias");
			spawner.NrTerrors = PlayerPrefs.GetInt(spawnerId + "NrTerrors");
			// Receives the remaining time that the save took from GetTimeLeftBeforeSpawning.
			spawner.timeUntilAppearance = PlayerPrefs.GetFloat(spawnerId + "TimeUntilAppearance");
			spawner.timeBetweenSpawns = PlayerPrefs.GetFloat(spawnerId + "TimeBetweenSpawns");
			spawner.timeAfterLastSpawn = PlayerPrefs.GetFloat(spawnerId + "TimeAfterLastSpawn");
			// The boolean and the owner enum are stored as integers, and any nonzero value means
			// stopped.
			spawner.stopped = (PlayerPrefs.GetInt(spawnerId + "Stopped") != 0);
			spawner.owner = (MobSpawner.OwnerEnum)PlayerPrefs.GetInt(spawnerId + "Owner");

		}


		// Set portal position

		Transform portalTransform = FindObjectOfType<PlayerPortal>().transform;
		// Only x and y are saved, so the portal keeps its current z.
		float x = PlayerPrefs.GetFloat("PlayerPortalPosX");
		float y = PlayerPrefs.GetFloat("PlayerPortalPosY");
		Vector3 prevPos = portalTransform.position;
		portalTransform.position = new Vector3(x, y, prevPos.z);

		// Recreate resources.

		int nrResources = PlayerPrefs.GetInt("CampaignResourcesNr");
		for (int i = 0; i < nrResources; i++)
		{
			string id = "CampaignResource" + i.ToString();

			Vector3 pos;
			pos.x = PlayerPrefs.GetFloat(id + "PosX");
			pos.y = PlayerPrefs.GetFloat(id + "PosY");
			pos.z = PlayerPrefs.GetFloat(id + "PosZ");

			GameObject go = spawnDrops.InstantiateResourceDrop(pos);
			// Each resource drop gets its saved amount, while the hearts below restore their
			// position only.
			go.GetComponent<Resource>().amount = PlayerPrefs.GetInt(id + "Amount");
		}

		// Recreate hearts

		int nrHearts = PlayerPrefs.GetInt("CampaignHeartsNr");
		for (int i = 0; i < nrHearts; i++)
		{
			string id = "CampaignHeart" + i.ToString();

			Vector3 pos;
			pos.x = PlayerPrefs.GetFloat(id + "PosX");
			pos.y = PlayerPrefs.GetFloat(id + "PosY");
			pos.z = PlayerPrefs.GetFloat(id + "PosZ");

			GameObject go = spawnDrops.InstantiateHealthDrop(pos);
		}

		// Called last, after all mobs are respawned, and only if a RejectionAI exists in the
		// scene.
		RejectionAI rejectionAI = FindObjectOfType<RejectionAI>();
		if (rejectionAI != null)
			rejectionAI.UpdateRejectionAuxConnections();
	}

	void GetStartData()
	{
		// References are looked up once; a non-null spawnDrops means the lookup has already
		// happened.
		if (spawnDrops != null)
			return;

		spawnDrops = FindObjectOfType<SpawnDrops>();
		playerPortal = FindObjectOfType<PlayerPortal>();
	}

	void Start()
    {
		frameIdx = 10000;
		GetStartData();
	}

	/// <summary>
	/// Holds one snapshot, grouped by value type and keyed by PlayerPrefs name, before anything is
	/// written; assigning to an existing key overwrites it.
	/// </summary>
	class CampaignStateData
	{
		public Dictionary<string, int> Ints = new Dictionary<string, int>();
		public Dictionary<string, string> Strings = new Dictionary<string, string>();
		public Dictionary<string, float> Floats = new Dictionary<string, float>();
	}

    void Update()
    {
		// No snapshots are taken while this flag is nonzero.
		if (PlayerPrefs.GetInt("Replaying finale") != 0)
			return;

		frameIdx++;

		// Once frameIdx is reset to 0, a save happens on every 60th frame.
		if (frameIdx < 60)
			return;
		frameIdx = 0;

		CampaignStateData stateData = new CampaignStateData();
		AddMobsData(ref stateData);
		AddMobSpawnersData(ref stateData);
		AddDropsData(ref stateData);

		// Keys from an earlier, larger snapshot, such as CampaignMobTag7 after the count drops to
		// 5, are not removed; the count keys limit what LoadCampaignState reads.
		foreach (KeyValuePair<string, int> intPair in stateData.Ints)
			PlayerPrefs.SetInt(intPair.Key, intPair.Value);

		foreach (KeyValuePair<string, string> strPair in stateData.Strings)
			PlayerPrefs.SetString(strPair.Key, strPair.Value);

		foreach (KeyValuePair<string, float> floatPair in stateData.Floats)
			PlayerPrefs.SetFloat(floatPair.Key, floatPair.Value);
	}

	/// <summary>
	/// Indices 0 to Count-1 here map onto the keys that LoadCampaignState reads.
	/// </summary>
	void AddMobsData(ref CampaignStateData stateData)
	{
		List<MobData> campaignMobs = new List<MobData>();
		List<GameObject> allMobs = GetAllMobs.Get();

		// Count mobs that should be saved.

		foreach (GameObject mob in allMobs)
		{
			// This pass saves non-expired, alive mobs without RejectionAI, except Depression,
			// SocialAnxiety or Anger mobs whose AI reports IsFictional.
			if (mob != null)
				if (mob.GetComponent<MobExpiration>().Expired() == false && mob.GetComponent<MobHealth>().alive)
					if (mob.GetComponent<RejectionAI>() == null)
					{
						bool invalid = false;
						if (mob.tag == "Depression") if (mob.GetComponent<DepressionAI>().IsFictional()) invalid = true;
						if (mob.tag == "SocialAnxiety") if (mob.GetComponent<SocialAnxietyAI>().IsFictional()) invalid = true;
						if (mob.tag == "Anger") if (mob.GetComponent<AngerAI>().IsFictional()) invalid = true;

						if (invalid == false)
							campaignMobs.Add(GetMobData(mob.GetComponent<MobExpiration>()));
					}
		}
		// A second pass adds objects with RejectionAuxAI that are expired but not dead, which the
		// first pass skips because of its expiry check.
		foreach (GameObject mob in allMobs)
			if (mob.GetComponent<RejectionAuxAI>() != null)
				if (mob.GetComponent<MobExpiration>().Expired())
					if (mob.GetComponent<RejectionAuxAI>().IsDead() == false)
						campaignMobs.Add(GetMobData(mob.GetComponent<MobExpiration>()));

		// Save

		stateData.Ints["CampaignNrMobs"] = campaignMobs.Count;
		for (int i = 0; i < campaignMobs.Count; i++)
		{
			stateData.Strings["CampaignMobTag" + i.ToString()] = campaignMobs[i].tag;
			stateData.Floats["CampaignMobPosX" + i.ToString()] = campaignMobs[i].pos.x;
			stateData.Floats["CampaignMobPosY" + i.ToString()] = campaignMobs[i].pos.y;
			stateData.Floats["CampaignMobPosZ" + i.ToString()] = campaignMobs[i].pos.z;
			stateData.Ints["CampaignMobHealth" + i.ToString()] = campaignMobs[i].health;
		}
	}

	void AddMobSpawnersData(ref CampaignStateData stateData)
	{
		List<GameObject> spawners = GetAllMobs.GetOnlySpawners();
		// count grows only for non-null spawners, so the saved indices stay contiguous when null
		// entries are skipped.
		int count = 0;

		foreach (GameObject spawnerObj in spawners)
		{
			if (spawnerObj != null)
			{
				MobSpawner spawner = spawnerObj.GetComponent<MobSpawner>();

				int mobsLeftNrDepressions = 0;
				int mobsLeftNrSocialAnxieties = 0;
				int mobsLeftNrAngers = 0;
				int mobsLeftNrParanoias = 0;
				int mobsLeftNrTerrors = 0;

				List<string> mobsLeftToSpawn = spawner.GetMobsLeftToSpawn();
				// Tallies the remaining spawns per type; a tag outside these five is not counted
				// or saved.
				foreach (string tag in mobsLeftToSpawn)
				{
					if (tag == "Depression") mobsLeftNrDepressions++;
					if (tag == "SocialAnxiety") mobsLeftNrSocialAnxieties++;
					if (tag == "Anger") mobsLeftNrAngers++;
					if (tag == "Paranoia") mobsLeftNrParanoias++;
					if (tag == "Terror") mobsLeftNrTerrors++;
				}

				string spawnerId = "CampaignSpawner" + count.ToString();
				stateData.Ints[spawnerId + "NrDepressions"] = mobsLeftNrDepressions;
				stateData.Ints[spawnerId + "NrSocialAnxieties"] = mobsLeftNrSocialAnxieties;
				stateData.Ints[spawnerId + "NrAngers"] = mobsLeftNrAngers;
				stateData.Ints[spawnerId + "NrParanoias"] = mobsLeftNrParanoias;
				stateData.Ints[spawnerId + "NrTerrors"] = mobsLeftNrTerrors;
				stateData.Floats[spawnerId + "TimeUntilAppearance"] = spawner.GetTimeLeftBeforeSpawning();
				stateData.Floats[spawnerId + "TimeBetweenSpawns"] = spawner.timeBetweenSpawns;
				stateData.Floats[spawnerId + "TimeAfterLastSpawn"] = spawner.timeAfterLastSpawn;
				stateData.Floats[spawnerId + "PoxX"] = spawner.transform.position.x;
				stateData.Floats[spawnerId + "PoxY"] = spawner.transform.position.y;
				stateData.Floats[spawnerId + "PoxZ"] = spawner.transform.position.z;
				stateData.Ints[spawnerId + "Stopped"] = (spawner.stopped ? 1 : 0);
				stateData.Ints[spawnerId + "Owner"] = (int)spawner.owner;

				count++;
			}
		}

		stateData.Ints["CampaignNrSpawners"] = count;
	}

	void AddDropsData(ref CampaignStateData stateData)
	{
		// The portal position is written only when a portal was found; otherwise the values from
		// the previous save remain.
		if (playerPortal != null)
		{
			stateData.Floats["PlayerPortalPosX"] = playerPortal.transform.position.x;
			stateData.Floats["PlayerPortalPosY"] = playerPortal.transform.position.y;
		}

		// Save all currently existing drops.

		List<GameObject> allDrops = spawnDrops.GetAllDrops();
		List<GameObject> resources = new List<GameObject>();
		foreach (GameObject drop in allDrops)
		{
			if (drop.tag == "Resource")
				resources.Add(drop);
		}

		stateData.Ints["CampaignResourcesNr"] = resources.Count; ;

		for (int i = 0; i < resources.Count; i++)
		{
			string id = "CampaignResource" + i.ToString();

			stateData.Floats[id + "PosX"] = resources[i].gameObject.transform.position.x;
			stateData.Floats[id + "PosY"] = resources[i].gameObject.transform.position.y;
			stateData.Floats[id + "PosZ"] = resources[i].gameObject.transform.position.z;
			stateData.Ints[id + "Amount"] = resources[i].gameObject.GetComponent<Resource>().amount;
		}

		// Save health drops

		{
			List<GameObject> hearts = new List<GameObject>();
			foreach (GameObject drop in allDrops)
			{
				if (drop.tag == "Health")
					hearts.Add(drop);
			}

			// Unlike the other keys, the heart count goes to PlayerPrefs at once, while the heart
			// positions go through stateData and are written at the end of Update.
			PlayerPrefs.SetInt("CampaignHeartsNr", hearts.Count);

			for (int i = 0; i < hearts.Count; i++)
			{
				string id = "CampaignHeart" + i.ToString();

				stateData.Floats[id + "PosX"] = hearts[i].transform.position.x;
				stateData.Floats[id + "PosY"] = hearts[i].transform.position.y;
				stateData.Floats[id + "PosZ"] = hearts[i].transform.position.z;
			}
		}
	}
}
