/*
 * Runs one level scene. Start finds the cameras, the player, the pathfinding grid and the UI, then
 * applies stored PlayerPrefs values to the player: bought boosts, health, ammo and any saved level
 * state. Each Update sends a mouse click to the main camera or minimap handler and moves two state
 * machines forward. The win phase takes the player through the portal appearing, entering it and
 * disappearing; the loss phase plays the fall, then waits for revival, shows a score screen or
 * fades out. Every scene exit writes a "Level" result string to PlayerPrefs and loads
 * SceneSelection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Pathfinding;

public class MainScript : MonoBehaviour {

	private Camera mainCamera;
	private Camera minimap;
	private GameObject player;
	private Tutorial1 tutorial1;

	private GameObject target;
	
	/// <summary>
	/// Set by Pause and cleared by Unpause. While true, Update still runs the debug keys and a
	/// finished fall, but skips everything after them.
	/// </summary>
	private bool Paused = false;
	/// <summary>
	/// Blocks taps and the win and loss checks without touching time scale. The level intro, the
	/// death message and FallOnDeathSequence set it; ResumeFromIntro and ReviveSequence clear it.
	/// </summary>
	private bool Stopped = false;

	private GridGraph gridGraph;
	PlayerPortal portal;
	Boosts boostsObj;
	GameObject playerVisibilityBoost;
	GameObject message;
	/// <summary>
	/// Holds the running message coroutine so ShowMessage can stop it before starting a new one,
	/// keeping at most one message timer alive.
	/// </summary>
	IEnumerator showMessageCoroutine;
	Globals globals;
	GameObject confirmRevivalScroll;
	GameObject deathMessage;
	GameObject levelIntro;
	GameObject levelIntro2;
	/// <summary>
	/// Set once the Rejection end sequence is triggered. From then on Update returns before the win
	/// checks and tap handling, and nothing here clears it.
	/// </summary>
	bool endSequenceEngaged = false;

	AudioSource musicSource;

	bool rejectionLevel = false;
	public bool startAtMaxHealth = false;
	public bool winByCollectingShards = false;

	GameObject continueButton;
	Canvas deathFadeCanvas;
	public float deathFadeTime;

	/// <summary>
	/// Moves NoLoss -&gt; StartedFalling (GameLost) -&gt; DoneFalling (set by FallOnDeathSequence)
	/// -&gt; WaitingPlayerInput or EndLevel (set in Update). ReviveSequence returns it to NoLoss.
	/// </summary>
	enum eLossPhase { NoLoss, StartedFalling, DoneFalling, WaitingPlayerInput, EndLevel, Reviving };
	eLossPhase LossPhase = eLossPhase.NoLoss;

	/// <summary>
	/// Moves NoWin -&gt; WaitForPortalAppearance -&gt; GetInPortal (after a tap near the portal)
	/// -&gt; WaitForPlayerDisappearance -&gt; WaitForPortalDisappearance -&gt; scene load. Loading
	/// a saved state can jump straight to GetInPortal.
	/// </summary>
	enum eWinPhase { NoWin, WaitForPortalAppearance, GetInPortal, WaitForPlayerDisappearance, WaitForPortalDisappearance };
	eWinPhase WinPhase = eWinPhase.NoWin;

	GameObject scoreObj;
	GameObject highscoreObj;

	public bool endless = false;

	/// <summary>
	/// Holds every ShowFloatingText instance, so DestroyFloatingTexts can remove them all when a
	/// minimap tap moves the view.
	/// </summary>
	List<GameObject> floatingTexts = new List<GameObject>();

	Trailer trailer;
	/// <summary>
	/// Set when the loss is detected in endless mode. It later picks the highscore screen over the
	/// plain score screen.
	/// </summary>
	bool highscoreAchieved = false;
	public AudioClip showMessageClip;

	void Awake() {
	}

	void Start () {

		// Time.timeScale is global and survives scene loads. Without this reset, a scene entered
		// while paused would run at the near-zero paused rate.
		Time.timeScale = 1;

		tutorial1 = GameObject.FindObjectOfType <Tutorial1> ();

		target = GameObject.FindGameObjectWithTag ("Target");

		GameObject o = GameObject.Find ("Main camera");
		mainCamera = o.GetComponent<Camera>();

		continueButton = o.transform.Find ("Canvas/Continue").gameObject;
		continueButton.SetActive (false);

		minimap = GameObject.Find("Minimap camera").GetComponent<Camera>();

		player = Globals.GetPlayerObject ();

		AstarPath astar = GameObject.FindObjectOfType<AstarPath> ();
		// Only the first graph is used. Its nodeSize sets the search step in GetAdjacentPositions.
		gridGraph = (GridGraph)astar.graphs[0];

		int maxhealth = player.GetComponent<PlayerHealth>().maxHealth;

		boostsObj = GameObject.FindObjectOfType<Boosts>();

		// Reinforced glass boost.

		player.GetComponent<Player>().maxAmmo = 5;
		// Lamp capacity starts at 5, and each bought tier overwrites it with a higher value. The
		// last matching check wins: with tiers 1 and 3 bought it goes 6 then 8, giving 8.
		if (PlayerPrefs.GetInt("Bought Reinforced glass 1") == 1) player.GetComponent<Player>().maxAmmo = 6;
		if (PlayerPrefs.GetInt("Bought Reinforced glass 2") == 1) player.GetComponent<Player>().maxAmmo = 7;
		if (PlayerPrefs.GetInt("Bought Reinforced glass 3") == 1) player.GetComponent<Player>().maxAmmo = 8;
		if (PlayerPrefs.GetInt("Bought Reinforced glass 4") == 1) player.GetComponent<Player>().maxAmmo = 9;
		if (PlayerPrefs.GetInt("Bought Reinforced glass 5") == 1) player.GetComponent<Player>().maxAmmo = 10;

		// Lucky breaks boost.

		bool luckyBreak = false;
		// Lucky breaks only roll outside endless mode and when the stored value is nonzero. A
		// pending tutorial-replay flag uses up this level's chance: the flag is cleared and no
		// roll happens.
		if (!endless && PlayerPrefs.GetInt("Lucky breaks") != 0) {
			if (PlayerPrefs.GetInt ("Just replayed tutorial") == 1) {
				PlayerPrefs.SetInt ("Just replayed tutorial", 0);
			} else {
				// The roll is seeded from Globals.GetRndSeed, so the same seed gives the same
				// outcome. NextDouble()*100 lies in [0,100); with LuckyBreaksPercent 25, any roll
				// up to 25 succeeds.
				System.Random rnd = new System.Random(Globals.GetRndSeed());
				if (rnd.NextDouble()*100 <= boostsObj.LuckyBreaksPercent) {
					luckyBreak = true;
					Object.Instantiate(Resources.Load("Prefabs/Miscellaneous/LuckyBreak"), Vector3.zero, Quaternion.identity);
				}
			}
		}

		// Writing max health into PlayerPrefs before reading it back lets the clamp and SetHealth
		// below treat both cases the same way.
		if (startAtMaxHealth || luckyBreak) PlayerPrefs.SetInt("PlayerHealth", maxhealth);

		int hp = PlayerPrefs.GetInt("PlayerHealth");
		// The stored health can be above the current maxHealth, so it is capped before it is
		// applied.
		if (hp > maxhealth) hp = maxhealth;

		player.GetComponent<PlayerHealth>().SetHealth(hp);
		Record.Event ("start level", SceneManager.GetActiveScene().buildIndex.ToString(), "", "", "", "");

		int playerAmmo = PlayerPrefs.GetInt("PlayerAmmo");
		// Ammo precedence runs stored value, then a full lamp on a lucky break, then zero in the
		// tutorial. The tutorial check comes last, so it overrides a lucky break.
		if (luckyBreak) playerAmmo = player.GetComponent<Player>().maxAmmo;
		if (tutorial1 != null) playerAmmo = 0;
		player.GetComponent<Player>().SetAmmo(playerAmmo);

		portal = GameObject.FindObjectOfType<PlayerPortal>();
		playerVisibilityBoost = GameObject.Find("Player visibility boost");

		globals = GameObject.FindObjectOfType<Globals>();

		// Piercing light boost.

		if (PlayerPrefs.GetInt("Bought Piercing light") == 1) 
			player.GetComponent<Player>().beamHitsMultiple = true;
		else
			player.GetComponent<Player>().beamHitsMultiple = false;

		confirmRevivalScroll = GameObject.Find("Confirm revival scroll");
		confirmRevivalScroll.SetActive(false);

		deathMessage = GameObject.Find("Death message");
		if (deathMessage != null) deathMessage.SetActive(false);

		PlayerPrefs.SetInt("Hits in the last level", 0);

		levelIntro = GameObject.Find("Level intro");
		// A level intro stops and pauses the level at once. ResumeFromIntro undoes both.
		if (levelIntro != null) {
			Stopped = true;
			Pause();
		}

		levelIntro2 = GameObject.Find("Level intro 2");
		if (levelIntro2 != null) {
			levelIntro2.SetActive(false);
		}

		// The first music object found, in this order, supplies musicSource for PauseMusic and
		// UnpauseMusic.
		GameObject mobMusic = GameObject.Find("MusicAnger");
		if (!mobMusic) mobMusic = GameObject.Find("MusicDepression");
		if (!mobMusic) mobMusic = GameObject.Find("MusicParanoia");
		if (!mobMusic) mobMusic = GameObject.Find("MusicSocialAnxiety");
		if (!mobMusic) mobMusic = GameObject.Find("MusicTerror");
		if (!mobMusic) mobMusic = GameObject.Find("MusicRejection");
		musicSource = mobMusic.GetComponent<AudioSource>();

		// On levels with a RejectionAI, Update never starts the portal when the win condition
		// holds.
		rejectionLevel = (FindObjectOfType<RejectionAI>() != null);

		deathFadeCanvas = GameObject.Find ("DeathFade").GetComponent<Canvas>();
		deathFadeCanvas.enabled = false;

		// The score screens are only looked up in endless mode, and only the endless branch of
		// Update uses them.
		if (endless) {
			scoreObj = GameObject.Find ("Score screen");
			scoreObj.SetActive (false);
			highscoreObj = GameObject.Find ("Highscore screen");
			highscoreObj.SetActive (false);
		}

		// Load state if saved (i.e. when a level that was left is resumed).
		if (PlayerPrefs.GetInt("Load last state of the level") == 1) {
			PlayerPrefs.SetInt("Load last state of the level", 0);
			GetComponent<CampaignState>().LoadCampaignState();
			Vector2 r = minimap.GetComponent<MinimapBehavior>().Region(portal.transform.position);
			if (r.x >= 0 && r.x <= 2 && r.y >= 0 && r.y <= 2) {
				WinPhase = eWinPhase.GetInPortal;
				portal.StartAppearingAnimation();
			}
		}

		GetAllMobs.Initialize ();

		MobWaves wavesObj = GameObject.FindObjectOfType<MobWaves>();
		if (wavesObj != null) {
			wavesObj.Initialize();
		}

		trailer = GameObject.FindObjectOfType<Trailer>();

		// This flag is cleared again on a win, Restart, SkipTutorial and EndLevelSequence. Revival
		// leaves it set.
		if (!endless && GetComponent<CampaignState>() != null) {
			PlayerPrefs.SetInt ("Campaign level was active", 1);
		}
	}

	void Update () {

		// The debug keys sit above the Paused check, so they work while paused. F zeroes the
		// health of every mob that has MobHealth, except Rejection mobs.
		if (Input.GetKeyDown (KeyCode.F)) {
			List<GameObject> mobs = GetAllMobs.Get();
			foreach (GameObject mob in mobs) {
				if (mob.GetComponent<MobHealth>() != null 
				    && mob.GetComponent<RejectionAuxAI>() == null 
				    && mob.GetComponent<RejectionAI>() == null 
				) {
					mob.GetComponent<MobHealth>().SetHealth(0);
				}
			}
		}

		// Screenshake.

		if (Input.GetKeyDown (KeyCode.X)) {
			mainCamera.GetComponent<CameraShaker>().StartShake();
		}

		// Die.
		if (Input.GetKeyDown (KeyCode.Z)) {
			player.GetComponent<PlayerHealth>().SetHealth(0);
		}

		// Heal
		if (Input.GetKeyDown (KeyCode.L)) {
			player.GetComponent<Player>().ShowHealedAnimation();
		}

		// Ammo
		if (Input.GetKeyDown (KeyCode.G)) {
			player.GetComponent<Player>().SetAmmo(0);
		}

		if (Paused) return;

		// Player falling into the portal.
		if (LossPhase == eLossPhase.DoneFalling) {
			LossPhase = eLossPhase.EndLevel;

			if (deathMessage != null) {
				LossPhase = eLossPhase.WaitingPlayerInput;
				Stopped = true;
				deathMessage.SetActive(true);
			} else if (!endless && PlayerPrefs.GetString("Equipped consumable") == "Revival scroll") {
				LossPhase = eLossPhase.WaitingPlayerInput;
				Pause();
				PauseMusic();
				confirmRevivalScroll.SetActive(true);
			} else if (endless) {
				// Keeps the health at death under a separate key for endless mode.
				PlayerPrefs.SetInt("PlayerHealthEndless", PlayerPrefs.GetInt("PlayerHealth"));
				LossPhase = eLossPhase.WaitingPlayerInput;
				Pause();
				PauseMusic();
				if (highscoreAchieved) {
					highscoreObj.SetActive(true);
				} else {
					scoreObj.SetActive (true);
				}
			} else {
				StartCoroutine(EndLevelSequence());
			}
		}

		// Any phase other than NoLoss, including WaitingPlayerInput, freezes all play logic below.
		if (LossPhase != eLossPhase.NoLoss) return;

		if (Stopped) return;

		if (endSequenceEngaged) return;

		// Player going into the portal.
		if (WinPhase == eWinPhase.WaitForPortalAppearance) {
			if (portal.FinishedAppearing()) {
				WinPhase = eWinPhase.GetInPortal;
			}
		}

		// Player disappearing inside the portal.
		if (WinPhase == eWinPhase.WaitForPlayerDisappearance) {
			if (player.GetComponent<Player>().Disappeared()) {
				portal.StartDisappearing();
				WinPhase = eWinPhase.WaitForPortalDisappearance;
			}
			return;
		}

		// Portal disappearing inside the portal.
		if (WinPhase == eWinPhase.WaitForPortalDisappearance || Input.GetKeyDown (KeyCode.S)) {
			if (portal.FinishedDisappearing() || Input.GetKeyDown (KeyCode.S)) {
				if (!endless && GetComponent<CampaignState>() != null) {
					PlayerPrefs.SetInt ("Campaign level was active", 0);
				}
				PlayerPrefs.SetString ("Level", "Win");
				SceneManager.LoadScene("SceneSelection");
			}
			return;
		}

		// These are one-shot flags, reset here so each message shows only once.
		if (player.GetComponent<Player>().justHitExcessAmmo) {
			player.GetComponent<Player>().justHitExcessAmmo = false;
			ShowMessage(player.transform.position, "Lamp full!");
		}
		if (player.GetComponent<Player>().justHitExcessHealth) {
			player.GetComponent<Player>().justHitExcessHealth = false;
			ShowMessage(player.transform.position, "Health full!");
		}

		// Stays null when there is no click. Both handlers return at once on null, but they are
		// still called each frame.
		UserInput input = null;

		if (Input.GetMouseButtonDown (0)) {
			input = new UserInput ();
			input.x = Input.mousePosition.x;
			input.y = Input.mousePosition.y;
		}

		// Main-view taps are skipped when the pointer is over UI or a UI element is selected.
		// Minimap taps are handled either way. During an unfinished tutorial, tutorial1.AllowTap
		// decides whether the tap passes.
		if (tutorial1 == null || tutorial1.Over()) {
			if (!EventSystem.current.IsPointerOverGameObject() 
				&& EventSystem.current.currentSelectedGameObject == null
			) {
				HandleMainCameraTap (input);
			}
			HandleMinimapTap (input);
		} else if (tutorial1 != null && tutorial1.AllowTap (input)) {
			if (!EventSystem.current.IsPointerOverGameObject() 
				&& EventSystem.current.currentSelectedGameObject == null
			) {
				HandleMainCameraTap (input);
			}
			HandleMinimapTap (input);
		}

		// Game won.
		if (GameWon ()) {
			if (tutorial1 == null || tutorial1.Over()) {
				if (WinPhase == eWinPhase.NoWin) {
					if (!rejectionLevel) {
						if (winByCollectingShards) {
							List<GameObject> wmobs = GetAllMobs.Get ();
							foreach (GameObject mob in wmobs) {
								mob.GetComponent <MobHealth>().SetHealth(0);
							}
						}
						Record.Event ("end level", "win", "", "", "", "");
						WinPhase = eWinPhase.WaitForPortalAppearance;
						portal.StartAppearing();
					}
				}
			}
		}
		
		// Game lost.
		if (GameLost()) {
			// Also triggered by the A key. The best score only updates on a strictly greater
			// score, so a tie does not count as a highscore.
			if (LossPhase == eLossPhase.NoLoss) {
				Record.Event ("end level", "player dead", "", "", "", "");
				if (endless) {
					int currScore = PlayerPrefs.GetInt ("CurrentScore");
					if (currScore > PlayerPrefs.GetInt ("BestScore")) {
						PlayerPrefs.SetInt ("BestScore", currScore);
						highscoreAchieved = true;
					}
				}
				LossPhase = eLossPhase.StartedFalling;
				StartCoroutine (FallOnDeathSequence ());
			}
		}
	}

	/// <summary>
	/// Runs ReviveSequence, which clears LossPhase and Stopped, unpauses, and revives the player.
	/// </summary>
	public void Revive() {
		StartCoroutine(ReviveSequence());
	}

	public void Die() {
		StartCoroutine(EndLevelSequence());
	}
	
	/// <summary>
	/// Everything runs on the first step, before the yield, so the revive takes effect within the
	/// StartCoroutine call.
	/// </summary>
	IEnumerator ReviveSequence() {
		LossPhase = eLossPhase.NoLoss;
		Stopped = false;
		Unpause();
		player.GetComponent<Player>().Revive();
		yield return null;
	}

	public void Restart() {
		if (!endless && GetComponent<CampaignState>() != null) {
			PlayerPrefs.SetInt ("Campaign level was active", 0);
		}
		Unpause();
		PlayerPrefs.SetString("Level", "Restart");
		SceneManager.LoadScene("SceneSelection");
	}

	/// <summary>
	/// Picks the seeker whose ClickArea collider centre is nearest to pt, by squared distance in
	/// the XY plane. The first element seeds the best, so ties keep the earlier one and an empty
	/// list returns null. Example: squared distances 9 and 16 pick the first.
	/// </summary>
	GameObject GetClosestSeeker(List<GameObject> seekers, Vector3 pt) {

		bool init = true;
		float bestDist = 0;
		pt.z = 0;

		GameObject bestSeeker = null;
		
		foreach (GameObject seeker in seekers) {
			
			Collider2D col = seeker.transform.Find("ClickArea").GetComponent<Collider2D>();
			Vector3 center = col.bounds.center;
			center.z = 0;
			float dist = (center-pt).sqrMagnitude;
			
			if (init || dist < bestDist) {
				init = false;
				bestDist = dist;
				bestSeeker = seeker;
			}
		}

		return bestSeeker;
	}

	/// <summary>
	/// Keeps only mobs whose ClickArea contains the point, that have not expired and that lie at
	/// least partly in the player's minimap region. Non-fictional hits always win over targetable
	/// fictional ones; non-targetable fictional mobs are dropped. Returns null when nothing
	/// qualifies.
	/// </summary>
	GameObject SeekerHit(Vector3 scenemp) {

		List<GameObject> mobs = GetAllMobs.Get();

		Vector2 playerRegion = minimap.GetComponent<MinimapBehavior>().Region(player.transform.position);

		List<GameObject> fictTargetableSeekers = new List<GameObject>();
		List<GameObject> seekers = new List<GameObject>();

		foreach (GameObject mob in mobs) {

			Collider2D col = mob.transform.Find("ClickArea").GetComponent<Collider2D>();
			if (!col.OverlapPoint(scenemp)) continue;

			if (mob.GetComponent<MobExpiration>().Expired()) continue;

			bool partiallyInBounds = minimap.GetComponent<MinimapBehavior>().MobPartiallyInRegion(mob, playerRegion);
			if (!partiallyInBounds) continue;

			bool fictional = false;
			if (mob.tag == "Depression" && mob.GetComponent<DepressionAI>().IsFictional())
				fictional = true;
			if (mob.tag == "SocialAnxiety" && mob.GetComponent<SocialAnxietyAI>().IsFictional())
				fictional = true;
			if (mob.tag == "Anger" && mob.GetComponent<AngerAI>().IsFictional())
				fictional = true;

			if (fictional) {
				if (mob.GetComponent<FictionalMobTargetable>().IsTargetable())
					fictTargetableSeekers.Add(mob);
			} else {
				seekers.Add(mob);
			}
		}

		if (seekers.Count > 0) {
			return GetClosestSeeker(seekers, scenemp);
		} else {
			return GetClosestSeeker(fictTargetableSeekers, scenemp);
		}
	}

	/// <summary>
	/// Builds 64 fallback points: 8 directions, normalised so diagonals travel the same distance,
	/// across 8 rings. Rings are half a node apart and listed nearest first. With nodeSize 1, ring
	/// 1 is 0.5 from center and ring 8 is 4.0.
	/// </summary>
	List<Vector2> GetAdjacentPositions(Vector2 center) {

		List<Vector2> directions = new List<Vector2> ();
		directions.Add (new Vector2 (-1, 0));
		directions.Add (new Vector2 (0,-1));
		directions.Add (new Vector2 (1,0));
		directions.Add (new Vector2 (0,1));
		directions.Add (new Vector2 (-1,-1));
		directions.Add (new Vector2 (1,-1));
		directions.Add (new Vector2 (1,1));
		directions.Add (new Vector2 (-1,1));

		for (int d = 0; d < directions.Count; ++d) {
			directions[d] = directions[d].normalized;
		}
		
		float step = gridGraph.nodeSize / 2;
		int numSteps = 8;

		List<Vector2> positions = new List<Vector2> ();
		for (int st = 1; st <= numSteps; ++st) {
			foreach (Vector2 dir in directions) {
				positions.Add(center + dir * step * st);
			}
		}

		return positions;
	}

	/// <summary>
	/// The player parameter shadows the field. The only caller passes the field, so both refer to
	/// the same object.
	/// </summary>
	void HandlePlayerTap (GameObject player, Camera camera, Vector3 scenemp) {

		Vector2 world = new Vector2 (scenemp.x, scenemp.y);

		// Entering the open portal takes priority over attacking or teleporting.
		if (WinPhase == eWinPhase.GetInPortal && portal.CloseEnough(world)) {
			player.GetComponent<Player>().Teleport (portal.InsidePosition());
			WinPhase = eWinPhase.WaitForPlayerDisappearance;
			this.player.GetComponent<Player>().StartDisappear();
			Record.Event ("teleport", "in elevator", "", "", "", "");
			return;
		}

		GameObject potentialSeeker = SeekerHit(scenemp);
		bool insideMainCamera = false;
		// An attack is only considered while the player's position lies inside the camera's 0..1
		// viewport.
		if (potentialSeeker) {
			Vector2 pos = camera.WorldToViewportPoint (
				player.GetComponent<Rigidbody2D>().position);
			Rect area = new Rect(0, 0, 1, 1);
			insideMainCamera = area.Contains(pos);
		}

		if (potentialSeeker && insideMainCamera != false) {

			if (potentialSeeker.GetComponent <MobHealth>().alive) {
				
				if (player.GetComponent<Player>().GetAmmo() > 0) {
					if (potentialSeeker.GetComponent<RejectionAI>() != null) {

						// Make king protected at first only.
						if (potentialSeeker.GetComponent<RejectionAI>().IsProtected()) {
							ShowMessage(new Vector3(2880, 455, 0), "Protected");
						} else {
							// Defeat all enemies if Rejection was attacked.
							potentialSeeker.GetComponent<RejectionAI>().TriggerEndSequence();
							endSequenceEngaged = true;

							MobWaves wavesObj = GameObject.FindObjectOfType<MobWaves>();
							if (wavesObj != null) {
								Destroy (wavesObj.gameObject);
							}

							List<GameObject> remainingMobs = GetAllMobs.GetWithSpawners();
							foreach (GameObject ob in remainingMobs) {
								if (ob.GetComponent<RejectionAI>() == null) {
									Destroy (ob);
								}
							}

							// Don't take damage.
							this.player.GetComponent <Player>().MakeInvulnerable(100000);
						}
					} else {
						player.GetComponent <Player>().Attack(potentialSeeker, false);
						mainCamera.GetComponent<CameraShaker>().StartShake();
					}
				} else {
					// An empty lamp still counts as a hit for the tutorial and is still recorded
					// as an attack.
					ShowMessage(scenemp, "Lamp empty!");
				}

				if (tutorial1 != null) {
					tutorial1.RegisterHit();
				}
				Record.Event ("player attack", "", "", "", "", "");
			} else {
				Record.Event ("player attack", "dead mob", "", "", "", "");
			}
		} else {

			// If the tapped spot is blocked, the first open candidate in ring order is used. That
			// is the nearest ring, with directions left, down, right, up, then diagonals.
			bool can = globals.PlayerCanTeleportInMainView(world);
			if (!can) {
				List<Vector2> adjacentPositions = GetAdjacentPositions(world);
				foreach (Vector2 pos in adjacentPositions) {
					if (globals.PlayerCanTeleportInMainView(pos)) {
						world = pos;
						can = true;
						break;
					}
				}
			}

			if (can) {

				Energy playerEnergy = this.player.GetComponent<Energy>();

				player.GetComponent<Player>().Teleport(world);

				if (tutorial1 != null) {
					tutorial1.RegisterTeleport();
				}
				if (trailer != null) {
					trailer.RegisterTeleport();
				}
				Record.Event ("teleport", "success", "", "", "", "");
			} else {
				ShowMessage(scenemp, "Obstacle");
				Record.Event ("teleport", "failed", "", "", "", "");
			}
		}
	}

	/// <summary>
	/// Plays the message sound on every call and restarts the coroutine, so a newer message
	/// replaces an older one.
	/// </summary>
	void ShowMessage(Vector3 worldPos, string messageText) {
		GetComponent<AudioManager>().PlayPositionIndependentClip(showMessageClip);
		if (showMessageCoroutine != null) {
			StopCoroutine(showMessageCoroutine);
		}
		showMessageCoroutine = ShowMessageCoroutine(worldPos, messageText);
		StartCoroutine(showMessageCoroutine);
	}

	/// <summary>
	/// Stopping a coroutine leaves its message object alive, so each run first destroys the
	/// previous one. The message goes 150 canvas units above the point and is clamped to fit.
	/// Example: a 1920x1080 canvas, a 400x100 message and viewport (0.01, 0.95) give (19.2, 1176),
	/// clamped to (200, 1030).
	/// </summary>
	IEnumerator ShowMessageCoroutine(Vector3 worldPos, string messageText) {
		if (message != null) {
			Destroy(message);
		}
		Transform canvas = mainCamera.gameObject.transform.Find("Canvas");
		message = (GameObject)Instantiate(Resources.Load("Prefabs/Miscellaneous/TapMessage"), canvas.transform);
		message.transform.Find("Text").gameObject.GetComponent<UnityEngine.UI.Text>().text = messageText;
		Vector3 vp = mainCamera.WorldToViewportPoint(worldPos);
		Rect canvasRect = canvas.GetComponent<Canvas>().GetComponent<RectTransform>().rect;
		Vector2 pos = new Vector2(vp.x * canvasRect.width, vp.y * canvasRect.height + 150);
		Vector2 msgSize = message.GetComponent<RectTransform>().sizeDelta;
		Vector2 min = new Vector2(msgSize.x/2, msgSize.y/2);
		Vector2 max = new Vector2(canvasRect.width - msgSize.x/2, canvasRect.height - msgSize.y/2);
		if (pos.x < min.x) pos.x = min.x;
		if (pos.y < min.y) pos.y = min.y;
		if (pos.x > max.x) pos.x = max.x;
		if (pos.y > max.y) pos.y = max.y;
		message.GetComponent<RectTransform>().anchoredPosition = pos;
		yield return new WaitForSeconds(0.8f);
		Destroy(message);
		yield return null;
	}

	/// <summary>
	/// Only taps whose viewport position falls within this camera's 0..1 rect continue to the
	/// world-space handling.
	/// </summary>
	void HandleMainCameraTap(UserInput input) {

		if (input == null) return;

		Vector3 camp = mainCamera.ScreenToViewportPoint(new Vector3(input.x, input.y, 0));
		
		Rect area = new Rect(0, 0, 1, 1);
		if (!area.Contains(camp)) return;
		
		Record.Event ("tap", "main camera", "", "", "", "");
		
		Vector3 scenemp = mainCamera.ScreenToWorldPoint (new Vector3(input.x, input.y, 0));
		
		HandlePlayerTap (player, mainCamera, scenemp);
	}

	/// <summary>
	/// When AdjustCamera returns true, floating texts and the player's free shots are cleared.
	/// </summary>
	void HandleMinimapTap(UserInput input) {

		if (input == null) return;

		Vector3 mmcp = minimap.ScreenToViewportPoint(new Vector3(input.x, input.y, 0));
		
		Rect mmarea = new Rect (0, 0, 1, 1);
		if (!mmarea.Contains (mmcp)) return;
		
		Record.Event ("tap", "minimap", "", "", "", "");
		bool map_adj = minimap.GetComponent<MinimapBehavior>().AdjustCamera(new Vector3(input.x, input.y, 0));
		if (map_adj) {
			DestroyFloatingTexts ();
			player.GetComponent <Player>().DestroyFreeShots();
		}
	}

	/// <summary>
	/// The y position is replaced with a point above the bounds by 30% of their height: max.y 2 and
	/// size.y 1 give 2.3. Unlike ShowMessage, the result is not clamped to the canvas.
	/// </summary>
	public void ShowFloatingText(string prefabName, int amount, Vector3 worldPos, Bounds bounds) {

		Transform canvas = mainCamera.gameObject.transform.Find("Canvas");
		GameObject obj = (GameObject)Instantiate(Resources.Load("Prefabs/Miscellaneous/" + prefabName), canvas.transform);
		obj.GetComponent<FloatingText>().Initialize(amount);

		worldPos.y = bounds.max.y + bounds.size.y * 0.3f;
		
		Vector3 sp = mainCamera.WorldToViewportPoint(worldPos);
		Rect canvasRect = canvas.GetComponent<Canvas>().GetComponent<RectTransform>().rect;
		Vector2 pos = new Vector2(sp.x * canvasRect.width, sp.y * canvasRect.height);

		obj.GetComponent<RectTransform>().anchoredPosition = pos;

		floatingTexts.Add (obj);
	}

	/// <summary>
	/// Same placement as the numeric overload, but it initialises the FloatingText with a string.
	/// </summary>
	public void ShowFloatingText(string prefabName, string message, Vector3 worldPos, Bounds bounds) {
		
		Transform canvas = mainCamera.gameObject.transform.Find("Canvas");
		GameObject obj = (GameObject)Instantiate(Resources.Load("Prefabs/Miscellaneous/" + prefabName), canvas.transform);
		obj.GetComponent<FloatingText>().Initialize(message);
		
		worldPos.y = bounds.max.y + bounds.size.y * 0.3f;
		
		Vector3 sp = mainCamera.WorldToViewportPoint(worldPos);
		Rect canvasRect = canvas.GetComponent<Canvas>().GetComponent<RectTransform>().rect;
		Vector2 pos = new Vector2(sp.x * canvasRect.width, sp.y * canvasRect.height);

		obj.GetComponent<RectTransform>().anchoredPosition = pos;
		
		floatingTexts.Add (obj);
	}

	public void DestroyFloatingTexts() {
		foreach (GameObject obj in floatingTexts) {
			Destroy (obj);
		}
		floatingTexts.Clear ();
	}

	/// <summary>
	/// Time is slowed to 0.0001 rather than 0, and music is left alone; PauseMusic pauses it
	/// separately.
	/// </summary>
	public void Pause() {
		Paused = true;
		Time.timeScale = 0.0001f;
	}

	public void PauseMusic() {
		musicSource.Pause();
	}

	public void UnpauseMusic() {
		musicSource.Play();
	}

	/// <summary>
	/// Also restarts music with Play, so any unpause resumes the track.
	/// </summary>
	public void Unpause() {
		Paused = false;
		Time.timeScale = 1f;
		UnpauseMusic();
	}

	/// <summary>
	/// The A key forces a loss.
	/// </summary>
	bool GameLost() {
		return !player.GetComponent<PlayerHealth>().alive || Input.GetKeyDown (KeyCode.A);
	}

	/// <summary>
	/// Endless mode never produces a win.
	/// </summary>
	bool GameWon() {
		if (endless) return false;
		if (winByCollectingShards) return GameWonShardsCollected();
		return GameWonMonstersDead();
	}

	/// <summary>
	/// The shard win holds once no Resource-tagged objects remain.
	/// </summary>
	bool GameWonShardsCollected() {
		GameObject[] shards = GameObject.FindGameObjectsWithTag("Resource");
		return shards.Length == 0;
	}

	/// <summary>
	/// A win needs every mob from GetWithSpawners to be dead, and an empty list counts as a win.
	/// </summary>
	bool GameWonMonstersDead() {
		List<GameObject> mobs = GetAllMobs.GetWithSpawners();
		bool winByKilling = true;
		foreach (GameObject mob in mobs) {
			if (mob.GetComponent<MobHealth>().alive) {
				winByKilling = false;
			}
		}
		return winByKilling;
	}

	public void SkipTutorial() {
		if (!endless && GetComponent<CampaignState>() != null) {
			PlayerPrefs.SetInt ("Campaign level was active", 0);
		}
		Unpause ();
		PlayerPrefs.SetString("Level", "Skip tutorial");
		SceneManager.LoadScene("SceneSelection");
	}

	public void ResumeFromIntro() {
		Unpause();
		Stopped = false;
	}

	public void AdvanceIntro() {
		levelIntro2.SetActive(true);
	}

	public void ShowContinueButton() {
		continueButton.SetActive(true);
	}

	/// <summary>
	/// Stopped goes first so taps and checks halt. If the minimap has to move to the player's
	/// region, 2 extra seconds pass before Die, then 2 more before DoneFalling. WaitForSeconds uses
	/// scaled time.
	/// </summary>
	IEnumerator FallOnDeathSequence() {
		Stopped = true;

		Vector3 playerScreenPos = minimap.GetComponent<Camera>().WorldToScreenPoint(player.transform.position);
		playerScreenPos.z = 0;

		if (minimap.GetComponent<MinimapBehavior>().AdjustCamera(playerScreenPos)) {
			yield return new WaitForSeconds(2);
		}
		
		player.GetComponent<Player>().Die();

		yield return new WaitForSeconds(2);
		LossPhase = eLossPhase.DoneFalling;
	}

	/// <summary>
	/// Unpausing first restores normal deltaTime, so the fade runs at its full rate. Alpha rises
	/// from its current value by 1/deathFadeTime per second. With deathFadeTime 2 and a start of 0,
	/// the fade takes about 2 seconds, and the last frame may push alpha slightly above 1.
	/// </summary>
	IEnumerator EndLevelSequence() {
		if (!endless && GetComponent<CampaignState>() != null) {
			PlayerPrefs.SetInt ("Campaign level was active", 0);
		}
		Unpause ();

		deathFadeCanvas.enabled = true;
		Color col = deathFadeCanvas.GetComponentInChildren<Image>().color;
		float totalAlphaDif = 1f;
		float alphaDifPerSecond = totalAlphaDif / deathFadeTime;
		while (col.a < 1) {
			col.a = col.a + alphaDifPerSecond * Time.deltaTime;
			deathFadeCanvas.GetComponentInChildren<Image>().color = col;
			yield return null;
		}
		
		PlayerPrefs.SetString("Level", "Quit");
		Record.Event ("end level", "player dead", "", "", "", "");
		SceneManager.LoadScene("SceneSelection");
	}

	// Check if player started falling as soon as he died.
	public bool IsDeathSequenceEngaged() {
		// Stays true from the moment the loss is detected until a revive, including while waiting
		// for player input.
		return LossPhase != eLossPhase.NoLoss;
	}

}
