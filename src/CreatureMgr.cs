/*
 * Runs the creature side of a turn-based game, one creature at a time. At startup it reads
 * creature templates from a text asset and builds a reusable path-preview mesh. A coroutine then
 * gives each creature in `creatures` a turn. Touch input (player) or a simple target search
 * (computer) fills the shared fields `focusedTile`, `focusedCreature`, `focusedDecoration` and
 * `currentPath` and clears `acting`. The coroutine then walks the path, attacks, talks or uses a
 * decoration, and runs end-of-turn upkeep. `ReloadData` sets the `reloading` flag so that
 * `CreateCreature` rebuilds creatures from saved data instead of rolling new ones.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System;

public class CreatureMgr : MonoBehaviour {
	/// <summary>
	/// Half edge length of each path-preview quad, so a normal step is drawn 0.4 units wide and the
	/// last reachable step 0.7 units wide.
	/// </summary>
	private const float pathTileHalfSize = 0.2f;
	private const float pathLastTileHalfSize = 0.35f;
	/// <summary>
	/// Singleton set in Awake; the effect methods below also read their effect templates through
	/// it.
	/// </summary>
	public static CreatureMgr i;

	/// <summary>
	/// True only while ReloadData runs; CreateCreature then neither adds a new save entry nor rolls
	/// levels and inventory.
	/// </summary>
	private bool reloading = false;
	
	/// <summary>
	/// Indexed by template index; its length must equal the count in the definitions header, and a
	/// null entry produces a null template.
	/// </summary>
	public GameObject[] creatureObjects;
	public TextAsset creatureDefinitions;
	
	/// <summary>
	/// Bit mask built from the "Creatures" layer, not a layer number, so it can be passed straight
	/// to Physics.Raycast.
	/// </summary>
	[NonSerialized] public int creatureLayer;

	public Material pathMaterial;
	public Material pathMaterialGood;
	public Material pathMaterialBad;
	
	public List<CreatureTemplate> creatureTemplates = new List<CreatureTemplate>();

	// >>> TRANSIENT DATA
	[NonSerialized] public List<Creature> creatures = new List<Creature>();
	
	/// <summary>
	/// Index of the creature whose turn it is; -1 means no turns run until RegisterCreature or
	/// ReloadData sets it.
	/// </summary>
	private int currentIndex = -1;
	
	public int pathVisualizeMaxLength = 50;
	
	/// <summary>
	/// The control methods refill the focus fields every frame while a creature acts, and the
	/// coroutine reads them once acting has ended.
	/// </summary>
	private Tile focusedTile;
    private Tile[] currentPath;
	
	private GameObject pathVisualizer;
	private Mesh pathVisualizeMesh;
	
	/// <summary>
	/// Set only when SetPath found a path; a touch release then starts walking.
	/// </summary>
	private bool mayWalk;
	
	/// <summary>
	/// Number of quads drawn last time, so SetPath can collapse the quads a shorter new path no
	/// longer covers.
	/// </summary>
	private int oldPathLength;
	
	private Creature focusedCreature;
	private UsableDecoration focusedDecoration;
	/// <summary>
	/// Pause inserted after acting and before movement; an arrow tap sets it to 2 seconds while the
	/// level extends.
	/// </summary>
	private float waitSeconds;
	
	public GameObject arrowTemplate;
	/// <summary>
	/// Maps each spawned arrow's collider to its side index 0 to 3, which is passed to
	/// GameMgr.ExtentLevel.
	/// </summary>
	private Dictionary<Collider, int> arrows = new Dictionary<Collider, int>();

    /// <summary>
    /// UV corners in the vertex order SetPath writes, (x0,z0),(x0,z1),(x1,z1),(x1,z0); "good" maps
    /// the right half of the path texture (u 0.5 to 1) and "bad" the left half.
    /// </summary>
    private Vector2[] pathUVCoordsBad = new Vector2[] { new Vector2(0.5f, 1.0f), new Vector2(0.5f, 0.0f), Vector2.zero, Vector2.up },
                      pathUVCoordsGood = new Vector2[] { Vector2.one, Vector2.right, new Vector2(0.5f, 0.0f), new Vector2(0.5f, 1.0f) };

	private int arrowLayer;

	/// <summary>
	/// Both ends are reset to zero whenever no valid ranged target is shown.
	/// </summary>
	public LineRenderer lineOfSight;
	
	public GameObject shieldEffect;
	public GameObject poisonEffect;
	public GameObject poisonCloudEffect;
	public GameObject invisibilityEffect;
	
	public GameObject shadow;

	/// <summary>
	/// Seconds the player has kept a finger on the creature's own tile; past 2 seconds the turn is
	/// skipped.
	/// </summary>
	private float waitTimeForWait;
	private bool waitTimeForWaitExceeded;
	private bool mayDistanceAttack;
	/// <summary>
	/// Part of SetPath's cache key together with the path's endpoints.
	/// </summary>
	private bool savedShowOnlyLastOne;
    // <<< TRANSIENT DATA	
	
    private void Awake() {
		CreatureMgr.i = this;

		// Effect templates move to Ignore Raycast and are deactivated, so their clones never block
		// touch raycasts and the templates themselves stay hidden.
		this.shieldEffect.layer = LayerMask.NameToLayer("Ignore Raycast");
		Helpers.SetActive(this.shieldEffect, false, true);

		this.poisonEffect.layer = LayerMask.NameToLayer("Ignore Raycast");
		Helpers.SetActive(this.poisonEffect, false, true);
		
		this.invisibilityEffect.layer = LayerMask.NameToLayer("Ignore Raycast");
		Helpers.SetActive(this.invisibilityEffect, false, true);
		
		this.poisonCloudEffect.layer = LayerMask.NameToLayer("Ignore Raycast");
		Helpers.SetActive(this.poisonCloudEffect, false, true);
		
		this.shadow.layer = LayerMask.NameToLayer("Ignore Raycast");
		Helpers.SetActive(this.shadow, false, true);

		// Shifting gives a one-layer mask; for layer 8, for example, the mask is 256.
		this.creatureLayer = 1 << LayerMask.NameToLayer("Creatures");
		
		this.InitializeCreatureDefinitions();

		this.InitializePathMesh();
		
		// The arrow layer must be set before arrowLayer is derived from arrowTemplate.layer on the
		// next line.
		Helpers.SetLayer(this.arrowTemplate, LayerMask.NameToLayer("Arrow"));
		arrowLayer = 1 << this.arrowTemplate.layer;
		Helpers.SetActive(this.arrowTemplate, false, true);
    }
	
	/// <summary>
	/// With resetIndex false the loop continues from the current index, as restored by ReloadData.
	/// </summary>
	public void StartUpdate(bool resetIndex) {
		if (resetIndex) {
			this.currentIndex = 0;
		}
		// Started by name; StopUpdate ends it with StopAllCoroutines.
		this.StartCoroutine("UpdateCreaturesCR");
	}
	
	public void StopUpdate() {
		this.StopAllCoroutines();
	}
	
	/// <summary>
	/// Lines starting with '#' are skipped. The first other line starts with the creature count.
	/// Each creature then takes two data lines: Skill.Count weights, which are normalized into
	/// probabilities, and then Skill.Count start values, a flying flag (1 means flying) and a
	/// quoted name.
	/// </summary>
	private void InitializeCreatureDefinitions() {
		string input = this.creatureDefinitions.text;
		string[] lines = input.Split(Helpers.linesSplitter, StringSplitOptions.RemoveEmptyEntries);
		int li = 0;
		int count = 0;
		while (true) {
			if (lines[li][0] == '#') {
				li++;
			}
			else {
				string[] words = lines[li].Split(Helpers.spaceSplitter, StringSplitOptions.RemoveEmptyEntries);
				count = Int32.Parse(words[0]);
				if (count != this.creatureObjects.Length) {
					Debug.LogError("creature count not consistent!");
				}
				break;
			}
		}
		// Steps past the count line found by the loop above.
		li++;
		for (int i = 0; i < count; i++) {
			CreatureTemplate c = new CreatureTemplate();
			c.gameObject = this.creatureObjects[i];
			if (c.gameObject != null) {
				// The prefab light's range and intensity are kept so that TorchLight can restore
				// them when a torch runs out.
				Light l = c.gameObject.GetComponentInChildren<Light>();
				if (l != null) {
					c.lightStart[0] = l.range;
					c.lightStart[1] = l.intensity;
				}
				Helpers.SetActive(c.gameObject, false, true);
				c.index = i;
			}
			// Counts only data lines, so comment lines between a creature's two data lines are
			// skipped without shifting them.
			int dataLine = 0;
			while (true) {
				if (lines[li][0] == '#') {
					li++;
				}
				else {
					string[] words = lines[li].Split(Helpers.spaceSplitter, StringSplitOptions.RemoveEmptyEntries);
					
					if (dataLine == 0) {
						int[] ps = new int[(int)Skill.Count];
						for (int j = 0; j < (int)Skill.Count; j++) {
							ps[j] = Int32.Parse(words[j]);
						}
						c.skills.probabilities = Helpers.NormalizeProbabilites(ps);
					}
					else if (dataLine == 1){
						int j = 0;
						for (; j < (int)Skill.Count; j++) {
							c.skills.start[j] = Int32.Parse(words[j]);
						}
						// After the loop j equals Skill.Count, so the flying flag is the word
						// right after the start values.
						c.flying = Int32.Parse(words[j]) == 1;
						// Splitting on quotes makes the name the second piece; for `... 1 "Rat"`
						// the pieces are the prefix and Rat.
						c.name = lines[li].Split(Helpers.quoteSplitter, StringSplitOptions.RemoveEmptyEntries)[1];
						break;
					}
					dataLine++;
					li++;
				}
			}
			// A null entry is added to keep the list aligned with creatureObjects, so a template's
			// list index equals its index field.
			this.creatureTemplates.Add(c.gameObject == null ? null : c);
			// The break above skipped the cursor advance past the second data line.
			li++;
		}
	}
	
	/// <summary>
	/// Each pass is one creature's turn: acting (input or AI, one call per frame until acting is
	/// false), an optional wait, then walking or a ranged attack, then upkeep and moving to the
	/// next creature.
	/// </summary>
	private IEnumerator UpdateCreaturesCR() {
		while (true) {
			// Yielding first means a new turn never starts in the frame the last one ended; the
			// loop idles while the index is negative, the list is empty or the game is won.
			yield return null;
			
			if (this.currentIndex < 0 || this.creatures.Count == 0 || GUIMgr.i.gameWon > 0) {
				continue;
			}
			
			// >>> current creature
			Creature c = this.creatures[this.currentIndex];
			c.acting = true;
			this.UpdateArrows(c);
			if(c.saveData.isControlledByPlayer){
				while(c.acting) {
					// Input is paused while the GUI (inventory or dialog) is enabled.
					if (!GUIMgr.i.enabled) {
						this.ControlCreatureByPlayer(c);
					}
					yield return null;
				}
			}
			else {
				while(c.acting) {
					this.ControlCreatureByComputer(c);
					yield return null;
				}
			}
			// The preview and arrows are removed before movement so they don't show stale state
			// during the walk.
			this.HidePath();
			this.UpdateArrows(null);
			
			if (waitSeconds > 0.0f) {
				yield return new WaitForSeconds(waitSeconds);
				waitSeconds = 0.0f;
			}
			
			// >>> follow path
			if (c.walking && this.currentPath != null && this.currentPath.Length > 0) {
				// Index 0 of a path is the creature's own tile, so walking starts at index 1.
				int currentPathIndex = 1;
				while (c.walking) {
					// A final step onto a tile held by a creature or decoration becomes an
					// interaction; the hop is flagged to JumpTo as interacting and the occupancy
					// does not move.
					bool interacting = currentPathIndex == this.currentPath.Length - 1 && (this.focusedCreature != null || this.focusedDecoration != null);
					Tile t = this.currentPath[currentPathIndex];
					
					float seconds = 0.01f;
					
					// Step timing: 0.3 s when there is no main character, for the player's
					// creature below fast mode 2, or in fast mode 0 within distance 8 (squared 64)
					// of the main character; otherwise 0.1 s for an interaction in fast modes,
					// else 0.01 s.
					if (GameMgr.i.mainCharacter == null || (GameMgr.i.creaturesFastMode < 2 && c.saveData.isControlledByPlayer) || (GameMgr.i.creaturesFastMode == 0 && Position.GetSqrDistance(GameMgr.i.mainCharacter.parentTile.absPosition, c.parentTile.absPosition) <= 64)) {
						seconds = 0.3f;
					}
					else if (interacting) {
						if (GameMgr.i.creaturesFastMode == 2 || (GameMgr.i.creaturesFastMode == 1 && !c.saveData.isControlledByPlayer)) {
							seconds = 0.1f;
						}
					}
					
					JumpTo oldJump = c.GetComponent<JumpTo>();
					while (oldJump != null) {
						yield return null;
					}
					
					// A flying creature over an abyss stays at floor height instead of dropping to
					// the tile's position.
					if (c.template.flying && t.type == TileType.Abyss) {
						JumpTo.Now(c.gameObject, new Vector3(t.worldPos.x, CardMgr.i.floorHeight, t.worldPos.z), seconds, interacting);
					}
					else {
						JumpTo.Now(c.gameObject, t.worldPos, seconds, interacting);
					}
					if (!interacting) {
						// The step is split into two halves of seconds*1.2; at 0.3 s each half
						// lasts 0.18 s, and occupancy moves to the new tile at the midpoint.
						c.HideShadow((seconds * 1.2f) * 0.5f);
					}
					yield return new WaitForSeconds((seconds * 1.2f) * 0.5f);
					if (!interacting) {
						SetOnTile(c, t, (seconds * 1.2f) * 0.5f);
					}
					// The walk sound plays only on slow steps, which are 0.3 s.
					if(!interacting && seconds > 0.2f){
						SoundMgr.i.Play_CreatureWalk(c.template.index, t.worldPos);
					}
					yield return new WaitForSeconds((seconds * 1.2f) * 0.5f);
					
					if (!interacting) {
						if (c.saveData.isControlledByPlayer) {
							GameSave.data.statsWalkedTiles++;
						}
					}
					else if (this.focusedCreature != null) {
						if (c.saveData.hostile != this.focusedCreature.saveData.hostile) {
							Attack(c, this.focusedCreature);
						}
						else {
							SoundMgr.i.Play_CreatureWalk(c.template.index, t.worldPos);
							TalkTo(c, this.focusedCreature, seconds);
						}
					}
					else if (this.focusedDecoration != null) {
						DecorationMgr.i.UseDecoration(this.focusedDecoration, c);
					}
					
					currentPathIndex++;
					// A path with k tiles allows k-1 moves, and Speed limits the moves. With
					// Speed 3 the creature visits indices 1 to 3 at most.
					if (currentPathIndex >= this.currentPath.Length || currentPathIndex >= (c.skills[(int)Skill.Speed] + 1)) {
						c.walking = false;
					}
				}
			}
			// >>> distance attack
			else if (this.focusedCreature != null && c.distanceAttacking && c.saveData.hostile != this.focusedCreature.saveData.hostile) {
				// Player or aggressive creatures lunge visibly (0.3 s, or 0.1 s in faster modes);
				// others take 0.01 s.
				float seconds = 0.01f;
				if (c.saveData.isControlledByPlayer || c.aggressive) {
					if (GameMgr.i.creaturesFastMode == 0 || (GameMgr.i.creaturesFastMode < 2 && c.saveData.isControlledByPlayer)) {
						seconds = 0.3f;
					}
					else {
						seconds = 0.1f;
					}
				}
				// A lunge of one world unit toward the target, flagged as interacting.
				JumpTo.Now(c.gameObject, c.parentTile.worldPos + (this.focusedCreature.parentTile.worldPos - c.parentTile.worldPos).normalized, seconds, true);
				
				yield return new WaitForSeconds(seconds * 1.2f);
				
				// Projectile flight time is distance/8, so a target 4 units away takes 0.5 s.
				// FireAt gets 0 for a bow and 1 for other weapons, and on an abyss tile the aim
				// point is offset by minHeight.
				seconds = (this.focusedCreature.parentTile.worldPos - c.parentTile.worldPos).magnitude / 8.0f;
				ItemMgr.i.FireAt(c.currentWeapon.template.weaponType == WeaponType.Bow ? 0 : 1, c.parentTile.worldPos + Vector3.up * 0.5f, this.focusedCreature.parentTile.worldPos - (this.focusedCreature.parentTile.type != TileType.Abyss ? Vector3.zero : new Vector3(0.0f, CardMgr.i.minHeight, 0.0f)) + Vector3.up * 0.5f, seconds);
				yield return new WaitForSeconds(seconds);
				
				Attack(c, this.focusedCreature);
			}
			// <<< follow path / distance attack
			
			yield return new WaitForSeconds(0.05f);
			
			// >>> end of round stuff
			if (UnityEngine.Random.value < 0.75f) {
				// Costs one food on about 75% of turns.
				c.Feed(-1, true);
			}
			
			// On about 40% of turns, mana is regained by 0 up to Str inclusive.
			if (UnityEngine.Random.value > 0.6f) {
				c.ChangeMana(UnityEngine.Random.Range(0, c.skills[(int)Skill.Str] + 1));
			}

			// The poison, shield and invisibility handlers also run at counter 0 so the last tick
			// removes the visual. With poisonCounter 2, damage is applied at 2, 1 and 0, and the
			// counter then reaches -1.
			if (c.poisonEffect != null || c.saveData.poisonCounter >= 0) {
				Poison(c);
			}
			
			if (c.magicShieldEffect != null || c.saveData.magicShieldCounter >= 0) {
				MagicShield(c);
			}
			
			if (c.invisibilityEffect != null || c.saveData.invisibilityCounter >= 0) {
				Invisible(c);
			}
			
			if (c.saveData.lightCounter > 0) {
				this.TorchLight(c);
			}
			
			// Aggression counts down one per own turn and is dropped once the counter hits 0 or
			// the target is gone.
			if (c.aggressiveTarget == null) {
				c.aggressiveCounter = 0;
			}
			if (c.aggressiveCounter > 0) {
				c.aggressiveCounter--;
			}
			if (c.aggressiveCounter == 0) {
				c.aggressiveTarget = null;
			}
			
			// Clearing the path keeps the next creature's SetPath from hitting the cache.
			this.currentPath = null;
			this.lineOfSight.SetPosition(0, Vector3.zero);
			this.lineOfSight.SetPosition(1, Vector3.zero);
			c.Sleep();
			
			// The turn does not pass on while a card pick is in progress.
			while (CardMgr.i.isPicking) {
				yield return null;
			}
			
			// The precomputed next-attack result belongs to this turn only.
			c.nextAttackChance = false;
			c.nextAttackAmount = -1;
			c.nextAttackTarget = null;
			
			// RemoveCreature lowers the index when it removes a creature at or before the current
			// one, so this increment still reaches the creature that followed.
			this.currentIndex++;
			if (this.currentIndex >= this.creatures.Count) {
				this.currentIndex = 0;
				
				// >>> after one complete cycle
				if (GameMgr.i.mainCharacter != null) {
					GameSave.data.statsSurvivedRounds++;
				}
				
				// Player-controlled creatures move to the front; List.Sort is not guaranteed to
				// keep the order among the others.
				this.creatures.Sort((c1, c2) => c1.saveData.isControlledByPlayer == c2.saveData.isControlledByPlayer ? 0 : c1.saveData.isControlledByPlayer ? -1 : 1);
				
				foreach (Creature other in this.creatures) {
					other.nextAttackTarget = null;
				}
				// <<< after one complete cycle
			}
			// <<< end of round stuff
		}
	}
	
	// >>> CREATURE CONTROL
	private void ControlCreatureByPlayer(Creature c) {
		int arrowIndex = -1;
		
		this.mayDistanceAttack = false;
		bool doWaiting = false;
		
		this.focusedTile = null;
		this.focusedCreature = null;
		this.focusedDecoration = null;
		// After the loop this holds the touch that was used, or the last touch if every touch was
		// over the GUI.
		Touch? t = null;

		for (int i = 0; i < Input.touchCount; i++) {
			t = Input.GetTouch(i);
			if (!GameMgr.i.mouseOverGUI[t.Value.fingerId]) {
				if (t.Value.phase != TouchPhase.Canceled) {
					Ray ray = GameMgr.i.camMain.ScreenPointToRay(t.Value.position);
					RaycastHit hitInfo;
					
					// >>> creature under cursor
					if (Physics.Raycast(ray, out hitInfo, 500, this.creatureLayer)) {
						Creature d = hitInfo.collider.GetComponent<Creature>();
						
						TryInteractWith(c, d);
					}
					// <<< creature under cursor
					
					// >>> decoration under cursor
					if (Physics.Raycast(ray, out hitInfo, 500, DecorationMgr.i.decorationLayer)) {
						UsableDecoration d = hitInfo.collider.GetComponent<UsableDecoration>();
						if (d != null && d != c) {
							this.focusedTile = d.parentTile;
							this.focusedDecoration = d;
							if (d.template.type == DecorationType.Chest && d.saveData.wasUsed) {
								GameMgr.i.FakeGUI_SetNameText("You see the empty " + d.template.name + ".");
							}
							else {
								GameMgr.i.FakeGUI_SetNameText("You see the " + d.template.name + ".");
							}
						}
					}
					// <<< decoration under cursor
					
					// >>> tile under cursor
					if (this.focusedTile == null && Physics.Raycast(ray, out hitInfo, 500, CardMgr.i.cardLayer)) {
						// Each tile has two triangles in the card mesh, so triangle 7 maps to tile
						// 3.
						int rotatedTileIndex = hitInfo.triangleIndex / 2;
						Card card = hitInfo.collider.GetComponent<Card>();
						if (card != null && rotatedTileIndex < card.tiles.Length) {
							this.focusedTile = card.tiles[rotatedTileIndex];

							if (this.focusedTile.creature != null) {
								// Holding the creature's own tile drives the wait and inventory
								// logic below.
								if (c == this.focusedTile.creature && this.focusedTile.creature.saveData.isControlledByPlayer) {
									doWaiting = true;
								}
								else {
									TryInteractWith(c, this.focusedTile.creature);
								}
							}
							else {
								// Only free floor tiles can be walk targets; any other tile clears
								// the focus.
								if (this.focusedTile.type != TileType.Floor || this.focusedTile.IsOccupied()) {
									this.focusedTile = null;
								}
								else {
									if (this.focusedTile.GetItemCount() == 1) {
										GameMgr.i.FakeGUI_SetNameText("You see an item on the floor.");
									}
									else if (this.focusedTile.GetItemCount() > 1) {
										GameMgr.i.FakeGUI_SetNameText("You see items on the floor.");
									}
								}
							}
						}
					}
					// <<< tile under cursor
					
					// >>> arrow under cursor
					if (this.focusedTile == null && Physics.Raycast(ray, out hitInfo, 500, arrowLayer)) {
						foreach (KeyValuePair<Collider, int> arrow in arrows) {
							if (arrow.Key == hitInfo.collider) {
								arrowIndex = arrows[arrow.Key];
								arrow.Key.GetComponent<Arrow>().Hover(true);
							}
							else{
								arrow.Key.GetComponent<Arrow>().Hover(false);
							}
						}
					}
					else{
						foreach (KeyValuePair<Collider, int> arrow in arrows) {
							arrow.Key.GetComponent<Arrow>().Hover(false);
						}
					}
					// <<< arrow under cursor
					break;
				}
			}
		}
		
		// >>> waiting
		if (doWaiting) {
			// Holding for more than 2 seconds skips the turn once; the flag blocks repeats until
			// the finger lifts.
			if (!this.waitTimeForWaitExceeded) {
				this.waitTimeForWait += Time.deltaTime;
				if (this.waitTimeForWait > 2.0f) {
					this.waitTimeForWaitExceeded = true;
					c.acting = false;
					c.walking = false;
					c.Message("Waiting ...", 0);
				}
			}
		}
		else {
			this.waitTimeForWaitExceeded = false;
			this.waitTimeForWait = 0.0f;
		}
		// <<< waiting

		if (this.waitTimeForWaitExceeded || (!doWaiting && c.CarriesDistanceWeapon() && this.focusedCreature != null && this.focusedCreature.saveData.hostile != c.saveData.hostile)) {
			this.HidePath();
		}
		else {
			// Speed is the reach, and an occupied last tile is allowed when targeting a creature
			// or decoration.
			this.SetPath(c.parentTile, this.focusedTile, c.skills[(int)Skill.Speed], this.focusedCreature != null || this.focusedDecoration != null, c.template.flying, false);
			this.lineOfSight.SetPosition(0, Vector3.zero);
			this.lineOfSight.SetPosition(1, Vector3.zero);
		}
		
		// >>> clicking
		if (t.HasValue) {
			if (!GameMgr.i.mouseOverGUI[t.Value.fingerId]) {
				if (t.Value.phase == TouchPhase.Ended) {
					
					// >>> inventory management
					if (doWaiting) {
						// A short tap on the creature's own tile opens the inventory instead of
						// waiting.
						if (!this.waitTimeForWaitExceeded && this.waitTimeForWait <= 2.0f) {
							GUIMgr.i.mode = Mode.Inventory;
							GUIMgr.i.Enable(true);
						}
					}
					// <<< inventory management
					// >>> arrow attack
					else if (arrowIndex >= 0) {
						// The turn loop pauses 2 s for the level extension; on failure the pause
						// is cancelled and the turn continues.
						this.waitSeconds = 2.0f;
						if (!GameMgr.i.ExtentLevel(c.parentTile.parentCard, arrowIndex, this.waitSeconds)) {
							c.Message("Further exploration\nnot possible!", 0);
							this.waitSeconds = 0.0f;
						}
						else {
							c.acting = false;
							this.UpdateArrows(null);
						}
					}
					// <<< arrow attack
					// >>> distance attack on creature
					else if (c.CarriesDistanceWeapon() && this.focusedCreature != null && this.focusedCreature.saveData.hostile != c.saveData.hostile) {
						if (this.mayDistanceAttack) {
							c.acting = false;
							c.distanceAttacking = true;
						}
						else {
							c.Message("Can't see enemy!", 1);
						}
					}
					// <<< distance attack on creature
					// >>> walk on floor
					else if (this.mayWalk) {
						c.acting = false;
						c.walking = true;
					}
					// <<< walk on floor
				}
			}
		}
		// <<< clicking
	}
	
	/// <summary>
	/// Sets the focus to f when f is another creature. Enemies are described with a health
	/// adjective. For a ranged weapon against an enemy, mayDistanceAttack and the line of sight are
	/// set only when a ray from 1 unit above the shooter's tile reaches f without crossing card
	/// geometry, another creature or a decoration.
	/// </summary>
	private void TryInteractWith(Creature c, Creature f) {
		if (f != null && f != c) {
			if (c.saveData.hostile != f.saveData.hostile) {
				GameMgr.i.FakeGUI_SetNameText("You see a" + f.GetHealthAdjective() + " " + f.name + " (Level " + f.saveData.level + ").", false);
			}
			else {
				GameMgr.i.FakeGUI_SetNameText("You see " + f.name + " (Level " + f.saveData.level + ").", false);
			}
			
			// >>> like normal attack
			if (!c.CarriesDistanceWeapon() || c.saveData.hostile == f.saveData.hostile) {
				this.focusedTile = f.parentTile;
				this.focusedCreature = f;
			}
			// <<< like normal attack
			// >>> distance attack
			else {
				this.focusedTile = f.parentTile;
				this.focusedCreature = f;
				
				Vector3 localTarget = f.parentTile.worldPos - (f.parentTile.type != TileType.Abyss ? Vector3.zero : new Vector3(0.0f, CardMgr.i.minHeight, 0.0f)) - c.parentTile.worldPos;
				float dist = localTarget.magnitude;
				Ray localRay = new Ray(c.parentTile.worldPos + Vector3.up, localTarget.normalized);
				if (!Physics.Raycast(localRay, dist, CardMgr.i.cardLayer)) {
					RaycastHit localHitInfo;
					// The nearest creature hit must be f itself, or nothing at all.
					Physics.Raycast(localRay, out localHitInfo, dist, CreatureMgr.i.creatureLayer);
					if (localHitInfo.collider == null || localHitInfo.collider.gameObject == f.gameObject) {
						if (!Physics.Raycast(localRay, dist, DecorationMgr.i.decorationLayer)) {
							this.focusedTile = f.parentTile;
							this.focusedCreature = f;
							this.mayDistanceAttack = true;
							// >>> line of sight
							this.lineOfSight.SetPosition(0, c.transform.position + Vector3.up * 0.25f);
							this.lineOfSight.SetPosition(1, f.transform.position + Vector3.up * 0.25f);
							// <<< line of sight
						}
					}
				}
			}
			// <<< distance attack
		}
		else if (f != null && f == c) {
			GameMgr.i.FakeGUI_SetNameText("You see yourself!", false);
		}
	}
	
	/// <summary>
	/// Keeps an aggressive target while its counter runs and the target is not invisible; otherwise
	/// it takes the first opposite-side creature from Aware(). When a target is found it plans a
	/// path that may end on the target's tile. acting is cleared on every call, so the choice takes
	/// one frame; with no path found, currentPath stays null and no walk happens.
	/// </summary>
	private void ControlCreatureByComputer(Creature c) {
		this.focusedTile = null;
		this.focusedCreature = null;
		this.focusedDecoration = null;
		
		if (c.aggressiveCounter > 0 && c.aggressiveTarget != null && c.aggressiveTarget.saveData.invisibilityCounter <= 0) {
			this.focusedCreature = c.aggressiveTarget;
		}
		else {
			List<Creature> visibles = c.Aware();
			Creature visible = visibles.Find((Creature other) => {
				return c.saveData.hostile != other.saveData.hostile;
			});
			if (visible != null) {
				this.focusedCreature = visible;
			}
		}
		if (this.focusedCreature != null) {
			this.focusedTile = this.focusedCreature.parentTile;
			c.walking = true;
			c.aggressive = true;
			this.SetPath(c.parentTile, this.focusedTile, c.skills[(int)Skill.Speed], true, c.template.flying, false);
		}
		c.acting = false;
	}
	// <<< CREATURE CONTROL
	
	// >>> MANAGEMENT
	public Creature GetCurrentCreature() {
		if (this.currentIndex >= 0 && creatures.Count > 0) {
			return this.creatures[this.currentIndex];
		}
		return null;
	}
	
	public int GetCurrentIndex() {
		return this.currentIndex;
	}

	/// <summary>
	/// Preallocates pathVisualizeMaxLength quads of 4 vertices and 2 triangles each, all at the
	/// origin so they stay invisible until SetPath moves them. With 50 quads that is 200 vertices
	/// and 300 indices; quad i uses triangles (4i,4i+1,4i+2) and (4i+2,4i+3,4i).
	/// </summary>
	private void InitializePathMesh() {
		Mesh mesh = new Mesh();
		mesh.name = "Path Mesh";
		
		int[] indices = new int[this.pathVisualizeMaxLength * 2 * 3];
		Vector3[] vertices = new Vector3[this.pathVisualizeMaxLength * 4];
		Vector2[] uvs = new Vector2[this.pathVisualizeMaxLength * 4];
		Vector3[] normals = new Vector3[this.pathVisualizeMaxLength * 4];
		for (int i = 0; i < this.pathVisualizeMaxLength; i++) {
            int itri = i * 2 * 3;
            int idx = i * 4;
            vertices[idx + 0] = Vector3.zero;
			normals[idx + 0] = Vector3.up;
			uvs[idx + 0] = Vector2.zero;

			vertices[idx + 1] = Vector3.zero;
			normals[idx + 1] = Vector3.up;
			uvs[idx + 1] = Vector2.zero;

			vertices[idx + 2] = Vector3.zero;
			normals[idx + 2] = Vector3.up;
			uvs[idx + 2] = Vector2.zero;

			vertices[idx + 3] = Vector3.zero;
			normals[idx + 3] = Vector3.up;
			uvs[idx + 3] = Vector2.zero;

			indices[itri + 0] = idx + 0;
			indices[itri + 1] = idx + 1;
			indices[itri + 2] = idx + 2;
			indices[itri + 3] = idx + 2;
			indices[itri + 4] = idx + 3;
			indices[itri + 5] = idx + 0;
		}
		mesh.vertices = vertices;
		mesh.normals = normals;
		mesh.uv = uvs;
		mesh.triangles = indices;
		
		this.pathVisualizeMesh = mesh;

		this.pathVisualizer = new GameObject("_ PATH");
		// Ignore Raycast keeps touches from hitting the preview.
		this.pathVisualizer.layer = LayerMask.NameToLayer("Ignore Raycast");
		
		MeshRenderer mr = this.pathVisualizer.AddComponent<MeshRenderer>();
		MeshFilter mf = this.pathVisualizer.AddComponent<MeshFilter>();
		mf.sharedMesh = this.pathVisualizeMesh;
		mr.sharedMaterial = this.pathMaterial;
	}
	
	private void HidePath() {
		Helpers.SetActive(this.pathVisualizer, false, false);
	}
	
	/// <summary>
	/// Returns false at once when the endpoints and flag match the cached path, leaving the path
	/// and mayWalk unchanged. Otherwise it resets, runs Helpers.FindPath, and draws a preview only
	/// when the current creature is player-controlled. It returns true only when a path was found.
	/// </summary>
	private bool SetPath(Tile A, Tile B, int maxLength, bool lastMayBeOccupied, bool flying, bool showOnlyLastOne) {
		if (this.currentPath != null && this.currentPath[0] == A && this.currentPath[this.currentPath.Length - 1] == B && this.savedShowOnlyLastOne == showOnlyLastOne) {
			return false;
		}
		this.savedShowOnlyLastOne = showOnlyLastOne;
		this.mayWalk = false;
		this.HidePath();
		this.currentPath = null;
		if (A == null || B == null) {
			return false;
		}
		
		if (Helpers.FindPath(A, B, out this.currentPath, lastMayBeOccupied, flying)) {
			this.mayWalk = true;

			if (this.GetCurrentCreature().saveData.isControlledByPlayer) {
				int k = 0;
				int p = -1;
				Vector3[] vertices = pathVisualizeMesh.vertices;
				Vector2[] uv = pathVisualizeMesh.uv;
				foreach (Tile t in this.currentPath) {
					p++;
					// With showOnlyLastOne only B's quad is drawn, but p still counts every tile,
					// so B's reach colour stays correct.
					if (showOnlyLastOne && t != B) {
						continue;
					}
					
					float tileHalfSize = CreatureMgr.pathTileHalfSize;
					// The enlarged quad marks the last reachable tile. With Speed 3 and a 6-tile
					// path it is index 3; with a 3-tile path it is the final tile, index 2.
					if (k == maxLength || (this.currentPath.Length <= maxLength && k == this.currentPath.Length - 1)) {
						tileHalfSize = CreatureMgr.pathLastTileHalfSize;
					}
					int idx = k * 4;
					float x1 = t.worldPos.x + tileHalfSize;
					float x0 = t.worldPos.x - tileHalfSize;
					float z1 = t.worldPos.z + tileHalfSize;
					float z0 = t.worldPos.z - tileHalfSize;
					float y = t.height + 0.01f;
					vertices[idx++] = new Vector3(x0, y, z0);
					vertices[idx++] = new Vector3(x0, y, z1);
					vertices[idx++] = new Vector3(x1, y, z1);
					vertices[idx] = new Vector3(x1, y, z0);
					// Tiles within Speed steps get the good half of the texture; with Speed 3
					// indices 0 to 3 are good and 4 onward bad.
					if (p <= maxLength) {
						// idx was advanced three times while writing vertices, so it is rewound to
						// the quad's first vertex.
						idx -= 3;
                        uv[idx + 0] = this.pathUVCoordsGood[0];
                        uv[idx + 1] = this.pathUVCoordsGood[1];
                        uv[idx + 2] = this.pathUVCoordsGood[2];
                        uv[idx + 3] = this.pathUVCoordsGood[3];
                    }
					else {
						idx -= 3;
                        uv[idx + 0] = this.pathUVCoordsBad[0];
                        uv[idx + 1] = this.pathUVCoordsBad[1];
                        uv[idx + 2] = this.pathUVCoordsBad[2];
                        uv[idx + 3] = this.pathUVCoordsBad[3];
                    }
					k++;
					if (k >= this.pathVisualizeMaxLength) {
						break;
					}
				}
                // Collapses quads left over from a longer previous path.
                for (; k < this.pathVisualizeMaxLength && k < this.oldPathLength; k++) {
                    int idx = k * 4;
                    vertices[idx + 0] = Vector3.zero;
                    vertices[idx + 1] = Vector3.zero;
                    vertices[idx + 2] = Vector3.zero;
                    vertices[idx + 3] = Vector3.zero;
                }
                this.oldPathLength = this.currentPath.Length;
				this.pathVisualizeMesh.vertices = vertices;
				this.pathVisualizeMesh.uv = uv;
				// Bounds must follow the moved vertices, or the mesh may be culled.
				this.pathVisualizeMesh.RecalculateBounds();
				Helpers.SetActive(pathVisualizer, true, false);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// The saved tile number is x + cardSize*y, as written in CreateCreature. A non-player creature
	/// is reset to level 1 and replays its level-ups with the saved seed, so it gets the same
	/// result as when it was created; the player keeps the saved level.
	/// </summary>
	private Creature ReloadCreature(GameSaveDataCreature saveData) {
		Card c = CardMgr.i.cards[new Position(saveData.cardX, saveData.cardY)];
		Creature d = this.CreateCreature(saveData.index, c.rotatedTiles[saveData.tile], -1);
		d.saveData = saveData;
		if (!saveData.isControlledByPlayer) {
			d.saveData.level = 1;
			UnityEngine.Random.seed = d.saveData.randomSeed;
			d.AutomaticLevelUp(UnityEngine.Random.Range((d.saveData.startLevel - 1) * 2, d.saveData.startLevel * 2), true);
		}
		d.SetHostile(d.saveData.hostile);
		if (d.saveData.lightCounter > 0) {
			d.SetLight(15.0f, 1.0f, d.saveData.lightCounter);
		}
		if (d.saveData.storyIndex >= 0) {
			d.name = CardMgr.i.story.contents[d.saveData.storyIndex].name;
		}
		this.CreateEffects(d);
		return d;
	}
	
	/// <summary>
	/// Returns null for a null tile. When level &gt; 0 and not reloading, the level-up count is
	/// Range((level-1)*2, level*2); for level 3 that is 4 or 5. Inventory uses seed-1 and
	/// Range(-2,2), which gives -2 to 1, so 0, 0, 1 or 2 items are created.
	/// </summary>
	public Creature CreateCreature(int n, Tile t, int level) {
		if (t == null) {
			return null;
		}
		
		CreatureTemplate c = this.creatureTemplates[n];
		GameObject go = (GameObject)Instantiate(c.gameObject);
		Helpers.SetActive(go, true, true);
		Helpers.SetLayer(go, LayerMask.NameToLayer("Creatures"));
		
		Creature creature = go.AddComponent<Creature>();
		creature.name = c.name;
		for (int j = 0; j < creature.skills.Length; j++) {
			creature.skills[j] = c.skills.start[j];
		}
		creature.template = c;
		
		if (!this.reloading) {
			creature.saveData = GameSave.AddCreature(t.parentCard.position.x, t.parentCard.position.y, t.position.x + CardMgr.i.cardSize * t.position.y, n);
			creature.saveData.startLevel = level;
		}
		
		this.RegisterCreature(creature, t);
		
		if (!this.reloading && level > 0) {
			// The seed is stored so ReloadCreature can repeat the same level-up rolls.
			UnityEngine.Random.seed = creature.saveData.randomSeed = UnityEngine.Random.Range(5, 65536);
			creature.AutomaticLevelUp(UnityEngine.Random.Range((level - 1) * 2, level * 2), this.reloading);
			// create inventory
			UnityEngine.Random.seed = creature.saveData.randomSeed - 1;
			int items = UnityEngine.Random.Range(-2, 2);
			for (;items >= 0; items--) {
				ItemMgr.i.CreateRandomItem(creature, level);
			}
		}
		return creature;
	}
	
	public Creature CreateRandomCreature(Tile t, int level) {
		int n = Helpers.GetRandomIndex(CardMgr.i.probabilitiesCreatures);
		return this.CreateCreature(n, t, level);
	}
	
	/// <summary>
	/// Places the creature, turns it by a random multiple of 90 degrees, and starts the turn index
	/// at 0 when no turns ran yet.
	/// </summary>
	public void RegisterCreature(Creature c, Tile t) {
		Helpers.SetActive(c.gameObject, true, true);
		this.SetOnTile(c, t, 2.0f);
		c.transform.position = t.worldPos;
		c.transform.eulerAngles += new Vector3(0, UnityEngine.Random.Range(0, 4) * 90.0f, 0);
		this.creatures.Add(c);
		if (this.currentIndex < 0) {
			this.currentIndex = 0;
		}
	}
	
	/// <summary>
	/// Does nothing for null. The main character's death resets the save and GUI. Each carried item
	/// drops on the creature's tile, or with 20% chance on a random floor neighbour when one
	/// exists.
	/// </summary>
	public void RemoveCreature(Creature c, bool instant) {
		if (c == null) {
			return;
		}
		
		if (c == GameMgr.i.mainCharacter) {
			GUIMgr.i.DieTextPrepare();
			GameSave.Reset();
			GameMgr.i.mainCharacter = null;
			GUIMgr.i.Enable(false);
		}
		
		if (c.inventory != null && c.inventory.items != null) {
			for (int i = c.inventory.items.Count - 1; i >= 0; i--) {
				Tile t = UnityEngine.Random.value < 0.2f ? c.parentTile.GetRandomFloorNeighbour(false) : c.parentTile;
				ItemMgr.i.SetOnTile(c.inventory.items[i], t != null ? t : c.parentTile);
			}
		}

		int index = this.creatures.IndexOf(c);
		this.creatures.Remove(c);
		// With [A,B,C] and B current at index 1, removing B leaves index 0, and the next increment
		// reaches C.
		if (index <= this.currentIndex) {
			this.currentIndex--;
		}

		c.parentTile.creature = null;
		c.parentTile = null;

		// Control is cleared before the save entry is removed.
		c.saveData.isControlledByPlayer = false;
		GameSave.RemoveCreature(c.saveData);
		
		// A non-instant removal plays a death animation and ignores raycasts, then destroys the
		// object after 3 s and the shadow after 0.5 s.
		if (!instant) {
			c.Animate(-3.0f);
			c.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
			Destroy(c.gameObject, 3.0f);
			
			c.HideShadow(0.5f);
			Destroy(c.shadow.gameObject, 0.5f);

			Destroy(c, 0.5f);
		}
		else {
			Destroy(c.gameObject);
			Destroy(c.shadow.gameObject);
		}
	}
	
	/// <summary>
	/// Afterwards the save's creature list holds only the exception's data. The exception is
	/// detached from its card and deactivated so it survives, and index -1 stops turns.
	/// </summary>
	public void DestroyAllCreatures(Creature exception) {
		GameSave.data.creatures.Clear();
		foreach (Creature c in this.creatures) {
			iTween.Stop(c.gameObject);
			if (c != exception) {
				Destroy(c.gameObject);
			}
			else {
				c.transform.parent = null;
				Helpers.SetActive(c.gameObject, false, true);
				GameSave.data.creatures.Add(c.saveData);
			}
		}
		this.creatures.Clear();
		this.HidePath();
		this.UpdateArrows(null);
		this.currentIndex = -1;
	}

	/// <summary>
	/// Clears the old tile's occupancy, links creature and tile both ways, and parents the creature
	/// to the tile's card.
	/// </summary>
	public void SetOnTile(Creature c, Tile t, float seconds) {
		if (c.parentTile != null) {
			c.parentTile.creature = null;
		}
		t.creature = c;
		c.parentTile = t;
		if (t != null && c != null) {
			c.transform.parent = t.parentCard.transform;
			c.UpdateShadow(seconds);
		}
	}
	
	/// <summary>
	/// Always destroys the previous arrows first. New ones appear only for a player creature that
	/// is not walking and stands on a card edge with no neighbouring card on that side.
	/// </summary>
	public void UpdateArrows(Creature c) {
		foreach (KeyValuePair<Collider, int> arrow in arrows) {
			Helpers.DestroyRoot(arrow.Key.transform);
		}
		arrows.Clear();

		if (c == null || !c.saveData.isControlledByPlayer || c.walking) {
			return;
		}
		
		// Side order is y==0, x==max, y==max, x==0; the same index selects neighbours[i] and the
		// rotation i*90.
		bool[] atSide = new bool[]{ c.parentTile.position.y == 0, c.parentTile.position.x == CardMgr.i.cardSize - 1, c.parentTile.position.y == CardMgr.i.cardSize - 1, c.parentTile.position.x == 0 };
		for (int i = 0; i < 4; i++) {
			if (atSide[i] && c.parentTile.parentCard.neighbours[i] == null) {
				// >>> have to instantiate an arrow
				// i direction below
				GameObject go = (GameObject)Instantiate(this.arrowTemplate, c.parentTile.parentCard.transform.position, Quaternion.Euler(0, i * 90, 0));
				Helpers.SetActive(go, true, false);
				go.transform.Translate(Vector3.forward * CardMgr.i.cardSize * 0.75f, Space.Self);
				// things become bigger on larger maps
				go.transform.localScale *= 1.0f + 0.2f * (CardMgr.i.cardSize - 5);
				go.name = "Arrow " + i;
				arrows[go.GetComponentInChildren<Collider>()] = i;
				// <<< have to instantiate an arrow
			}
		}
	}
	
	/// <summary>
	/// Reuses a precomputed result when b was a's stored target. Otherwise it rolls, and if the
	/// roll does no damage it loops: it precomputes b's counter-attack on a, stops when that would
	/// hurt, and otherwise rerolls a's attack. The loop makes at most 52 passes.
	/// </summary>
	private void Attack(Creature a, Creature b) {
		bool hitting = a.nextAttackChance;
		int hitAmount = a.nextAttackAmount;
		
		if (a.nextAttackTarget != b) {
			hitting = SkillCalculations.IsHitting(a, b);
			hitAmount = hitting ? SkillCalculations.HitAmount(a, b, true) : 0;
			if (hitAmount <= 0) {
				int maxCount = 50;
				while (hitAmount <= 0) {
					b.nextAttackChance = SkillCalculations.IsHitting(b, a);
					b.nextAttackAmount = b.nextAttackChance ? SkillCalculations.HitAmount(b, a, false) : 0;
					b.nextAttackTarget = a;
					
					if (b.nextAttackAmount > 0) {
						break;
					}
					hitting = SkillCalculations.IsHitting(a, b);
					hitAmount = hitting ? SkillCalculations.HitAmount(a, b, false) : 0;
					if (0 > maxCount--) {
						break;
					}
				}
			}
		}

		if(!hitting){
			SoundMgr.i.Play_FightMiss(b.transform.position);
		}
		else if(hitting && hitAmount <= 0){
			SoundMgr.i.Play_FightNoDamage(b.transform.position);
		}
		else{
			SoundMgr.i.Play_CreatureHit(b.template.index, b.transform.position);
		}

		// A blow that would drop the target to 0 or below grants experience equal to its level;
		// otherwise the target turns aggressive toward the attacker for FollowingDuration turns.
		if (b.saveData.health - hitAmount <= 0) {
			a.GiveExperience(b.saveData.level);
		}
		else {
			b.aggressiveTarget = a;
			b.aggressiveCounter = SkillCalculations.FollowingDuration(b.skills);
		}
		
		b.ChangeHealth(-hitAmount, !hitting ? "missed" : "not hurt");
		if (a.saveData.isControlledByPlayer) {
			if (b == null || b.saveData.health <= 0) {
				GameSave.data.statsSlainMonsters++;
			}
		}
	}
	
	/// <summary>
	/// Opens the GUI with b's story text, or one of four random filler lines when there is none; b
	/// hops toward the speaker unless it is already jumping.
	/// </summary>
	private void TalkTo(Creature a, Creature b, float seconds) {
		GUIMgr.i.Enable(true);
		GUIMgr.i.currentText = b.saveData.storyIndex < 0 ? string.Empty : CardMgr.i.story.contents[b.saveData.storyIndex].text;
		Helpers.MakeLines(ref GUIMgr.i.currentText);
		if (GUIMgr.i.currentText.Length == 0) {
			switch(UnityEngine.Random.Range(0, 4)) {
			case 0: GUIMgr.i.currentText = b.name + " is in deep thoughts."; break;
			case 1: GUIMgr.i.currentText = b.name + " nods."; break;
			case 2: GUIMgr.i.currentText = b.name + " doesn't say anything."; break;
			case 3: GUIMgr.i.currentText = b.name + " breathes heavily."; break;
			}
		}
		if (b.GetComponent<JumpTo>() == null) {
			if (a.template.flying && a.parentTile.type == TileType.Abyss) {
				JumpTo.Now(b.gameObject, new Vector3(a.parentTile.worldPos.x, CardMgr.i.floorHeight, a.parentTile.worldPos.z), seconds, true);
			}
			else {
				JumpTo.Now(b.gameObject, a.parentTile.worldPos, seconds, true);
			}
		}
	}

	/// <summary>
	/// Called once per turn; it creates the visual while the counter is above 0, removes it at 0 or
	/// below, and always decrements. Poison and Invisible follow the same pattern.
	/// </summary>
	public void MagicShield(Creature c) {
		if (c.saveData.magicShieldCounter <= 0 && c.magicShieldEffect != null) {
			Destroy(c.magicShieldEffect);
			c.magicShieldEffect = null;
		}
		else if (c.saveData.magicShieldCounter > 0 && c.magicShieldEffect == null) {
			c.magicShieldEffect = (GameObject)Instantiate(this.shieldEffect);
			Helpers.SetActive(c.magicShieldEffect, true, false);
			c.magicShieldEffect.transform.position = c.transform.position;
			c.magicShieldEffect.transform.parent = c.transform;
		}
		c.saveData.magicShieldCounter--;
	}

	public void Poison(Creature c) {
		if (c.saveData.poisonCounter <= 0 && c.poisonEffect != null) {
			Destroy(c.poisonEffect);
			c.poisonEffect = null;
		}
		else if (c.saveData.poisonCounter > 0 && c.poisonEffect == null) {
			c.poisonEffect = (GameObject)Instantiate(i.poisonEffect);
			Helpers.SetActive(c.poisonEffect, true, false);
			c.poisonEffect.transform.position = c.transform.position;
			c.poisonEffect.transform.parent = c.transform;
		}
		c.ChangeHealth(-c.saveData.poisonImpact, string.Empty);
		c.saveData.poisonCounter--;
	}

	public void Invisible(Creature c) {
		if (c.saveData.invisibilityCounter <= 0 && c.invisibilityEffect != null) {
			Destroy(c.invisibilityEffect);
			c.invisibilityEffect = null;
		}
		else if (c.saveData.invisibilityCounter > 0 && c.invisibilityEffect == null) {
			c.invisibilityEffect = (GameObject)Instantiate(i.invisibilityEffect);
			Helpers.SetActive(c.invisibilityEffect, true, false);
			c.invisibilityEffect.transform.position = c.transform.position;
			c.invisibilityEffect.transform.parent = c.transform;
		}
		c.saveData.invisibilityCounter--;
	}

	/// <summary>
	/// Only creates visuals for active counters and never decrements them; it is used after
	/// reloading.
	/// </summary>
	public void CreateEffects(Creature c) {
		if (c.saveData.magicShieldCounter > 0 && c.magicShieldEffect == null) {
			c.magicShieldEffect = (GameObject)Instantiate(this.shieldEffect);
			Helpers.SetActive(c.magicShieldEffect, true, false);
			c.magicShieldEffect.transform.position = c.transform.position;
			c.magicShieldEffect.transform.parent = c.transform;
		}
		if (c.saveData.poisonCounter > 0 && c.poisonEffect == null) {
			c.poisonEffect = (GameObject)Instantiate(i.poisonEffect);
			Helpers.SetActive(c.poisonEffect, true, false);
			c.poisonEffect.transform.position = c.transform.position;
			c.poisonEffect.transform.parent = c.transform;
		}
		if (c.saveData.invisibilityCounter > 0 && c.invisibilityEffect == null) {
			c.invisibilityEffect = (GameObject)Instantiate(i.invisibilityEffect);
			Helpers.SetActive(c.invisibilityEffect, true, false);
			c.invisibilityEffect.transform.position = c.transform.position;
			c.invisibilityEffect.transform.parent = c.transform;
		}
	}
	
	/// <summary>
	/// Once the counter reaches 0, the template's startup light values are restored.
	/// </summary>
	public void TorchLight(Creature c) {
		c.saveData.lightCounter--;
		if (c.saveData.lightCounter <= 0) {
			c.SetLight(c.template.lightStart[0], c.template.lightStart[1], 0);
		}
	}

	/// <summary>
	/// Restores the turn index and recreates every saved creature with the reloading flag set;
	/// shadows are updated instantly.
	/// </summary>
	public void ReloadData() {
		this.reloading = true;
		this.currentIndex = GameSave.data.creatureIndex;
		foreach (GameSaveDataCreature cData in GameSave.data.creatures) {
			Creature c = this.ReloadCreature(cData);
			c.UpdateShadow(0);
		}
		this.reloading = false;
	}
	// <<< MANAGEMENT

}
