/*
 * Plays entry, exit and idle animations on the listed targets when an object with a ColorBall
 * component enters or leaves this trigger, under 2D or 3D physics. Entry calls doTrigger on each
 * ObstacleAnimBase and plays animatorState on each Animator from its start. Exit only marks
 * exitPending; FixedUpdate plays animatorExitState once exitMinimumTime has run down. After the
 * exit, retriggerTime counts down and then clears the flags so entry can fire again. Otherwise
 * only reset re-arms the trigger, either on enable or through resetFromContinue.
 */
using UnityEngine;

namespace Tether {
    // Triggers one or more obstacle animations
    public class ObstacleAnimTrigger :
        MonoBehaviour {
        
        [Tooltip("Animation state to play on start or reset")]
        public string idleState = "Idle";
        [Tooltip("Obstacle Anim components to trigger")]
        public ObstacleAnimBase[] obstacleTargets;
        [Tooltip("Animator components to trigger")]
        public Animator[] animatorTargets;
        [Tooltip("Animation state to play on trigger entry")]
        public string animatorState;
        [Tooltip("Animation state to play on trigger exit")]
        public string animatorExitState;

        [Tooltip("Allow exit animation after this time")]
        public float exitMinimumTime = 0f;
        [Tooltip("Allow retriggering after this time (0 = never retrigger)")]
        public float retriggerTime = 0f;
        [Tooltip("Allow retriggering after a player continues")]
        public bool resetOnContinue = false;

        /// <summary>
        /// Within one cycle these flags are set in the order entered, exitPending, exited; both
        /// reset and the retrigger countdown clear all three.
        /// </summary>
        public bool entered = false;
        public bool exitPending = false;
        public bool exited = false;
        float retriggerCountdown = 0f;
        float exitCountdown = 0f;

        void Start() { }

        void OnEnable() {
            reset();
        }

        void LogTime(string s) {
        }

        void FixedUpdate() {
            if (entered && !exited) {
                // With no exit state, the cycle counts as exited at once, so the retrigger
                // countdown can still start.
                if (string.IsNullOrEmpty(animatorExitState)) {
                    exited = true;
                }
                else {
                    // The countdown keeps falling while no exit is pending, so an exit that comes
                    // late plays on the next step. Example: with exitMinimumTime = 0.5, an exit
                    // after 0.2 seconds waits about 0.3 seconds more.
                    exitCountdown -= Time.fixedDeltaTime;
                    if (exitCountdown <= 0f && exitPending) {
                        LogTime("OAT playing exit anim");
                        animatorTargets.ForEach((animator) => {
                            if (animator != null) {
                                animator.Play(animatorExitState, -1, 0f);
                            }
                        });
                        exited = true;
                    }
                }
            }

            // When retriggerTime is 0 this is skipped, and the trigger stays spent until reset.
            if (exited && retriggerTime > 0f) {
                retriggerCountdown -= Time.fixedDeltaTime;
                if (retriggerCountdown <= 0f) {
                    LogTime("OAT resetting trigger");
                    entered = false;
                    exited = false;
                    exitPending = false;
                }
            }
        }

        void triggerAnimationEntry() {
            // Set on every entry, even when already entered, so a ball that re-enters before the
            // exit plays restarts the minimum wait.
            exitCountdown = exitMinimumTime;
            if (!entered) {
                LogTime("OAT playing entry anim");
                obstacleTargets.ForEach((obstacle) => {
                    if (obstacle != null) {
                        obstacle.doTrigger();
                    }
                });
                animatorTargets.ForEach((animator) => {
                    if (animator != null) {
                        animator.Play(animatorState, -1, 0f);
                    }
                });
                entered = true;
                exitPending = false;
                exited = false;
                retriggerCountdown = retriggerTime;
            }
        }

        void triggerAnimationExit() {
            if (string.IsNullOrEmpty(animatorExitState)) {
                // Disabled
                return;
            }
            if (entered && !exitPending) {
                LogTime("OAT setting exit pending");
                exitPending = true;
            }
        }

        public void resetFromContinue() {
            if (resetOnContinue) {
                reset();
            }
        }

        /// <summary>
        /// Clears all timers and flags, calls reset on each obstacle target and plays idleState on
        /// each Animator from its start.
        /// </summary>
        public void reset() {
            LogTime("OAT reset");
            entered = false;
            exited = false;
            exitPending = false;
            retriggerCountdown = 0f;
            exitCountdown = 0f;
            obstacleTargets.ForEach((obstacle) => {
                if (obstacle != null) {
                    obstacle.reset();
                }
            });
            animatorTargets.ForEach((animator) => {
                if (animator != null) {
                    animator.Play(idleState, -1, 0f);
                }
            });
        }

        void OnTriggerEnter2D(Collider2D other) {
            var ball = other.gameObject.GetComponent<ColorBall>();
            if (ball != null) {
                triggerAnimationEntry();
            }
        }
        void OnTriggerEnter(Collider other) {
            var ball = other.gameObject.GetComponent<ColorBall>();
            if (ball != null) {
                triggerAnimationEntry();
            }
        }
        void OnTriggerExit2D(Collider2D other) {
            var ball = other.gameObject.GetComponent<ColorBall>();
            if (ball != null) {
                triggerAnimationExit();
            }
        }
        void OnTriggerExit(Collider other) {
            var ball = other.gameObject.GetComponent<ColorBall>();
            if (ball != null) {
                triggerAnimationExit();
            }
        }
    }
}
