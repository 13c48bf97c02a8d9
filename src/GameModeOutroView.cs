/*
 * Plays an end-of-mode overlay. Awake caches the transform and hides the view, and show activates
 * the display, then either runs the animated sequence or calls onDone at once. The sequence resets
 * label alpha, label scale and the cover position, pops the view in, shows the star and the cover,
 * and slides the cover one screen width to the right. It then calls onDone and, after hideDelay,
 * fades out the done label and the display before deactivating the object.
 */
using UnityEngine;
using System;
using System.Collections;
using Tether;

public class GameModeOutroView : MonoBehaviour {

	public Transform mTransform;

	public GameObject displayParent;
	public GameObject doneLabel;
	public GameObject nextLabel;
	public GameObject lastLabel;
	public Transform animStar;
	public Transform coverParent;

	public float showTime = 0.4f;
	public float showDelay = 0.2f;
	public Anim.Modes showMode = Anim.Modes.EaseOut;

	public float hideTime = 0.4f;
	public Anim.Modes hideMode = Anim.Modes.EaseIn;

	public float nextLabelDelay = 1f;
	public float hideDelay = 1f;

	public float starTime = 0.5f;
	public Anim.Modes starMode = Anim.Modes.Spring;

	public float coverTime = 2f;
	public Anim.Modes coverMode = Anim.Modes.EaseIn;


	void Awake(){
		mTransform = this.transform;
		hide();
	}

	public void show(bool animated, bool isLast, Action onDone){
		
		this.displayParent.Activate();

		if (animated) {

			StartCoroutine( showWithStars(isLast, onDone) );
		} else {
			if (onDone != null) onDone();
		}
	}

	IEnumerator showWithStars(bool isLast, Action onDone){
		
		float fadeTime = 0.3f;
		Tools.setAlpha(this.doneLabel, 1f);
		Tools.setAlpha(this.nextLabel, 0f);
		this.coverParent.gameObject.Deactivate();
		this.coverParent.localPosition = Vector3.zero;
		this.doneLabel.transform.localScale = Vector3.one;

		// pop in
		StartCoroutine(Anim.fadeIn(this.displayParent, 0.3f));
		StartCoroutine(Anim.scale(this.mTransform, 0f, 1f, showTime, 0f, showMode));

		yield return new WaitForSeconds(showTime+showDelay);

		// star
		this.animStar.gameObject.Activate();
		this.coverParent.gameObject.Activate();
		yield return new WaitForSeconds(starTime);

		// cover move
		StartCoroutine(Anim.localMove(this.coverParent, Vector3.zero, Vector3.right*Screen.width, coverTime, 0f, coverMode));
		yield return new WaitForSeconds(coverTime);

		// callback
		if (onDone != null) onDone();


		// wait then hide
		yield return new WaitForSeconds(hideDelay);

		StartCoroutine(Anim.fadeOut(this.doneLabel, 0.3f));
		StartCoroutine(Anim.scale(this.doneLabel.transform, 1f, 0f, showTime, 0f, showMode));
		// Delays the display fade so that it ends near hideTime: with hideTime 0.4 and fadeTime
		// 0.3 it waits 0.1 s, and any hideTime under 0.3 clamps the wait to zero.
		float fadeDelay = Mathf.Max(0f, hideTime - fadeTime);
		StartCoroutine(Anim.fadeOut(this.displayParent, fadeTime, fadeDelay, Anim.Modes.EaseInOut, delegate(){
			this.gameObject.Deactivate();
		}));
	}

	public void hide(){
		Tools.Hide(this.gameObject);
	}
}
