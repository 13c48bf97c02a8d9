/*
 * Extends the alert dialog to show a goal summary and the player's star balance after a mode ends.
 * show records the stars earned, reads the current star total from the inventory and first shows
 * the balance as it was before those stars. The star coroutine fades and scales the dialog in,
 * then moves a star from one screen width off to the left into the centre over coverTime. It then
 * hides the star, springs the balance parent down from 1.5x and writes the full total.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Tether;

public class GameModeOutroDialog : AlertDialog {
    public float starTime = 0.5f;
    public Anim.Modes starMode = Anim.Modes.Spring;
    public float coverTime = 2f;
    public Anim.Modes coverMode = Anim.Modes.EaseIn;

    public Text goalSummary;
    public Text starBalance;
    public Transform balanceParent;
    public Transform animStar;
    public TrailRenderer starTrail;
    int starsEarned;
    int starsCurrent;

    public void show(bool animated, bool isLast, int earned, string goalStr) {
        starsEarned = earned;
        gameObject.SetActive(true);
        if (shown) return;

        animStar.gameObject.Activate();
        animStar.localPosition = Vector3.left * Screen.width;
        starTrail.Clear();
        starTrail.sortingLayerName = "fx_over";

        goalSummary.text = goalStr;

        starsCurrent = Inventory.Instance.getCurrency(Inventory.Currency.Stars);
        // Mathf.Max keeps the pre-earning balance from going negative, e.g. a current total of 10
        // with 15 earned shows 0 rather than -5.
        starBalance.text = Formatter.commaSep(Mathf.Max(0, starsCurrent - starsEarned));
        
        // Only an animated show with stars earned uses the star sequence; anything else shows the
        // new total with the base dialog show.
        if (animated && starsEarned > 0) {
            // Marks the dialog as shown so a later show call returns at the early check above
            // instead of restarting the star sequence.
            shown = true;
            StartCoroutine(showWithStars(isLast));
        }
        else {
            starBalance.text = Formatter.commaSep(starsCurrent);
            base.show(animated);
        }
    }

    public override void hide(bool animated) {
        base.hide(animated);
    }

    IEnumerator showWithStars(bool isLast) {
        // pop in
        StartCoroutine(Anim.fadeIn(gameObject, animSpeed, 0f, Anim.Modes.EaseInOut));
        StartCoroutine(Anim.scale(dialogTransform, scaleMin, 1f, animSpeed, 0f, Anim.Modes.EaseOut));

        yield return new WaitForSeconds(animSpeed);

        // star
        animStar.gameObject.Activate();
        StartCoroutine(Anim.localMove(animStar, animStar.localPosition, Vector3.zero, coverTime, 0f, coverMode));

        yield return new WaitForSeconds(coverTime);

        animStar.gameObject.Deactivate();

        StartCoroutine(Anim.scale(balanceParent, 1.5f, 1f, starTime, 0f, starMode));
        starBalance.text = Formatter.commaSep(starsCurrent);
    }
}
