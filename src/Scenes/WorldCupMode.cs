using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Tether;

/// <summary>
/// The WorldCup (goal) mode controller of the game scene. The ball is passed up the pitch from
/// player to player and finally into the goal: sections are chained by LevelLayoutDelegateLaunch,
/// each player has a node at its target point that stops and keeps a ball rolling over it, boost
/// pads speed the ball up, teleports move it along, and a loose block can be pushed into the goal.
/// Both control modes use the drag input: tap-hold (press to stop the aim sweep, hold to pick the
/// power, release to shoot) and drag (slingshot). The level's start item picks the control mode.
/// </summary>
public static partial class SceneBuilders {
	static partial void AddWorldCupMode(Transform parent, List<GameModeController> modes) {
		GameModeControllerWorldCup mode = NewModeController<GameModeControllerWorldCup>(parent, "WorldCupMode", AppModel.Mode.WorldCup);
		// Both control modes read press, hold and release, which only the drag input reports.
		mode.inputStyle = GameModeController.InputControlStyle.Drag;
		mode.obstacleCatalogPrefabs = new GameObject[] { WorldCupCatalogPrefab() };
		mode.levelTitlePrefab = LevelTitlePrefab();
		GameObject canvas = GameObject.Find("GameCanvas");
		mode.UIParent = canvas != null ? canvas.transform : null;
		mode.audioModel = mode.gameObject.AddComponent<ModeAudioModelWorldCup>();
		mode.audioModel.ballHitSpeedupTrigger = Sound(mode.transform, "BallHitSpeedup");
		mode.audioModel.ballTeleported = Sound(mode.transform, "BallTeleported");
		mode.modeTutorialPrefab = WorldCupTutorialPrefab();
		mode.aimLinePrefab = AimLinePrefab();
		// The aim line stays 1 unit long while the aim sweeps, so the direction can be seen.
		mode.aimFXMinMax = new Vector2(1f, 3f);
		// Reaching a player is the progress that earns a continue; stars are not needed.
		mode.levelContinueMinScore = 0f;
		mode.levelContinueScoreTarget = 20f;
		ModeLevels(mode, AppModel.Mode.WorldCup, "worldcup-easy-", "worldcup-easy-", "worldcup-easy-", "worldcup-easy-");
		modes.Add(mode);
	}

	/// <summary>Starts (one per control mode), players, pads, teleport, the loose block and the goal.</summary>
	static GameObject WorldCupCatalogPrefab() {
		return GamePrefab("WorldCupCatalog", () => {
			ObstacleCatalog catalog = CatalogPrefab("WorldCupCatalog");
			catalog.obstacles = new CatalogEntry[] {
				Entry("Player", WorldCupPlayerPrefab()),
				Entry("BoostPad", BoostPadPrefab()),
				Entry("Teleport", TeleportPrefab()),
				Entry("PushBlock", PushBlockPrefab()),
				Entry("KickOff", KickOffPrefab("KickOff", GameModeControllerWorldCup.ControlMode.TapHold, false)),
				Entry("KickOffDrag", KickOffPrefab("KickOffDrag", GameModeControllerWorldCup.ControlMode.Drag, false)),
				Entry("KickOffSticky", KickOffPrefab("KickOffSticky", GameModeControllerWorldCup.ControlMode.TapHold, true)),
			};
			catalog.startPrefab = KickOffPrefab("KickOff", GameModeControllerWorldCup.ControlMode.TapHold, false);
			catalog.endPrefab = GoalPrefab();
			return catalog.gameObject;
		});
	}

	/// <summary>
	/// A start item: the ball rests on its centre; it gives the level's control mode and whether
	/// the ball sticks to obstacles of its colour.
	/// </summary>
	static GameObject KickOffPrefab(string name, GameModeControllerWorldCup.ControlMode control, bool sticky) {
		return GamePrefab("WorldCup/" + name, () => {
			LevelItemStartWorldCup item = ItemPrefab<LevelItemStartWorldCup>(name, 2f);
			item.isSafe = true;
			item.endlessCanReverse = false;
			item.endlessAvailable = false;
			item.controlMode = control;
			item.stickToObstacles = sticky;
			item.titleOffset = new Vector3(0, -1.5f, 0);
			item.titleParent = SpriteChild(item.transform, "Title", item.titleOffset);
			return item.gameObject;
		});
	}

	/// <summary>
	/// A player: the section runs 6 units up from its pivot; its node 5 units up is the target.
	/// A ball rolling over the node stops there and the player counts as reached.
	/// </summary>
	static GameObject WorldCupPlayerPrefab() {
		return GamePrefab("WorldCup/Player", () => {
			LevelItemWorldCup player = ItemPrefab<LevelItemWorldCup>("Player", 6f);
			player.endlessCanReverse = false;
			GameObject node = Child(player.transform, "Node", new Vector3(0, 5f, 0));
			node.layer = LayerModel.ObstaclesLayer;
			player.targetNode = node.transform;
			CollectibleOn<Collectible>(node, "Node", Collectible.Type.WorldCupPlayerNode, 0f);
			AddTriggerCircle(node, 0.6f);
			player.unusedMarker = SpriteChild(player.transform, "Unused", new Vector3(0, 5.8f, 0));
			return player.gameObject;
		});
	}

	/// <summary>A pad across the pitch in the middle of a 3 unit section; it boosts every time.</summary>
	static GameObject BoostPadPrefab() {
		return GamePrefab("WorldCup/BoostPad", () => {
			LevelItem item = ItemPrefab<LevelItem>("BoostPad", 3f);
			item.endlessCanReverse = false;
			GameObject pad = SpriteChild(item.transform, "Pad", Vector3.zero);
			AddTriggerBox(pad, new Vector2(2f, 1f));
			pad.AddComponent<TriggerBoostPower>();
			return item.gameObject;
		});
	}

	/// <summary>An 8 unit section: a ball entering near its start comes out near its end.</summary>
	static GameObject TeleportPrefab() {
		return GamePrefab("WorldCup/Teleport", () => {
			LevelItem item = ItemPrefab<LevelItem>("Teleport", 8f);
			item.endlessCanReverse = false;
			GameObject entry = SpriteChild(item.transform, "Entry", new Vector3(0, -3f, 0));
			AddTriggerCircle(entry, 0.5f);
			TriggerTeleport teleport = entry.AddComponent<TriggerTeleport>();
			teleport.destination = SpriteChild(item.transform, "Exit", new Vector3(0, 3f, 0)).transform;
			return item.gameObject;
		});
	}

	/// <summary>A loose block in a 2 unit section; the ball knocks it along.</summary>
	static GameObject PushBlockPrefab() {
		return GamePrefab("WorldCup/PushBlock", () => {
			LevelItem item = ItemPrefab<LevelItem>("PushBlock", 2f);
			item.endlessCanReverse = false;
			GameObject block = SpriteChild(item.transform, "Block", new Vector3(0, 0.5f, 0));
			Rigidbody2D body = block.AddComponent<Rigidbody2D>();
			body.gravityScale = 0f;
			body.drag = 1f;
			body.mass = 1f;
			CircleCollider2D col = block.AddComponent<CircleCollider2D>();
			col.radius = 0.4f;
			col.sharedMaterial = new PhysicsMaterial2D { bounciness = 0.5f };
			block.AddComponent<PhysicalObstacle>();
			return item.gameObject;
		});
	}

	/// <summary>The goal ending the level: the ball or a pushed block entering its mouth scores.</summary>
	static GameObject GoalPrefab() {
		return GamePrefab("WorldCup/Goal", () => EndItem<TriggerScoreGoal>("Goal", "Mouth", new Vector2(3f, 1f)).gameObject);
	}

	/// <summary>The line from the ball along the aim.</summary>
	static GameObject AimLinePrefab() {
		return GamePrefab("WorldCup/AimLine", () => {
			GameObject go = EngineLoop.NewPrefab("AimLine");
			go.AddComponent<LineRenderer>().positionCount = 2;
			return go;
		});
	}

	/// <summary>
	/// The first-time help: a dialog over the game; closing it marks the mode as seen, so it does
	/// not come back.
	/// </summary>
	static GameObject WorldCupTutorialPrefab() {
		return GamePrefab("WorldCup/Tutorial", () => {
			GameObject go = EngineLoop.NewPrefab("WorldCupTutorial", typeof(RectTransform));
			Image shade = go.AddComponent<Image>();
			shade.color = new Color(0, 0, 0, 0.8f);
			((RectTransform)go.transform).sizeDelta = new Vector2(1080, 1920);
			go.AddComponent<CanvasGroup>();
			AlertDialog dialog = go.AddComponent<AlertDialog>();
			dialog.dialogTransform = UiKit.Panel(go.transform, "Panel", 0, 0, 900, 1100).transform;
			UiKit.Button(dialog.dialogTransform, "CloseTutorial", 0, -400, () => {
				MasterAudioModel.playButtonTap();
				SettingsModel.markCheckpoint(AppModel.Mode.WorldCup);
				dialog.hide();
			});
			return go;
		});
	}
}
