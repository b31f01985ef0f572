/*
 * Drives a paranoia mob through a per-frame state machine with five states: waiting, whispering,
 * frozen, hit and dead. Update calls one handler per state, and each handler both acts and picks
 * the next state. stateJustChanged is recomputed after every handler, which lets the first frame
 * in a new state run its entry work. While whispering, the mob spawns fictional Depression,
 * SocialAnxiety and Anger mobs from the "Main" pool, at positions spread evenly over a 3 by 3
 * minimap grid. It kills them when the whisper runs out, the player dies or this mob dies. Freeze
 * and OnHit are the outside entry points that interrupt the active state and later return to it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using PathologicalGames;

public class ParanoiaAI : MonoBehaviour {
	private enum State {Waiting, Whispering, Dead, Frozen, Hit};
	
	/// <summary>
	/// Time of the latest state change, set in Update; Hit measures its duration from it and
	/// restarts it on a repeated hit.
	/// </summary>
	private float lastStateChangeMoment;
	public float timeBeforeFirstWhisper;
	public float whisperDuration;
	public float timeBetweenWhispers;
	public float hitTime;
	public int nrDepressions;
	public int nrSocialAnxieties;
	public int nrAngers;
	public AudioClip hit;
	public AudioClip attack;
	public AudioClip death;
	private GameObject player;
	private bool stateJustChanged;
	private MinimapBehavior minimapBehavior;
	private bool hadFirstWhisper;
	private SpawnDrops spawnDrops;
	private Boosts boostsObj;
	private Globals globals;
	private bool freeze;
	/// <summary>
	/// Holds the Time.time at which Freeze was called; Frozen ends once more than 5 seconds have
	/// passed since then.
	/// </summary>
	private float timeSinceFreeze;
	/// <summary>
	/// Chooses where Frozen returns to; Wait sets it false and Whisper sets it true when they hand
	/// over.
	/// </summary>
	private bool wasWhisperingWhenFrozen;
	/// <summary>
	/// Set on the way back from Frozen so the resumed state skips its entry work and shifts its
	/// clock by the frozen 5 seconds.
	/// </summary>
	private bool returningFromFreeze;
	private Animator Anim;
	private bool wasJustHit;
	private bool wasWhisperingWhenHit;
	/// <summary>
	/// Set on the way back from Hit so the resumed state skips its entry work and keeps its old
	/// clock.
	/// </summary>
	private bool returningFromHit;
	private float whisperStartMoment;
	private float waitStartMoment;
	private AudioManager audioManager;
	/// <summary>
	/// Mobs spawned by the current whisper; DestroySpawned kills every one of them and empties the
	/// list.
	/// </summary>
	private List<GameObject> spawnedObjects = new List<GameObject>();
	private State currentState;
	/// <summary>
	/// Mob count per minimap region, indexed y * 3 + x, so it holds 9 entries.
	/// </summary>
	private List<int> NrMobsInEachRegion = new List<int>();
	
	// Use this for initialization
	void Start () {
		player = Globals.GetPlayerObject();
		minimapBehavior = FindObjectOfType(typeof(MinimapBehavior)) as MinimapBehavior;
		spawnDrops = FindObjectOfType(typeof(SpawnDrops)) as SpawnDrops;
		boostsObj = FindObjectOfType(typeof(Boosts)) as Boosts;
		globals = FindObjectOfType(typeof(Globals)) as Globals;
		Anim = GetComponent<Animator>();
		audioManager = FindObjectOfType(typeof(AudioManager)) as AudioManager;
		
		// Runs the same reset as OnSpawned, so the first activation also starts in Waiting with
		// full health.
		OnSpawned();
	}
	
	void OnSpawned() {
		hadFirstWhisper = false;
		wasJustHit = false;
		freeze = false;
		// Marked true so the first Wait frame starts the wait clock.
		stateJustChanged = true;
		GetComponent<MobHealth>().SetHealth(GetComponent<MobHealth>().startHealth);
		GetComponent<MobExpiration>().ResetExpiration();
		currentState = State.Waiting;
	}
	
	void Wait() {
		if (stateJustChanged) {
			Anim.SetInteger("AnimationState", 0);
		}
		
		if (!player.GetComponent<PlayerHealth>().alive) {
			return;
		}
		
		// Was just spawned:
		if (stateJustChanged && !returningFromFreeze && !returningFromHit) {
			waitStartMoment = Time.time;
		}
		
		// Moving the start forward by the 5 second freeze length keeps frozen time out of the
		// wait.
		if (returningFromFreeze) {
			waitStartMoment += 5f;
		}
		
		// Both flags are cleared after one use, so the shift happens only once per return.
		returningFromFreeze = false;
		returningFromHit = false;
		
		if (!GetComponent<MobHealth>().alive) {
			currentState = State.Dead;
			return;
		}
		
		if (wasJustHit) {
			currentState = State.Hit;
			wasWhisperingWhenHit = false;
			return;
		}
		
		// Example: with timeBeforeFirstWhisper 10, the first whisper begins once more than 10 s
		// have been spent waiting; after that, timeBetweenWhispers is used.
		float waitingTime = Time.time - waitStartMoment;
		float whisperingMoment = timeBeforeFirstWhisper;
		if (hadFirstWhisper) {
			whisperingMoment = timeBetweenWhispers;
		}
		// Elapsed time is checked before freeze, so if both hold, Whisper runs first, spawns its
		// mobs, and then hands over to Frozen.
		if (waitingTime > whisperingMoment) {
			currentState = State.Whispering;
			return;
		}
		
		if (freeze) {
			currentState = State.Frozen;
			wasWhisperingWhenFrozen = false;
			return;
		}
	}
	
	/// <summary>
	/// Counts the existing SocialAnxiety, Anger and Depression tagged mobs in each region; the
	/// index y * 3 + x assumes Region returns x and y in 0..2.
	/// </summary>
	void InitializeDiversityComputation() {
		List<GameObject> paranoiaMobs = new List<GameObject>();
		paranoiaMobs.AddRange(GameObject.FindGameObjectsWithTag("SocialAnxiety"));
		paranoiaMobs.AddRange(GameObject.FindGameObjectsWithTag("Anger"));
		paranoiaMobs.AddRange(GameObject.FindGameObjectsWithTag("Depression"));
		
		NrMobsInEachRegion.Clear();
		for (int i = 0; i < 9; i++) {
			NrMobsInEachRegion.Add(0);
		}
		
		foreach (GameObject obj in paranoiaMobs) {
			Vector2 regionIdx = minimapBehavior.Region(obj.transform.position);
			int regionXmajorY = (int)(regionIdx.y * 3f + regionIdx.x);
			NrMobsInEachRegion[regionXmajorY] += 1;
		}
	}
	
	/// <summary>
	/// Scores a candidate position as minus the sum of squared region counts after adding one mob
	/// there, so a more even spread scores closer to zero. Example: if one region holds 2 and the
	/// rest 0, adding to that region scores -9, while adding to an empty one scores -(4+1) = -5, so
	/// the empty region wins. The work is done on a copy, so the shared counts stay unchanged.
	/// </summary>
	int ComputePositionDiversity(Vector3 pos) {
		List<int> NrMobsInEachRegionCopy = new List<int>();
		foreach (int i in NrMobsInEachRegion) { NrMobsInEachRegionCopy.Add(i); }
		
		Vector2 regionIdx = minimapBehavior.Region(pos);
		int regionXmajorY = (int)(regionIdx.y * 3f + regionIdx.x);
		NrMobsInEachRegionCopy[regionXmajorY] += 1;
		
		// We don't want to use sqrt here, because then there would be equality too often. 
		// sum |x| = max if and only if all x = 0, except one that is sqrt(nr_of_variables)
		// sum x^2 is mostly computed the same regardless of the other x's
		// Thus, the name of this variable:

	    int devianceMeasure = 0;
		foreach (int elem in NrMobsInEachRegionCopy) {
			devianceMeasure -= elem * elem;
		}
		
		return devianceMeasure;
	}
	
	Vector3 GetRandomPositionWithMobDiversity() {
		Vector3 position = new Vector3();
		
		// Compute the maximum of all of these variables (essentially a heuristical max-min optimization problem):
		int max = 0;
		// Tries 30 free random positions and keeps the best score. The i == 0 test seeds max,
		// because every score is at most -1 and would never beat the starting 0.
		for (int i = 0; i < 30; i++) {
			Vector3 randPos = globals.GetFreeRandomPosition();
			int devianceMeasure = ComputePositionDiversity(randPos);
			if (i == 0 || devianceMeasure > max) {
				max = devianceMeasure;
				position = randPos;
			}
		}
		
		return position;
	}
	
	/// <summary>
	/// Adds a chosen position to the shared counts so the next pick takes it into account.
	/// </summary>
	void UpdateDiversityComputation(Vector3 pos) {
		Vector2 regionIdx = minimapBehavior.Region(pos);
		int regionXmajorY = (int)(regionIdx.y * 3f + regionIdx.x);
		NrMobsInEachRegion[regionXmajorY] += 1;
	}
	
	/// <summary>
	/// Fisher–Yates shuffle in place, with a new generator seeded from Globals.GetRndSeed() on each
	/// call.
	/// </summary>
	public void Shuffle<T>(IList<T> list)
	{
	    System.Random rng = new System.Random(Globals.GetRndSeed());
	    int n = list.Count;
	    while (n > 1) {
	        n--;
	        int k = rng.Next(n + 1);
	        T value = list[k];
	        list[k] = list[n];
	        list[n] = value;
	    }
	}
	
	void Whisper () {
		if (stateJustChanged) {
			Anim.SetInteger("AnimationState", 1);
		}
		
		// If the player dies mid-whisper, the spawned mobs are killed and the mob goes back to
		// Waiting.
		if (!player.GetComponent<PlayerHealth>().alive) {
			DestroySpawned();
			currentState = State.Waiting;
			return;
		}
		
		// Was just whispering:
		if (stateJustChanged && !returningFromFreeze && !returningFromHit) {
			// Deploy all the paranoia mobs
			int nrOfParaMobs = nrDepressions + nrSocialAnxieties + nrAngers;
			// One position is chosen per mob, then the list is shuffled so mob types aren't tied
			// to pick order. The positions are then used in order: Depression first, then
			// SocialAnxiety, then Anger.
			List<Vector3> positions = new List<Vector3>();
			
			InitializeDiversityComputation();
			for (int i = 0; i < nrOfParaMobs; i++) {
				Vector3 newPoint = GetRandomPositionWithMobDiversity();
				positions.Add(newPoint);
				
				UpdateDiversityComputation(newPoint);
			}
			Shuffle(positions);
			
			int index = 0;
			for (int i = 0; i < nrDepressions; i++) {
				GameObject obj = PoolManager.Pools["Main"].Spawn("Depression", positions[index], Quaternion.identity).gameObject;
				index++;
				
				DepressionAI depAI = obj.GetComponent<DepressionAI>();
				depAI.MakeFictional();
				spawnedObjects.Add(obj);
				
				// Seed the health scaling with the correct initial health:
				obj.GetComponent<MobHealth>().startHealth = obj.GetComponent<MobHealth>().maxHealth;
			}
			for (int i = 0; i < nrSocialAnxieties; i++) {
				GameObject obj = PoolManager.Pools["Main"].Spawn("SocialAnxiety", positions[index], Quaternion.identity).gameObject;
				index++;
				
				SocialAnxietyAI socAI = obj.GetComponent<SocialAnxietyAI>();
				socAI.MakeFictional();
				spawnedObjects.Add(obj);
				
				// Seed the health scaling with the correct initial health:
				obj.GetComponent<MobHealth>().startHealth = obj.GetComponent<MobHealth>().maxHealth;
			}
			for (int i = 0; i < nrAngers; i++) {
				GameObject obj = PoolManager.Pools["Main"].Spawn("Anger", positions[index], Quaternion.identity).gameObject;
				index++;
				
				obj.GetComponent<AngerAI>().MakeFictional();
				spawnedObjects.Add(obj);
				
				// Seed the health scaling with the correct initial health:
				obj.GetComponent<MobHealth>().startHealth = obj.GetComponent<MobHealth>().maxHealth;
			}
			
			Record.Event("mob attack", "paranoia", "start whisper", "", "", "");
			
			// From now on, Wait uses timeBetweenWhispers instead of timeBeforeFirstWhisper.
			hadFirstWhisper = true;
			whisperStartMoment = Time.time;
			
			audioManager.PlayPositionIndependentClip(attack);
		}
		
		// Same 5 second freeze compensation as in Wait, applied to the whisper clock.
		if (returningFromFreeze) {
			whisperStartMoment += 5f;
		}
		
		returningFromFreeze = false;
		returningFromHit = false;
		
		if (!GetComponent<MobHealth>().alive) {
			DestroySpawned();
			currentState = State.Dead;
			return;
		}
		
		// Spawned mobs stay alive while hit or frozen; the flags below send the mob back to
		// Whispering afterwards.
		if (wasJustHit) {
			currentState = State.Hit;
			wasWhisperingWhenHit = true;
			return;
		}
		
		if (freeze) {
			currentState = State.Frozen;
			wasWhisperingWhenFrozen = true;
			return;
		}
		
		float whisperMoment = Time.time - whisperStartMoment;
		
		float whisperingTime = whisperDuration;
		// A nonzero "Shorter paranoia" preference cuts the duration by the boost amount, for
		// example 20 - 5 = 15 seconds.
		if (PlayerPrefs.GetInt("Shorter paranoia") != 0) {
			whisperingTime -= boostsObj.ShorterParanoiaDuration;
		}
		
		if (whisperMoment > whisperingTime) {
			DestroySpawned();
			currentState = State.Waiting;
			return;
		}
	}
	
	/// <summary>
	/// Kills the mobs by setting their health to 0 and skips null entries; the stop event is
	/// recorded even when the list is already empty.
	/// </summary>
	void DestroySpawned () {
		foreach (GameObject obj in spawnedObjects) {
			if (obj != null) {
				obj.GetComponent<MobHealth>().SetHealth(0);
			}
		}
		spawnedObjects.Clear();
		
		Record.Event("mob attack", "paranoia", "stop whisper", "", "", "");
	}
	
	/// <summary>
	/// All the work happens on the first frame; nothing in this class leaves Dead except OnSpawned
	/// resetting the state.
	/// </summary>
	void Dead () {
		if (stateJustChanged) {
			DestroySpawned();
			
			Record.Event("mob dead", "paranoia", "", "", "", "");
			
			// Drops are registered only if a SpawnDrops object was found.
			if (spawnDrops) {
				spawnDrops.RegisterDeath(gameObject, spawnDrops.ParanoiaHealthDropRate, spawnDrops.ParanoiaResourceDropRate, spawnDrops.ParanoiaResourceDropAmount, GetComponent<MobHealth>().maxHealth, spawnDrops.ParanoiaBoostDropRate, spawnDrops.ParanoiaConsumableDropRate);
			}
			
			Anim.SetInteger("AnimationState", 2);
			
			GetComponent<MobExpiration>().StartExpiration();
			
			audioManager.PlayClip(death, transform.position);
		}
	}
	
	// Update is called once per frame
	void Update () {
		// The handler runs first and the comparison follows, so entry work runs on the frame after
		// the switch.
		State previousState = currentState;
		
		switch (currentState) {
			case State.Waiting:
				Wait();
				break;
			case State.Whispering:
				Whisper();
				break;
			case State.Dead:
				Dead();
				break;
			case State.Frozen:
				Frozen();
				break;
			case State.Hit:
				Hit();
				break;
		}
		
		stateJustChanged = previousState != currentState;
		if (stateJustChanged) {
			lastStateChangeMoment = Time.time;
		}
	}
	
	/// <summary>
	/// Only sets the flag and time; the active handler notices freeze on its next frame.
	/// </summary>
	public void Freeze () {
		freeze = true;
		timeSinceFreeze = Time.time;
	}
	
	void Frozen() {
		
		if (stateJustChanged) {
			// The animator is paused on entry and resumed on every exit path below.
			Anim.speed = 0;
		}
		
		returningFromHit = false;
		
		if (!GetComponent<MobHealth>().alive) {
			DestroySpawned();
			freeze = false;
			Anim.speed = 1;
			currentState = State.Dead;
			return;
		}
		
		// freeze stays set, so Hit later returns here, and the 5 second limit still counts from
		// the original Freeze call.
		if (wasJustHit) {
			Anim.speed = 1;
			currentState = State.Hit;
			return;
		}
		
		float freezingDuration = Time.time - timeSinceFreeze;
		
		if (freezingDuration > 5f) {
			freeze = false;
			Anim.speed = 1;
			returningFromFreeze = true;
			if (wasWhisperingWhenFrozen) {
				currentState = State.Whispering;
			}
			else {
				currentState = State.Waiting;
			}
			return;
		}
	}
	
	/// <summary>
	/// The hit effect appears only while alive; wasJustHit is picked up by whichever handler runs
	/// next.
	/// </summary>
	public void OnHit() {
		Globals.Splash(transform.position);
		
		if (GetComponent<MobHealth>().alive) {
			GameObject hitEffect = (GameObject)Instantiate(Resources.Load("Prefabs/Mobs/ParanoiaHitEffect"), transform.position, Quaternion.identity);
			hitEffect.transform.localEulerAngles = transform.localEulerAngles;
		}
		
		wasJustHit = true;
	}
	
	void Hit() {
		if (stateJustChanged) {
			// Cleared on entry so the hit that caused this state isn't counted as a second hit.
			wasJustHit = false;
			Anim.SetInteger("AnimationState", 3);
			
			audioManager.PlayClip(hit, transform.position);
		}
		
		if (!GetComponent<MobHealth>().alive) {
			DestroySpawned();
			currentState = State.Dead;
			return;
		}
		
		// In case of a double hit...
		if (wasJustHit || (stateJustChanged && freeze)) {
			// A second hit during Hit, or an entry while frozen, restarts both the hit timer and
			// the animation from its first frame.
			lastStateChangeMoment = Time.time;
			Anim.Play("ParanoiaHit", -1, 0f);
			wasJustHit = false;
			
			audioManager.PlayClip(hit, transform.position);
			
			return;
		}
		
		float hittingDuration = Time.time - lastStateChangeMoment;
		
		// Example: with hitTime 0.5, the mob leaves after more than 0.5 s without a new hit.
		// Frozen comes before Whispering, which comes before Waiting.
		if (hittingDuration > hitTime) {
			returningFromHit = true;
			if (freeze) {
				currentState = State.Frozen;
			}
			else if (wasWhisperingWhenHit) {
				currentState = State.Whispering;
			}
			else {
				currentState = State.Waiting;
			}
			return;
		}
	}
}
