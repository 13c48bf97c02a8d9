using System.Collections;
using UnityEngine;
using Tether;

/// <summary>
/// The game scene's effects: pooled effect balls and confetti, ball explosions, the continue
/// implosion and effect, level-done fireworks and the star pickup burst. Pooled objects go back
/// to the pool when they deactivate (a DisableFuse on the ball and confetti prefabs does that).
/// </summary>
public class FX : MonoBehaviour {
	private static FX _instance;
	/// <summary>
	/// The scene's FX; found on first use, so callers' Awake may come before this one's.
	/// </summary>
	public static FX instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType<FX>();
			}
			return _instance;
		}
	}

	[Header("Pooled prefabs")]
	public GameObject ballPrefab;
	public GameObject confettiPrefab;
	public GameObject continueEffectPrefab;
	public int warmupBalls = 64;
	public int warmupConfetti = 32;

	[Header("Effects")]
	public BallExplodeEffect explodeEffect;
	public FireworkEffect starEffect;
	public int starBalls = 8;
	public float starBallScale = 0.1f;

	private PrefabPool mPool;
	private PrefabPool pool {
		get {
			if (mPool == null) {
				mPool = new PrefabPool(transform);
			}
			return mPool;
		}
	}

	void Awake() {
		_instance = this;
	}

	void OnDestroy() {
		if (_instance == this) {
			_instance = null;
		}
	}

	private BallExplodeEffect getExplodeEffect() {
		if (explodeEffect == null) {
			explodeEffect = GetComponentInChildren<BallExplodeEffect>();
		}
		return explodeEffect;
	}

	public void warmup() {
		pool.warmup(ballPrefab, warmupBalls);
		pool.warmup(confettiPrefab, warmupConfetti);
	}

	/// <summary>
	/// An active effect ball; randomColors gives it one of the play colours, else white.
	/// </summary>
	public GameObject spawnBall(bool randomColors) {
		GameObject obj = pool.getInstance(ballPrefab);
		Color c = randomColors ? ColorModel.getColor(ColorModel.random()) : Color.white;
		SpriteRenderer sr = obj.GetComponent<SpriteRenderer>();
		if (sr != null) {
			sr.color = c;
		} else {
			MeshRenderer mr = obj.GetComponent<MeshRenderer>();
			if (mr != null) {
				mr.material.color = c;
			}
		}
		return obj;
	}

	/// <summary>
	/// A confetti piece, or a ball when there is no confetti prefab.
	/// </summary>
	public GameObject spawnConfetti() {
		if (confettiPrefab == null) {
			return spawnBall(true);
		}
		return pool.getInstance(confettiPrefab);
	}

	public void spawnBallsOrConfetti(Vector3 pos) {
		if (getExplodeEffect() != null) {
			explodeEffect.spawnBalls(pos, true);
		}
	}

	/// <summary>
	/// Balls fly in from below the view and gather at pos; finishes when they have arrived.
	/// </summary>
	public IEnumerator spawnBallImplosion(Vector3 pos) {
		if (getExplodeEffect() == null) {
			yield break;
		}
		Camera cam = ColorSwitchCamera.instance != null ? ColorSwitchCamera.instance.getCamera() : Camera.main;
		yield return explodeEffect.spawnBallImplosion(pos, cam);
	}

	/// <summary>
	/// big is the explosion that ends the round.
	/// </summary>
	public void spawnBallExplosion(Transform at, bool big) {
		if (getExplodeEffect() != null) {
			explodeEffect.spawnBalls(at.position, big);
		}
	}

	/// <summary>
	/// The effect shown on the ball while a continue waits for the first tap; null without a prefab.
	/// </summary>
	public GameObject spawnContinueEffect(Transform at) {
		if (continueEffectPrefab == null) {
			return null;
		}
		GameObject fx = pool.getInstance(continueEffectPrefab);
		fx.transform.SetParent(at, false);
		fx.transform.localPosition = Vector3.zero;
		return fx;
	}

	public void releaseContinueEffect(GameObject fx) {
		if (fx == null) {
			return;
		}
		fx.transform.SetParent(transform, false);
		fx.Deactivate();
	}

	public void spawnLevelDone(Transform at) {
		if (getExplodeEffect() != null) {
			explodeEffect.spawnFireworks(at.position, Vector3.up);
		}
	}

	/// <summary>
	/// The pickup burst of a star: its collectFx if it has one, else a small burst of balls.
	/// </summary>
	public void spawnStars(Collectible item) {
		Vector3 pos = item.transform.position;
		if (item.collectFx != null) {
			GameObject fx = pool.getInstance(item.collectFx);
			fx.transform.position = pos;
		} else if (starEffect != null) {
			starEffect.play(pos, starBallScale, starBalls);
		}
	}
}
