/*
 * Renders one cell of a level-select grid and routes taps on it. setLevel stores the level's
 * difficulty, index, display number and lock state. It then chooses the background color, which
 * icon and label are visible, and whether the pulse animations run. hide blanks the cell.
 * playLevel uses the stored state to start the level, ask the controller to unlock it, or just
 * bounce the lock icon.
 */
using UnityEngine;
using UnityEngine.UI;

using Tether;
using Tether.Achievements;


public class LevelSelectLevelView : MonoBehaviour {
    public Image bg;
    public GameObject lockIcon;
    public GameObject unlockableIcon;
    public Text levelLabel;
    public GameObject doneCheck;
    public GameObject starIcon;

    public Color colorLocked;
    public Color colorUnlockable;
    public Color colorUnlocked;
    public Color colorDone;

    public AnimAutoScale scaler;
    public AnimAutoColorGradient unlockableColorAnim;


    bool done;
    bool locked;
    bool unlockable;

    GameModeModel.LevelDifficulty difficulty;
    int level;
    int displayLevel;


    public void hide() {
        bg.enabled = false;
        this.doneCheck.Deactivate();
        this.starIcon.Deactivate();
        this.lockIcon.Deactivate();
        this.unlockableIcon.Deactivate();
        this.levelLabel.gameObject.Deactivate();
    }

    public void setLevel(GameModeModel.LevelDifficulty newDiff, int newDiffLevel, int newDisplayLevel, bool newLocked, bool newUnlockable, bool newDone) {
        this.bg.enabled = true;

        this.done = newDone;

        this.difficulty = newDiff;
        this.level = newDiffLevel;
        this.displayLevel = newDisplayLevel;
        this.locked = newLocked;

        // A locked level counts as unlockable only when ads can be shown; without ads it is
        // handled as plainly locked.
        unlockable = newUnlockable && AdModel.Instance.canShowAds();

        AppModel.Mode mode = GameModeLevelSelectController.instance.currentMode;
        bool star = false;
        if (mode == AppModel.Mode.Star || mode == AppModel.Mode.StarEndless) {
            // In the two star modes every fourth level is a star level: display levels 3, 7 and 11
            // (labelled 4, 8 and 12) satisfy displayLevel % 4 == 3.
            if (displayLevel % 4 == 3) {
                star = true;
            }
        }

        // The label is one-based. It is hidden while the level is locked and on star levels, which
        // show the star icon instead.
        levelLabel.text = Formatter.commaSep(displayLevel + 1);

        // While locked, exactly one of the star, unlockable and lock icons is active, and the star
        // icon takes priority over the other two. Only unlockable cells run the scale and color
        // pulses.
        if (this.locked) {

            if (unlockable) {
                bg.color = colorUnlockable;
                scaler.enabled = true;
                unlockableColorAnim.enabled = true;

                if (star) {
                    starIcon.Activate();
                    unlockableIcon.Deactivate();
                    lockIcon.Deactivate();
                }
                else {
                    unlockableIcon.Activate();
                    lockIcon.Deactivate();
                    starIcon.Deactivate();
                }
            }
            else {
                bg.color = colorLocked;
                scaler.enabled = false;
                unlockableColorAnim.enabled = false;

                if (star) {
                    starIcon.Activate();
                    lockIcon.Deactivate();
                    unlockableIcon.Deactivate();
                }
                else {
                    lockIcon.Activate();
                    unlockableIcon.Deactivate();
                    starIcon.Deactivate();
                }
            }

            doneCheck.Deactivate();
            levelLabel.gameObject.Deactivate();
        }
        else {
            scaler.enabled = false;
            unlockableColorAnim.enabled = false;

            lockIcon.Deactivate();
            unlockableIcon.Deactivate();

            if (star) {
                starIcon.Activate();
                levelLabel.gameObject.Deactivate();
            }
            else {
                levelLabel.gameObject.Activate();    
                starIcon.Deactivate();
            }

            // An unlocked level gets the check and colorDone once finished, and colorUnlocked
            // otherwise.
            if (done) {
                doneCheck.Activate();
                bg.color = colorDone;
            }
            else {
                doneCheck.Deactivate();
                bg.color = colorUnlocked;
            }
        }
    }

    public void playLevel() {
        if (locked) {
            if (unlockable) {
                GameModeLevelSelectController.instance.tryUnlockLevel(difficulty, level);
            }
            else {
                // just do a little visual bounce
                StopAllCoroutines();
                float time = 1f;
                Anim.Modes mode = Anim.Modes.Spring;
                // Springs the lock icon's scale from 0 to 1 over 1 s. The StopAllCoroutines call
                // above ends any earlier bounce, so repeated taps restart it from zero.
                StartCoroutine(Anim.scale(lockIcon.transform, 0f, 1f, time, 0f, mode));
            }
        }
        else {
            GameModeLevelSelectController.instance.playLevel(difficulty, level);
        }
    }

}
