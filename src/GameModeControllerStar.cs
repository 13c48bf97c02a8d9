/*
 * Runs the star mode: a pool of warmed-up prefabs, a starry background that follows the camera,
 * and an endless star schedule handed to the composition delegate. Title views show an active or a
 * collected big-star icon depending on the level and saved progress. As each star spawns, one
 * whose progress flag is already set is hidden and a pooled replacement is shown in its place. On
 * secret difficulty, the first stars spawned in a run are replaced in the same way, up to the
 * stored count. collectItem raises that stored count. Replacement happens only after beginGame,
 * because activate turns it off.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Tether;

[Serializable]
public class EndlessStarScheduleEntry
{
    public int starModulus = 0;
    public GameObject prefab;
    /// <summary>
    /// Number of times canSpawn returns true after each refresh.
    /// </summary>
    public int repeats = 0;

    private int remaining;

    private EndlessStarScheduleEntry()
    {
        // Until refresh runs, canSpawn returns false.
        remaining = 0;
    }

    public void refresh()
    {
        remaining = repeats;
    }

    /// <summary>
    /// Spends one unit of the budget per true result. For example, with repeats 2, the calls after
    /// a refresh return true, true, false.
    /// </summary>
    public bool canSpawn()
    {
        if (remaining > 0)
        {
            remaining--;
            return true;
        }
        return false;
    }
}

public class GameModeControllerStar : GameModeController
{
    [Header("Audio")]
    // Audio:
    public ModeAudioModelStar audioModel;

    /// <summary>
    /// Created in activate. itemSpawning takes replacement stars from it, so activate must run
    /// before any replacement.
    /// </summary>
    private PrefabPool prefabPool;
    public GameObject[] prefabsToWarmup;

    // Star-chaser background control
    public GameObject starBackground;

    public GameObject replaceSecretLevelStars;
    /// <summary>
    /// Secret-level stars seen by suppressSecretLevelStar since the last activate, reset or
    /// beginGame.
    /// </summary>
    int starsChecked;
    /// <summary>
    /// False after activate and true from beginGame. reset leaves it unchanged.
    /// </summary>
    bool enableReplacement = false;

    [Header("Star Endless Tuning")]
    public EndlessStarScheduleEntry[] endlessStarSchedule;

    public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam)
    {
        base.activate(newDel, cam);
        warmupPrefabs();

        setupBackground();

        starsChecked = 0;
        enableReplacement = false;
    }

    private void setupBackground()
    {
        // With no prefab assigned, no background is created.
        if (starBackground == null)
            return;

        // Spawn starry background as child of main camera
        GameObject newBackground = UnityEngine.Object.Instantiate(starBackground);

        if (newBackground != null)
        {
            GameObject mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
            if(mainCamera != null)
            {
                // Parenting under the camera makes the background move with the view. Without a
                // main camera, the copy stays unparented.
                newBackground.transform.SetParent(mainCamera.transform);
            }
            else
            {
                Debug.LogError("No main camera? D:");
            }
        }
        else
        {
            Debug.LogWarning("No star background in star mode?");
        }
    }

    public override void setupCompositionDelegate()
    {
        LevelCompositionDelegateStar cp = new LevelCompositionDelegateStar();
        cp.setSchedule(endlessStarSchedule);
        compositionDelegate = cp;
    }

    private void warmupPrefabs()
    {
        prefabPool = new Tether.PrefabPool(transform);

        foreach (GameObject pp in prefabsToWarmup)
        {
            // Four instances of each listed prefab are created up front.
            prefabPool.warmup(pp, 4);
        }
    }

    public override bool tapStart(Vector2 inputPos)
    {
        if (base.tapStart(inputPos))
        {
            // Generic tap sound:
            audioModel.Play(audioModel.tapBall);
            return true;
        }
        return false;
    }

    private bool isBigStarLevel()
    {
        int level = AppModel.ActiveLevel;
        // For example, level 7 gives 3 and is a big-star level, while level 5 gives 1 and is not.
        int modu = level % 4;
        return (modu == 3);
    }

    private bool hasCollectedBigStar()
    {
        ProgressModel progress = ProgressModel.Instance;
        return progress.getLevelFlag(AppModel.ActiveMode, AppModel.ActiveDifficulty, AppModel.ActiveLevel, ProgressModel.LevelStatus.Star);
    }

    public override void updateModeTitles()
    {
        base.updateModeTitles();

        ModeTitleView[] titleViews = new ModeTitleView[] { modeTitleStart, modeTitleEnd };
        var activeStars = new List<GameObject>();
        var collectedStars = new List<GameObject>();
        foreach (ModeTitleView mtv in titleViews)
        {
            // Either title view may be unassigned and is skipped.
            if (mtv == null)
                continue;

            var actA = mtv.transform.Find("Canvas/stars-active");
            if(actA != null)
            {
                activeStars.Add(actA.gameObject);
            }
            else
            {
                Debug.LogWarning("Can't find stars-active under modeTitleStart");
            }

            var colA = mtv.transform.Find("Canvas/stars-collected");
            if(colA != null)
            {
                collectedStars.Add(colA.gameObject);
            }
            else
            {
                Debug.LogWarning("Can't find stars-collected under modeTitleStart");
            }
        }

        // A big-star level shows the active icon until its star is collected, then the collected one:
        bool activeActive = isBigStarLevel() && !hasCollectedBigStar();
        // On other levels, both icon sets are hidden.
        bool collectedActive = isBigStarLevel() && hasCollectedBigStar();

        foreach (var curA in activeStars)
        {
            curA.SetActive(activeActive);
        }

        foreach (var curC in collectedStars)
        {
            curC.SetActive(collectedActive);
        }
    }

    public override void reset()
    {
        base.reset();

        starsChecked = 0;
    }

    public override void beginGame()
    {
        base.beginGame();

        starsChecked = 0;
        enableReplacement = true;
    }

    public override bool collectItem(GameSessionColorSwitch game, Collectible item, ColorBall withBall, ColorPaddle withPaddle)
    {
        // Check for secret level: star counting.
        if (AppModel.ActiveDifficulty == GameModeModel.LevelDifficulty.Secret)
        {
            // Only stars with collectCount 1 are counted. itemSpawning sets this for normal stars
            // and sets 0 on replaced end-goal stars, so those replaced stars add nothing.
            if (item.type == Collectible.Type.Star && item.collectCount == 1)
            {
                // Count the star!
                int curCount = ProgressModel.Instance.getCookieCount(AppModel.ActiveMode);
                // The stored count grows by one per collected star, for example from 2 to 3.
                ProgressModel.Instance.setCookieCount(AppModel.ActiveMode, curCount + 1);
            }
        }

        // Every item is accepted.
        return true;
    }

    private GameObject replaceThis(Collectible item)
    {
        // Items flagged Locked are never replaced.
        if(item.levelFlag != ProgressModel.LevelStatus.Locked)
        {
            if (ProgressModel.Instance.getLevelFlag(AppModel.ActiveMode, AppModel.ActiveDifficulty, AppModel.ActiveLevel, item.levelFlag))
            {
                // This item is already collected.  Replace if we can:
                if(item.replaceIfCollected != null)
                {
                    return item.replaceIfCollected;
                }
            }
        }
        // Null means the star spawns normally.
        return null;
    }

    private bool suppressSecretLevelStar(Collectible item)
    {
        // Special case for secret level counting:
        if ((AppModel.ActiveDifficulty == GameModeModel.LevelDifficulty.Secret) &&
            (item.type == Collectible.Type.Star) &&
            (item.collectCount == 1))
        {
            // Does this star exceed the already-collected count?
            starsChecked++;
            // For example, with 2 already collected, the first and second secret stars spawned
            // return true and are replaced. The third returns false and spawns normally.
            int alreadyCollected = ProgressModel.Instance.getCookieCount(AppModel.ActiveMode);

            if (starsChecked <= alreadyCollected)
            {
                return true;
            }
        }
        return false;
    }

    public override void itemSpawning(GameSessionColorSwitch game, Collectible item)
    {
        if (item.type != Collectible.Type.Star)
        {
            return;
        }

        // Endless: all stars get collected, no replacement.
        if (GameModeModel.isEndless(AppModel.ActiveMode))
        {
            // Endless mode never replaces stars.
            return;
        }

        // Check if replacement needed:
        GameObject replaceWith = null;
        if (enableReplacement)
        {
            replaceWith = replaceThis(item);
            if (replaceWith == null)
            {
                // The secret-level count runs only for stars that weren't already replaced by
                // their collected flag.
                if (suppressSecretLevelStar(item))
                {
                    replaceWith = replaceSecretLevelStars;
                }
            }
        }

        if (replaceWith != null)
        {
            // Item must be overridden - otherwise, we'd end up despawning it right away:
            Collectible.isOverriding = true;

            // Disable actual colliders? (NO for flappy bird kind of ones.)
            if (item.GetComponentInChildren<TriggerEndGoal>() == null)
            {
                // Items with no end-goal trigger stop colliding.
                item.enableColliders(false);
            }
            else
            {
                // End-goal items keep their colliders but get collectCount 0, so collectItem won't
                // count them.
                item.enableColliders(true);
                item.collectCount = 0;
            }

            item.enableRenderers(false);
            
            // Spawn previously-collected star:
            GameObject newStar = prefabPool.getInstance(replaceWith);

            // It should disappear when collected normally:
            item.setOverrideItem(newStar, true, 0.25f);
            // Need the new item to display correctly:
            Collectible nsc = newStar.GetComponent<Collectible>();

            nsc.enableRenderers(true);

            // Reset this flag after overriding:
            Collectible.isOverriding = false;
        }
        else
        {
            // Normal star spawn:
            if (item.collectCount == 0)
            {
                // A star left at 0 by an earlier replacement becomes countable again.
                item.collectCount = 1;
            }
            // Need to restore this in case the referenced star was
            // previously overridden (ala never-spawned items being deactivated).
            item.enableColliders(true);
            // Restores colliders and renderers that an earlier replacement may have turned off.
            item.enableRenderers(true);
        }
    }
}
