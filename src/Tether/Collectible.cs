/*
 * Base behaviour for level items that appear, are collected when a ball or paddle enters their
 * trigger, then hide and can come back after a timer. Contacts reach triggerEntered either
 * directly or through child CollectibleTrigger components, and the game delegate decides what
 * collecting means; consumeItem or despawnItem then hides the item and sets the consumed flag that
 * blocks further contacts. A static registry of enabled, mode-valid instances supports bulk
 * respawning and clearing of override items. An override item is a separate GameObject shown in
 * the item's place, with the main sprite hidden, until it is cleared.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

//  a class that makes an item spawn, and be consumed when it is hit

namespace Tether
{
	public class Collectible : LevelItem {

		public enum Type
		{
			ColorSwitch,
			Star,
			PhoenixFireball,
			LaunchNode,
			LaunchBonusTrigger,
			BrickPowerupGrow,
			BrickPowerupShrink,
			BrickPowerupFast,
			BrickPowerupSlow,
			BrickPowerupMultiball,
			BrickPowerupShooter,
			BrickPowerupSpike,
			BrickPowerupSwitch,
			BrickPowerupMagnet,
			BrickPowerupRocket,
			BrickPowerupReset,
			ReboundTriggerEnd,
			SummerSubmarine,
			SummerJellyfish,
			WorldCupPlayerNode,
			WorldCupTargetRange,
		}

		public enum CollectMode {
			Ball,
			Paddle,
			Both
		}

		public enum SpawnMode {
			All,
			EndlessOnly,
			NotEndless
		}

		/// <summary>
		/// Filled in OnEnable only for instances whose isActive is true and emptied in OnDisable,
		/// both skipped while isOverriding is set; being a set, repeat adds do nothing.
		/// </summary>
		public static HashSet<Collectible> ActiveSpawners = new HashSet<Collectible>();
		public static bool isOverriding = false;
		/// <summary>
		/// spawnItem is virtual, so subclasses such as BallisticSpawner apply their own spawn
		/// behaviour here.
		/// </summary>
		public static void respawnAll() {
			foreach (Collectible c in ActiveSpawners) {
				c.spawnItem();
			}
		}
		/// <summary>
		/// Matches the base type field only; typeOverride is not consulted.
		/// </summary>
		public static void respawnAllType(Type which) {
			foreach (Collectible c in ActiveSpawners) {
				if (c.type == which) {
					c.spawnItem();
				}
			}
		}

		public delegate bool CollectiblePredicate(Collectible item);
		/// <summary>
		/// A null predicate clears the override on every registered instance.
		/// </summary>
		public static void clearAllOverrides(CollectiblePredicate predicate = null) {
			foreach (Collectible c in ActiveSpawners) {
				if (predicate == null || predicate(c)) {
					c.clearOverrideItem();
				}
			}
		}

		[Header("Collectible Parameters")]

		public GameObject item;	// item that visually spawns (will be turned off if specified)
		[Tooltip("Emission will stop on collection and resume on reset")]
		public ParticleSystem[] activeParticles;	// item that visually spawns like a starfield effect (will be turned off if specified)
		[Tooltip("A prefab to replace the Item value with. This will spawn when the instance starts and Destroy the existing visible item.")]
		public GameObject itemPrefabReplacement;
		/// <summary>
		/// Keeps the prefab replacement in startInstance from happening more than once per
		/// instance.
		/// </summary>
		private bool itemPrefabSpawned = false;

		public bool resetItemOnSpawn = false;

		public bool autoSpawn = true;

		[Header("How many to award?")]
		public int collectCount = 1;

		private Collider2D mCol;

		public bool setColor;
		public SpriteRenderer[] sprites;
		public SpriteRenderer sprite; 

		public Type type;
		[HideInInspector]public bool overrideType;
		[HideInInspector]public bool blockAutoSpawn;
		[HideInInspector]public Type typeOverride;
		public GameObject itemOverride;
		private SpriteRenderer itemOverrideSprite;

		[Header("Collection effect prefab")]
		public GameObject collectFx;

		public float timeToRespawn = 20;

		/// <summary>
		/// Set by consumeItem and despawnItem, cleared by spawnItem and refreshItem; triggerEntered
		/// ignores contacts while it is set.
		/// </summary>
		private bool consumed = false;

		[Header("Can this be upgraded to a bonus star?")]
		public bool allowBonusUpgrade = true;

		[Header("Respawn after collect")]
		public bool respawnAfterCollect = false;
		/// <summary>
		/// Level-time timestamp at which the pending respawn is due, written by setRespawnTimer.
		/// </summary>
		private float respawnTime;
		private Coroutine respawnRoutine;
		public ICollectibleDelegate gameDelegate;

		[Header("Who can collect?")]
		public CollectMode collectMode = CollectMode.Ball;

		[Header("Flag the level when collected? (Locked = no)")]
		public ProgressModel.LevelStatus levelFlag = ProgressModel.LevelStatus.Locked;

		[Header("Replace with this if already flagged")]
		public GameObject replaceIfCollected;

		[Header("Spawn in endless, levels of both?")]
		public SpawnMode spawnMode = SpawnMode.All;

		[Header("For Switchers - which colors are valid?")]
		public ColorModel.Preset[] colorTypes;

		/// <summary>
		/// Reads the optional "respawnOnCollect" and "respawnTime" keys from the layout entry,
		/// passing the current values in as fallbacks.
		/// </summary>
		public override void updateFromEntry(LevelLayoutLoader.ObstacleEntry entry) {
			if (entry == null) {
				return;
			}

			base.updateFromEntry(entry);

			if (entry.customParams == null) {
				return;
			}

			respawnAfterCollect = Tools.getBool("respawnOnCollect", entry.customParams, respawnAfterCollect);
			timeToRespawn = Tools.getFloat("respawnTime", entry.customParams, timeToRespawn);
		}

		// initialize and activate / deactivate based on the preset game logic
		void OnEnable()
		{
			mTransform = transform;

			// Points every CollectibleTrigger under this object back to it so child colliders
			// report here.
			setupTriggers(gameObject);
			setupDelegate();

			if (item != null) {
				item.Activate();
				consumed = false;
			}

			// Reads Length directly, so activeParticles has to be a non-null array.
			for (int i = 0; i < activeParticles.Length; ++i) {
				if (activeParticles[i] != null) {
					activeParticles[i].Play();
					consumed = false;
				}
			}

			// An instance that fails isActive is not registered, and its item and particles are
			// hidden, unless the item exists and is already inactive.
			if (isActive()) {
				if (!isOverriding)
					ActiveSpawners.Add(this);
			} else if (item == null || item.activeSelf) {
				if (item != null) {
					item.Deactivate();
				}
				for (int i = 0; i < activeParticles.Length; ++i) {
					if (activeParticles[i] != null) {
						activeParticles[i].Stop();
					}
				}
			}
		}

		void OnDisable()
		{
			if (!isOverriding)
				ActiveSpawners.Remove(this);
		}

		protected override void startInstance()
		{
			mCol = GetComponent<Collider2D>();

			// Swaps in the replacement under the same parent with the old local position, scale
			// and active state, then destroys the old item; item must be set for this to run.
			if (!itemPrefabSpawned && itemPrefabReplacement != null) {
				itemPrefabSpawned = true;
				bool wasActive = item.activeSelf;
				GameObject replacement = Instantiate(itemPrefabReplacement);
				Transform trans = replacement.transform;
				trans.SetParent(item.transform.parent, false);
				trans.localPosition = item.transform.localPosition;
				trans.localScale = item.transform.localScale;
				Destroy(item);
				item = replacement;
				item.SetActive(wasActive);
			}

			setupSprites();
			setupDelegate();

			// The else branch calls Deactivate on item, so an instance with autoSpawn off needs
			// one.
			if (autoSpawn) {
				spawnItem();
			} else {
				item.Deactivate();
			}
		}

		/// <summary>
		/// A null transform starts the walk at this object; children are visited depth first before
		/// the node's own Collider2D.
		/// </summary>
		public void enableColliders(bool state, Transform xform = null) {
			if (xform == null) {
				enableColliders(state, transform);
			} else {
				for (int i = 0; i < xform.childCount; ++i) {
					enableColliders(state, xform.GetChild(i));
				}
				Collider2D col = xform.GetComponent<Collider2D>();
				if (col != null) {
					col.enabled = state;
				}
			}
		}

		/// <summary>
		/// Same walk as enableColliders, toggling each SpriteRenderer.
		/// </summary>
		public void enableRenderers(bool state, Transform xform = null) {
			if (xform == null) {
				enableRenderers(state, transform);
			} else {
				for (int i = 0; i < xform.childCount; ++i) {
					enableRenderers(state, xform.GetChild(i));
				}
				SpriteRenderer rend = xform.GetComponent<SpriteRenderer>();
				if (rend != null) {
					rend.enabled = state;
				}
			}
		}

		/// <summary>
		/// Falls back to a SpriteRenderer on this object when none is assigned, and with setColor
		/// resets its colour to white.
		/// </summary>
		protected void setupSprites() {
			// find the sprite if none was provided
			if (sprite == null)
				sprite = GetComponent<SpriteRenderer>();

			// maybe set the color
			if (setColor) {
				if (sprite != null) {
					sprite.color = Colors.white();
				}
			} else {
				// leave the color alone
			}
		}

		/// <summary>
		/// Applies the alpha to the override sprite, the main sprite and each non-null entry in
		/// sprites, keeping their RGB values.
		/// </summary>
		public void setItemAlpha(float alpha) {
			if (itemOverrideSprite != null) {
				itemOverrideSprite.color = Colors.alpha(itemOverrideSprite.color, alpha);
			}

			if (sprite != null) {
				sprite.color = Colors.alpha(sprite.color, alpha);	
			}

			if (sprites != null) {
				foreach(SpriteRenderer s in sprites) {
					if (s != null) {
						s.color = Colors.alpha(s.color, alpha);
					}
				}	
			}
		}

		/// <summary>
		/// The game controller instance is preferred over the test controller; if neither exists,
		/// gameDelegate keeps whatever it held.
		/// </summary>
		protected void setupDelegate()
		{
			if (GameControllerColorSwitch.instance != null)
			{
				gameDelegate = GameControllerColorSwitch.instance;
			}
			else if (TestControllerColorSwitch.instance != null)
			{
				gameDelegate = TestControllerColorSwitch.instance;
			}
		}

		protected void setupTriggers(GameObject parent) {
			CollectibleTrigger[] triggers = parent.GetComponentsInChildren<CollectibleTrigger>();
			if (triggers != null && triggers.Length > 0) {
				foreach (CollectibleTrigger trigger in triggers) {
					trigger.parent = this;
				}
			}
		}

		/// <summary>
		/// False only when spawnMode excludes the current mode: EndlessOnly outside an endless
		/// mode, or NotEndless inside one.
		/// </summary>
		public virtual bool isActive() {
			if ((spawnMode == SpawnMode.EndlessOnly && !GameModeModel.isEndless(AppModel.ActiveMode)) || (spawnMode == SpawnMode.NotEndless && GameModeModel.isEndless(AppModel.ActiveMode))) {
				return false;
			}
			return true;
		}

		public bool isAvailable() {
			return !consumed;
		}

		/// <summary>
		/// An override item that carries its own Collectible makes this one award 0, otherwise
		/// collectCount.
		/// </summary>
		public int getCollectCount() {
			if (itemOverride != null) {
				Collectible override_collectible = itemOverride.GetComponent<Collectible>();
				if (override_collectible != null) {
					return 0;
				}
			}
			return collectCount;
		}

		// make an item disappear without collecting it
		public void despawnItem() {
			consumed = true;
			overrideType = false;

			if (item != null) {
				item.Deactivate();
			}

			for (int i = 0; i < activeParticles.Length; ++i) {
				if (activeParticles[i] != null) {
					activeParticles[i].Stop();
				}
			}

			clearOverrideItem();
		}

		// make an item disappear
		public virtual void consumeItem()
		{
			consumed = true;
			overrideType = false;

			if (item != null) {
				item.Deactivate();
			}

			for (int i = 0; i < activeParticles.Length; ++i) {
				if (activeParticles[i] != null) {
					activeParticles[i].Stop();
				}
			}

			// Each sprite gets its own fade coroutine; spawnItem and refreshItem later put alpha
			// back to 1.
			if (sprites != null) {
				foreach (SpriteRenderer s in sprites) {
					StartCoroutine(Anim.fadeOut(s, 1f, 0f, Anim.Modes.EaseInOut, null));
				}
			}

			clearOverrideItem();
			// Any pending timer is stopped first so that only one respawn coroutine runs at a
			// time.
			if (respawnAfterCollect) {
				cancelRespawn();
				respawnRoutine = StartCoroutine(setRespawnTimer());
			}
		}

		// make an item visible again
		public virtual void refreshItem() {
			consumed = false;

			if (item != null) {
				item.Activate();
			}

			for (int i = 0; i < activeParticles.Length; ++i) {
				if (activeParticles[i] != null) {
					activeParticles[i].Stop();
				}
			}

			if (sprites != null) {
				foreach (SpriteRenderer s in sprites) {
					if (s != null) {
						s.color = Colors.alpha(s.color, 1);
					}
				}
			}

			clearOverrideItem();
			cancelRespawn();
		}

		// make an item visible again
		public virtual void spawnItem(bool animated = false)
		{
			// Particles are started before the null-item check, so collectibles made only of
			// particles still reappear.
			consumed = false;
			cancelRespawn();

			for (int i = 0; i < activeParticles.Length; ++i) {
				if (activeParticles[i] != null) {
					activeParticles[i].Play();
				}
			}

			// no item? bail
			if (item == null)
				return;

			if (sprites != null) {
				foreach (SpriteRenderer s in sprites) {
					if (s != null) {
						s.color = Colors.alpha(s.color, 1);
					}
				}
			}

			// should we be active? if not, bail
			if (!isActive()) {
				// The delegate hears of the spawn even when the mode hides the item.
				if (gameDelegate != null) {
					gameDelegate.itemSpawning(this);
				}

				if (item.activeSelf) {
					item.Deactivate();
				}
				return;
			}

			// else if state has changed
			if (!item.activeSelf)
			{
				item.Activate();

				// Only on an inactive-to-active change: the item is reparented to this object and
				// its local position, rotation and scale are reset.
				if (resetItemOnSpawn)
				{
					Transform xform = item.transform;
					xform.SetParent(transform);
					xform.localPosition = Vector3.zero;
					xform.localEulerAngles = Vector3.zero;
					xform.localScale = Vector3.one;
				}

				if (animated)
				{
					float duration = .7f;
					Anim.Modes animMode = Anim.Modes.Spring;
					// Scales the item from 0 to 1 with a 0.7 duration and a spring curve.
					StartCoroutine(Anim.scale(item.transform, 0, 1, duration, 0, animMode));
				}
			}

			// tell delegate
			if (gameDelegate != null)
			{
				gameDelegate.itemSpawning(this);
			}
		}

		// clear any overrided item
		public void clearOverrideItem() {
			// The override is hidden and detached to the scene root before being forgotten, and
			// the main sprite is enabled again; overrideType is cleared even when there is no
			// override.
			if (itemOverride != null) {

				itemOverride.Deactivate();
				itemOverride.transform.SetParent(null);
				itemOverride = null;
				itemOverrideSprite = null;
				if (sprite != null) {
					sprite.enabled = true;
				}
			}
			overrideType = false;
		}

		public bool setOverrideItem(GameObject newItem, bool forced = false, float overrideItemAlpha = 1f) {
			// if we have an existing hack
			if (itemOverride != null) {
				// Without forced, an existing override wins: the new item is deactivated and false
				// is returned.
				if (forced) { // overwrite
					clearOverrideItem();
				} else { // block this new item
					newItem.Deactivate();
					return false;
				}
			}

			// make the item visible
			newItem.Activate();
			itemOverride = newItem;

			// make the sprite disappear
			if (sprite != null) {
				sprite.enabled = false;
			}

			// activate and parent the actual item
			newItem.transform.SetParent(item.transform.parent, false);
			newItem.transform.localPosition = item.transform.localPosition;
			newItem.transform.localEulerAngles = Vector3.zero;

			// give the new item the best chance to reveal it's sprite
			itemOverrideSprite = newItem.GetComponent<SpriteRenderer>();

			// Uses the first SpriteRenderer found, on the object itself and then among its
			// children, to apply overrideItemAlpha.
			if (itemOverrideSprite == null) {
				itemOverrideSprite = newItem.GetComponentInChildren<SpriteRenderer>();
			}
			if (itemOverrideSprite != null) {
				itemOverrideSprite.color = Colors.alpha(itemOverrideSprite.color, overrideItemAlpha);
			}
			return true;
		}

		/// <summary>
		/// The flag stays set until consumeItem, despawnItem or clearOverrideItem clears it.
		/// </summary>
		public void setOverrideType(Type newType) {
			overrideType = true;
			typeOverride = newType;
		}

		void cancelRespawn()
		{
			if (respawnRoutine != null) {
				StopCoroutine(respawnRoutine);
				respawnRoutine = null;
			}
		}

		/// <summary>
		/// With timeToRespawn 20 at level time 5, respawnTime becomes 25; after the wait it
		/// respawns animated only if the item is still consumed.
		/// </summary>
		IEnumerator setRespawnTimer()
		{
			respawnTime = timeToRespawn + TimeModel.Instance.timeSinceLoad(TimeModel.Channel.Level);
			yield return new WaitForSeconds(timeToRespawn);
			respawnRoutine = null;
			if (respawnTime > 0 && !isAvailable()) {
				spawnItem(true);
			}
		}

		// generic 2D physics collider
		public void OnTriggerEnter2D(Collider2D other)
		{
			// Passes the collider cached in startInstance as the trigger that was hit.
			triggerEntered(other, mCol);
		}

		/// <summary>
		/// For paddles, a component on the touching object is tried first and then one on its
		/// parents; with Both, a ball and a paddle check can each report the same contact.
		/// </summary>
		public virtual void triggerEntered(Collider2D other, Collider2D triggerObj)
		{
			// if not active, bail
			if (consumed)
				return;

			// only collect for balls?
			if (collectMode == CollectMode.Ball || collectMode == CollectMode.Both)
			{
				// inform game delegate of collision
				ColorBall cb = other.gameObject.GetComponent<ColorBall>();
				if (cb != null && gameDelegate != null)
				{
					gameDelegate.collectItem(this, cb, null);
				}
			}
			if (collectMode == CollectMode.Paddle || collectMode == CollectMode.Both)
			{
				ColorPaddle cp = other.gameObject.GetComponent<ColorPaddle>();
				if (cp != null && gameDelegate != null)
				{
					gameDelegate.collectItem(this, null, cp);
				} else {
					cp = other.gameObject.GetComponentInParent<ColorPaddle>();
					if (cp != null && gameDelegate != null)
					{
						gameDelegate.collectItem(this, null, cp);
					}
				}
			}
		}
	}
}
