/*
 * Launch section that, at instance start, caches the obstacles and colliders under obstacleParent,
 * spawns a marker at targetNode, and finds a star and a color switch among its children when none
 * are assigned. beginStarTimer runs a blinking fade on the stars and tells
 * GameModeControllerLaunch about a miss when it ends. consumeObstacle stops that timer, disables
 * the obstacles and fades or shrinks them away, and reset undoes both. All timed work runs as
 * coroutines on this component, so the StopAllCoroutines in stopStarFade also halts collect
 * animations.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelItemLaunch : Tether.LevelItem {
    public GameObject obstacleParent;
    public Transform targetNode;
    public GameObject targetNodePrefab;
    private GameObject targetVisibleNode;

    /// <summary>
    /// When set, startInstance narrows the switch's colorTypes according to endlessForceSwitch.
    /// </summary>
    public bool useEndlessSwitchColor = false;

    public Tether.Collectible collectSwitch;
    public Tether.Collectible collectStar;
    /// <summary>
    /// Takes precedence over collectStar in reset and beginStarTimer. When it has entries, no
    /// search for a single star is made.
    /// </summary>
    public Tether.Collectible[] collectStars;

    public bool scaleOnCollect = false;
    public bool fadeOnCollect = true;

    /// <summary>
    /// Filled only in startInstance. reset and consumeObstacle skip these when they are null.
    /// </summary>
    private Tether.ColorObstacle[] obstacles;
    private Collider2D[] obstacleColliders;

    protected override void startInstance() {
        // obstacleParent must be assigned, because it is dereferenced here.
        obstacles = obstacleParent.GetComponentsInChildren<Tether.ColorObstacle>();
        obstacleColliders = obstacleParent.GetComponentsInChildren<Collider2D>();

        // The null check keeps repeated starts from creating a second marker. Parenting with
        // worldPositionStays false and zeroing the local pose aligns the marker to targetNode.
        if(targetVisibleNode == null && targetNodePrefab != null) {
            targetVisibleNode = Instantiate(targetNodePrefab);
            targetVisibleNode.transform.SetParent(targetNode, false);
            targetVisibleNode.transform.localPosition = Vector3.zero;
            targetVisibleNode.transform.localEulerAngles = Vector3.zero;
        }

        bool needsStar = false;
        if(collectStars == null || collectStars.Length < 1) {
            if(collectStar == null) {
                needsStar = true;
            }
        }
        bool needsSwitch = false;
        if(collectSwitch == null) {
            needsSwitch = true;
        }
        if(needsStar || needsSwitch) {
            // Takes the first Star and the first ColorSwitch in child order, including this
            // object.
            Tether.Collectible[] collects = gameObject.GetComponentsInChildren<Tether.Collectible>();
            if(needsStar) { 
                for(int i = 0; i < collects.Length; ++i) {
                    if(collects[i].type == Tether.Collectible.Type.Star) {
                        collectStar = collects[i];
                        break;
                    }
                }
            }
            if(needsSwitch) {
                for(int i = 0; i < collects.Length; ++i) {
                    if(collects[i].type == Tether.Collectible.Type.ColorSwitch) {
                        collectSwitch = collects[i];
                        break;
                    }
                }
            }
        }

        if(useEndlessSwitchColor && collectSwitch != null) {
            overrideSwitcherSettings();
        }
    }
    private void overrideSwitcherSettings() {
        // A single plain preset gives only that color, Random3 gives the three colors other than
        // Blue, and any other preset gives all four.
        switch(endlessForceSwitch) {
            case ColorModel.Preset.Blue:
                collectSwitch.colorTypes = new ColorModel.Preset[] { ColorModel.Preset.Blue };
                break;
            case ColorModel.Preset.Gold:
                collectSwitch.colorTypes = new ColorModel.Preset[] { ColorModel.Preset.Gold };
                break;
            case ColorModel.Preset.Pink:
                collectSwitch.colorTypes = new ColorModel.Preset[] { ColorModel.Preset.Pink };
                break;
            case ColorModel.Preset.Purple:
                collectSwitch.colorTypes = new ColorModel.Preset[] { ColorModel.Preset.Purple };
                break;
            case ColorModel.Preset.Random3:
                collectSwitch.colorTypes = new ColorModel.Preset[] {
                    ColorModel.Preset.Gold, ColorModel.Preset.Pink, ColorModel.Preset.Purple
                };
                break;
            default:
                collectSwitch.colorTypes = new ColorModel.Preset[] {
                    ColorModel.Preset.Blue, ColorModel.Preset.Gold, ColorModel.Preset.Pink, ColorModel.Preset.Purple
                };
                break;
        }
    }

    public override Vector3 getPositionEnd(Vector3 layoutDir) {
        return mTransform.position + mTransform.up * size;
    }
    public override Vector3 getPositionStart(Vector3 layoutDir) {
        return mTransform.position;
    }

    /// <summary>
    /// Restores enabled scripts and colliders, active state, unit scale and full alpha. The star
    /// fade is stopped and star alpha restored only when some star is assigned.
    /// </summary>
    public override void reset() {
        base.reset();
        if(obstacles != null) {
            for(int i = 0; i < obstacles.Length; ++i) {
                obstacles[i].enabled = true;
            }
        }
        if(obstacleColliders != null) {
            for(int i = 0; i < obstacleColliders.Length; ++i) {
                obstacleColliders[i].enabled = true;
            }
        }
        if(obstacleParent != null) {
            obstacleParent.Activate();
            obstacleParent.transform.localScale = Vector3.one;
            setAlpha(1f);
        }
        if(collectStars != null && collectStars.Length > 0) {
            stopStarFade();
            for(int i = 0; i < collectStars.Length; ++i) {
                collectStars[i].setItemAlpha(1f);
            }
        } else if(collectStar != null) {
            stopStarFade();
            collectStar.setItemAlpha(1f);
        }
    }

    /// <summary>
    /// With a star argument, it stops only when that star is collectStar. Stopping affects every
    /// coroutine on this component, including consumeObstacle animations.
    /// </summary>
    public void stopStarFade(Tether.Collectible star = null) {
        if(star != null && star != collectStar) {
            return;
        }
        StopAllCoroutines();
    }
    /// <summary>
    /// Any running sequence is stopped before a new one starts, so only one star timer runs at a
    /// time.
    /// </summary>
    public void beginStarTimer() {
        if(collectStars != null && collectStars.Length > 0) {
            stopStarFade();
            StartCoroutine(updateStarFadeList());
        } else if(collectStar != null) {
            stopStarFade();
            StartCoroutine(updateStarFadeSeq(collectStar));
        }
    }
    /// <summary>
    /// Resets every star to full alpha, then runs each star's sequence to completion in turn,
    /// passing its index. Each sequence ends with starMissed, so the game mode receives one call
    /// per star.
    /// </summary>
    private IEnumerator updateStarFadeList() {
        int len = collectStars.Length;
        for(int i = 0; i < len; ++i) {
            collectStars[i].setItemAlpha(1f);
        }
        for(int starIndex = 0; starIndex < len; ++starIndex) {
            Tether.Collectible col = collectStars[starIndex];
            yield return updateStarFadeSeq(col, starIndex);
        }
    }
    /// <summary>
    /// seqNumber selects the first step, min(6, 3 × seqNumber): sequence 0 runs 9 blinks, sequence
    /// 1 runs 6, and later sequences run 3. Only the first blink waits 0.666 s. Blink length lerps
    /// from 0.3 toward 0.1 as i/8, eased, rises.
    /// </summary>
    private IEnumerator updateStarFadeSeq(Tether.Collectible col, int seqNumber = 0) {
        float animTimeMax = 0.3f;
        float animTimeMin = 0.1f;
        float delayTime = 0.666f;
        int remain = 3;
        int timeBlock = Mathf.Min(2,seqNumber);
        int startIndex = Mathf.Min(6, seqNumber * 3);
        for(int i = startIndex; i < 9; ++i) {
            float cyclePct = Tether.Anim.getPct(i,8f, Tether.Anim.Modes.EaseInOut);
            float animTime = Mathf.Lerp(animTimeMax, animTimeMin, cyclePct);
            float alphaMin = 0f;
            yield return new WaitForSeconds(delayTime);
            delayTime = 0f;
            yield return Tether.Anim.interp(animTime, 0f, Tether.Anim.Modes.Linear, (float pct) => {
                float lAlpha;
                // The value passed to getPct shrinks to zero at the midpoint and grows after it,
                // so each blink dips the star toward alphaMin halfway through and returns toward
                // full alpha.
                if(pct < 0.5f) {
                    lAlpha = Tether.Anim.getPct(0.5f - pct, 0.5f, Tether.Anim.Modes.EaseIn);
                } else {
                    lAlpha = Tether.Anim.getPct(pct - 0.5f, 0.5f, Tether.Anim.Modes.EaseOut);
                }
                col.setItemAlpha(Mathf.Lerp(alphaMin, 1f, lAlpha));
            });
            remain--;
            if(remain <= 0) {
                remain = 3;
                timeBlock++;
            }
        }
        float finalDelay = 0.2f;
        // A 0.2 s pause after the last blink before the miss is reported.
        yield return new WaitForSeconds(finalDelay);
        GameModeControllerLaunch.Instance.starMissed(this, col);
    }

    /// <summary>
    /// Scripts and colliders are disabled at once so further contacts stop, then the visuals
    /// animate over 0.333 s and obstacleParent is deactivated when done. With neither flag set, the
    /// obstacle stays visible but inert.
    /// </summary>
    public void consumeObstacle() {
        stopStarFade();
        if(obstacles != null) {
            for(int i = 0; i < obstacles.Length; ++i) {
                obstacles[i].enabled = false;
            }
        }
        if(obstacleColliders != null) {
            for(int i = 0; i < obstacleColliders.Length; ++i) {
                obstacleColliders[i].enabled = false;
            }
        }

        if(fadeOnCollect) {
            if(scaleOnCollect) {
                StartCoroutine(Tether.Anim.interp(0.333f, 0f, Tether.Anim.Modes.EaseIn, (float pct) => {
                    setAlpha(1f - pct);
                    obstacleParent.transform.localScale = Vector3.one * (1f - pct);
                }, null, () => {
                    obstacleParent.Deactivate();
                }));
            } else {
                StartCoroutine(Tether.Anim.interp(0.333f, 0f, Tether.Anim.Modes.EaseIn, (float pct) => {
                    setAlpha(1f - pct);
                }, null, () => {
                    obstacleParent.Deactivate();
                }));
            }
        } else {
            if(scaleOnCollect) {
                StartCoroutine(Tether.Anim.scale(obstacleParent.transform, 1f, 0f, 0.333f, 0f, Tether.Anim.Modes.EaseIn, () => {
                    obstacleParent.Deactivate();
                }));
            }
        }
    }

    void OnDrawGizmosSelected() {
        Gizmos.color = Color.HSVToRGB(getVerticalHue(), 1, 1);
        Gizmos.color = Colors.alpha(Gizmos.color, gizmoAlphaSolid);
        // These boxes are 20 wide and drawn in world space, so they do not rotate with the item.
        Gizmos.DrawCube(transform.position + Vector3.up * size * 0.5f, new Vector3(20f, size, 1f));
    }
    void OnDrawGizmos() {
        Gizmos.color = Color.HSVToRGB(getVerticalHue(), 0.8f, 0.8f);
        Gizmos.color = Colors.alpha(Gizmos.color, gizmoAlphaWire);
        Gizmos.DrawWireCube(transform.position + Vector3.up * size * 0.5f, new Vector3(20f, size, 1f));
    }
}
