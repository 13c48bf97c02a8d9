/*
 * Drives the end-of-game summary screen for both level play and endless play. showLevel and
 * showEndless store the game delegate and fill their own label group. Both count the star label up
 * from the balance before this game's winnings to the current balance and show the reward button
 * when a rewarded video is available. They may then start an interstitial video. A single
 * interactable flag gates every button handler: each handler clears it before calling the
 * delegate, and the ad and reward-video callbacks set it back to true.
 */
using System;
using Tether;
using UnityEngine;
using UnityEngine.UI;

public class GameSummaryViewColorSwitch : MonoBehaviour {
    public IGameControllerDelegate gameDelegate;
    public SummaryAudioModel audioModel;

    // shared
    public GameObject background;
    public GameObject modeParent;
    public Image modeNameBanner;
    public Text didWinLabel;
    public Text levelLabel;
    public Text modeLabel;
    public Color colorWin;
    public Color colorLose;

    public float starCountUpDelay = 0.5f;
    public float starCountUpPerStar = 0.1f;
    public float starCountUpTimeMax = 1.5f;

    // endless 
    public GameObject endlessParent;
    public Text scoreLabel;
    public Text highScoreLabel;
    public Text starLabel;

    public GameObject retryBtn;
    public GameObject nextBtn;
    public GameObject rewardBtn;
    public GameObject starSpriteBase;

    public AnimAutoScale rewardScaler;
    public float rewardAnimTime = 1f;
    public Anim.Modes rewardAnimMode = Anim.Modes.Spring;

    bool interactable;



    void setLevelLabels(int starsWon, bool didWin) {
        modeParent.Activate();
        endlessParent.Deactivate();

        int curBalance = Inventory.Instance.getCurrency(Inventory.Currency.Stars);
        // Subtracting the winnings gives the balance from before this game, which is where the
        // count-up starts; e.g. 120 stars with 20 won counts from 100 to 120.
        int starRemainderFromWin = curBalance - starsWon;
        animateStarLabel(starRemainderFromWin, curBalance);
        starLabel.text = Formatter.commaSep(starRemainderFromWin);

        // The level index is shown one-based, so index 4 becomes 5 before padLeft is given a width
        // of 3.
        levelLabel.text = Formatter.padLeft(AppModel.ActiveDisplayLevel + 1, 3);
        modeLabel.text = AppModel.ModeName(AppModel.ActiveMode);

        if (didWin) {
            retryBtn.Deactivate();
            nextBtn.Activate();

            modeNameBanner.color = colorWin;

            didWinLabel.text = "COMPLETED";
        }
        else {
            retryBtn.Activate();
            nextBtn.Deactivate();

            modeNameBanner.color = colorLose;

            didWinLabel.text = "FAILED";
        }

        if (AdModel.Instance.canShowRewardedVideo()) {
            showRewardBtn(true);
        }
        else {
            rewardBtn.Deactivate();
        }
    }

    void animateStarLabel(int start, int end) {
        float startf = start;
        float endf = end;
        // The duration grows with the stars gained but is capped. At 0.1 s per star, 10 stars take
        // 1 s, while 40 stars would take 4 s and are held to the 1.5 s maximum.
        float time = Mathf.Min(starCountUpTimeMax, (endf - startf) * starCountUpPerStar);
        StartCoroutine(Anim.interp(time, starCountUpDelay, Anim.Modes.Linear, (pct) => {
            float lerpf = Mathf.Lerp(startf, endf, pct);
            starLabel.text = Formatter.commaSep(Mathf.RoundToInt(lerpf));
        }, null, () => {
            // The completion callback writes the exact end value, so the label settles on the real
            // balance whatever the last interpolated step was.
            starLabel.text = Formatter.commaSep(end);
        }));
    }

    public void showLevel(IGameControllerDelegate gameDel, int starsWon, bool didWin) {
        gameDelegate = gameDel;

        setLevelLabels(starsWon, didWin);
        background.GetComponent<CanvasGroup>().alpha = 1;
        // Input is enabled now only if no interstitial started; otherwise the video's callback
        // enables it. A flag that is already true stays true.
        interactable = !checkAndShowAds() || interactable;
    }

    void setEndlessLabels(int starsWon, int score, int highScore) {
        modeParent.Deactivate();
        endlessParent.Activate();

        int curBalance = Inventory.Instance.getCurrency(Inventory.Currency.Stars);
        int starRemainderFromWin = curBalance - starsWon;
        animateStarLabel(starRemainderFromWin, curBalance);
        starLabel.text = Formatter.commaSep(starRemainderFromWin);

        scoreLabel.text = Formatter.commaSep(score);
        highScoreLabel.text = Formatter.commaSep(highScore);

        if (AdModel.Instance.canShowRewardedVideo()) {
            showRewardBtn(true);
        }
        else {
            rewardBtn.Deactivate();
        }
    }

    public void showEndless(IGameControllerDelegate gameDel, int starsWon, int finalScore, int highScore) {
        gameDelegate = gameDel;
        setEndlessLabels(starsWon, finalScore, highScore);
        background.GetComponent<CanvasGroup>().alpha = 1;
        interactable = !checkAndShowAds() || interactable;
    }

    /// <summary>
    /// Returns true only when it starts a video. On that path the banner is disabled, and the
    /// blocker is hidden only from the callback. The other path hides the blocker at once and loads
    /// a video when loadRewardVideo returns true.
    /// </summary>
    bool checkAndShowAds() {
        if (AdModel.Instance.shouldShowVideo()) {
            AdBannerController.disableBanner();
            // The callback ignores success, so input, the blocker, the preload and the banner are
            // restored whether the video played or not.
            AdModel.Instance.showVideo("GameOver", delegate(bool success) {
                this.interactable = true;
                TransitionView.HideBlocker();
                AdModel.Instance.loadVideo();
                AdBannerController.enableBanner();
            });
            return true;
        }
        else {
            if (AdModel.Instance.loadRewardVideo()) {
                AdModel.Instance.loadVideo();
            }
            TransitionView.HideBlocker();
            return false;
        }
    }

    public void hide(bool animated) {
        if (animated) {
            StartCoroutine(Anim.fadeOut(background, 0.3f, 0f, Anim.Modes.EaseInOut, delegate () {
                this.gameObject.Deactivate();
            }));
        }
        else {
            // The immediate path stops every coroutine on this component, including a running star
            // count-up or button scale, before it deactivates.
            StopAllCoroutines();
            this.gameObject.Deactivate();
        }
    }

    public void saveGame() {
        if (interactable) {
            hide(true);
            interactable = false;
            if (gameDelegate != null) {
                gameDelegate.saveGame();
            }
        }
    }

    public void newGame() {
        if (interactable) {
            interactable = false;
            if (gameDelegate != null) {
                gameDelegate.newGame();
            }
        }
    }

    public void newSolvableGame() {
        if (interactable) {
            hide(true);
            interactable = false;
            if (gameDelegate != null) {
                gameDelegate.newSolvableGame();
            }
        }
    }

    public void exitGame(bool returnToLevels) {
        if (interactable) {
            hide(true);
            interactable = false;
            if (gameDelegate != null) {
                gameDelegate.exitGame(returnToLevels);
            }
        }
    }

    public void restartGame() {
        if (interactable) {
            hide(true);
            interactable = false;
            if (gameDelegate != null) {
                gameDelegate.restartGame();
            }
        }
    }

    public void watchRewardVideo() {
        MasterAudioModel.playButtonTap();
        if (interactable) {
            interactable = false;
            // The first delegate grants the reward and the second only restores input;
            // TransitionView.ShowRewardVideo decides which one runs.
            TransitionView.ShowRewardVideo("EarnStars", delegate () {

                AdModel.Instance.loadRewardVideo();

                this.interactable = true;

                int starsBefore = Inventory.Instance.getCurrency(Inventory.Currency.Stars);
                bool doubledRewards = Inventory.Instance.checkItemOwned(IAPItem.DoubledStars.ToString());

                // The reward is 30 stars, or 60 when the doubled-stars item is owned.
                int starsWon = (doubledRewards) ? 60 : 30;

                Inventory.Instance.earn(Inventory.Currency.Stars, starsWon);

                int starsAfter = Inventory.Instance.getCurrency(Inventory.Currency.Stars);

                hideRewardBtn(true);

                // Spawns 30 copies of the star sprite under the reward button's parent, each
                // placed at a random point within 100 units of the button, whatever the reward
                // size.
                for (int i = 0; i < 30; i++) {
                    GameObject star =
                        Instantiate(starSpriteBase, rewardBtn.transform.parent);
                    Vector2 randomOffset = UnityEngine.Random.insideUnitCircle * 100;
                    star.transform.localPosition = rewardBtn.transform.localPosition +
                        new Vector3(randomOffset.x, randomOffset.y, 0);
                    star.Activate();
                }

                // With the default timing, a doubled reward counts from e.g. 100 to 160; 60 stars
                // would take 6 s, so this is capped at 1.5 s.
                animateStarLabel(starsBefore, starsAfter);
            }, delegate () {
                this.interactable = true;
            });
        }
    }

    void showRewardBtn(bool animated) {
        rewardBtn.gameObject.Activate();

        if (animated) {
            if (rewardScaler != null) {
                // The auto-scaler is disabled during the scale-in and is only re-enabled and
                // played in its completion callback.
                rewardScaler.enabled = false;
            }

            StartCoroutine(Anim.scale(rewardBtn.transform, 0f, 1f, rewardAnimTime, 0f, rewardAnimMode,
                delegate() {
                if (rewardScaler != null) {
                    rewardScaler.enabled = true;
                    rewardScaler.play();
                }
            }));
        }
        else {
            if (rewardScaler != null) {
                rewardScaler.enabled = true;
                rewardScaler.play();
            }
        }
    }

    void hideRewardBtn(bool animated) {
        if (animated) {
            if (rewardScaler != null) {
                rewardScaler.enabled = false;
            }

            // The button shrinks to zero over 0.3 s. It is then deactivated, and the scaler is
            // re-enabled but not played.
            StartCoroutine(Anim.scale(rewardBtn.transform, 1f, 0f, 0.3f, 0f, Anim.Modes.EaseIn, delegate () {
                if (rewardScaler != null) {
                    rewardScaler.enabled = true;
                }
                rewardBtn.gameObject.Deactivate();
            }));
        }
        else {
            rewardBtn.gameObject.Deactivate();
        }
    }
}
