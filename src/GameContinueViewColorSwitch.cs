/*
 * Runs a timed continue prompt. show stores the continue and cancel callbacks, resets the elapsed
 * time, text and radial fill, and activates the object. From then on Update adds each frame's
 * time, redraws the whole-second text and shrinks the fill, and calls cancel once the countdown
 * runs out. Both button paths play the tap sound, invoke their stored callback if one is set, and
 * then deactivate the object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Tether;


public class GameContinueViewColorSwitch : MonoBehaviour {

    public Image radialFill;
    public float countdownTime;
    public Text countdownText;

    protected Action onContinue;
    protected Action onCancel;

    protected float elapsedCountdownTime;


    // Use this for initialization
    void Start () {
		
	}

    public void show(Action continueAction, Action cancelAction) {
        this.onContinue = continueAction;
        this.onCancel = cancelAction;

        this.elapsedCountdownTime = 0;

        if (this.countdownText != null) {
            this.countdownText.text = countdownTime.ToString();
        }

        if (this.radialFill != null) {
            this.radialFill.fillAmount = 1;
        }

        this.gameObject.Activate();
    }

    public void continueGame() {
        MasterAudioModel.playButtonTap();

        if (this.onContinue != null) {
            this.onContinue();
        }

        this.gameObject.Deactivate();
    }

    public void cancel() {
        MasterAudioModel.playButtonTap();

        if (this.onCancel != null) {
            this.onCancel();
        }

        this.gameObject.Deactivate();
    }
	
	// Update is called once per frame
	void Update () {

        this.elapsedCountdownTime += Time.deltaTime;

        // Ceiling rounds the remaining time up, so with countdownTime 5 and 4.2 s elapsed the
        // label reads 1, and it only reaches 0 when the time is fully spent.
        string newCountdownText = Math.Ceiling(this.countdownTime - this.elapsedCountdownTime).ToString("N0");

        if (this.countdownText.text != newCountdownText) {
            this.countdownText.text = newCountdownText;
        }

        this.radialFill.fillAmount = 1-(this.elapsedCountdownTime / this.countdownTime);

        if (this.elapsedCountdownTime >= this.countdownTime) {
            cancel();
        }

		
	}
}
