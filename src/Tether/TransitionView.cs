using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Tether
{
    // The app-wide screen cover. One object is kept across scenes: LoadScene raises the blocker,
    // then loads the scene; the new scene's controller lowers it with HideBlocker. It also plays
    // the short full-screen flash and runs rewarded videos. Without a TransitionView object the
    // static calls still work: LoadScene loads at once and HideBlocker does nothing.
    public class TransitionView : MonoBehaviour
    {
        private static TransitionView _instance = null;
        private static string currentSceneName = null;
        private static RewardRequest pendingReward = null;

        // The scene shown before the last LoadScene, for LoadLastScene.
        public static string lastSceneName = null;

        public Image image;                 // the blocker; its colour is the cover colour
        public Image flashImage;            // full-screen flash, fades out by itself
        public float fadeTime = 0.25f;      // blocker fade in/out (unscaled seconds)
        public float flashTime = 0.3f;
        public float autoHideTime = 1f;     // a load blocker that no one lowers goes away after this

        CanvasGroup blockerGroup;
        CanvasGroup flashGroup;
        Coroutine blockerRoutine;
        Coroutine flashRoutine;
        bool blockerUp;
        bool blockerForLoad;
        string pendingScene;

        // The live view, created on first use when the scene has none.
        public static TransitionView Instance
        {
            get
            {
                TransitionView view = existing();
                if (view == null)
                {
                    view = create();
                }
                return view;
            }
        }

        static TransitionView existing()
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<TransitionView>();
            }
            return _instance;
        }

        static TransitionView create()
        {
            GameObject go = new GameObject("TransitionView", typeof(RectTransform));
            RectTransform rt = (RectTransform)go.transform;
            rt.sizeDelta = new Vector2(Screen.width, Screen.height);
            rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            go.AddComponent<Canvas>();
            TransitionView view = go.AddComponent<TransitionView>();
            // Awake may be deferred while a scene is being built, so claim the slot here.
            _instance = view;
            DontDestroyOnLoad(go);
            view.setup();
            return view;
        }

        void Awake()
        {
            if (_instance != null && _instance != this)
            {
                // A scene brought its own copy; the one kept from earlier scenes wins.
                Destroy(gameObject);
                return;
            }
            _instance = this;
            DontDestroyOnLoad(gameObject);
            setup();
        }

        void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        void Update()
        {
            DeviceMonitor.update();
        }

        // Pending stats and progress are written when the app goes to the background, in any scene.
        void OnApplicationPause(bool paused)
        {
            if (paused && _instance == this)
            {
                saveIfNeeded();
            }
        }

        void setup()
        {
            if (blockerGroup != null)
            {
                return;
            }
            if (image == null)
            {
                image = makeCover("Blocker", Color.black, true, false);
            }
            if (flashImage == null)
            {
                flashImage = makeCover("Flash", Color.white, false, false);
            }
            blockerGroup = groupFor(image.gameObject);
            flashGroup = groupFor(flashImage.gameObject);

            blockerUp = image.gameObject.activeSelf;
            blockerGroup.alpha = blockerUp ? 1f : 0f;
            flashGroup.alpha = 0f;
            flashImage.gameObject.SetActive(false);
        }

        Image makeCover(string coverName, Color color, bool blocksInput, bool active)
        {
            GameObject go = new GameObject(coverName, typeof(RectTransform));
            RectTransform rt = (RectTransform)go.transform;
            rt.SetParent(transform, false);
            // Fills the screen (UI positions are screen pixels), wherever the view itself sits.
            rt.sizeDelta = new Vector2(Screen.width, Screen.height);
            rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            Image cover = go.AddComponent<Image>();
            cover.color = color;
            cover.raycastTarget = blocksInput;
            go.SetActive(active);
            return cover;
        }

        static CanvasGroup groupFor(GameObject go)
        {
            CanvasGroup group = go.GetComponent<CanvasGroup>();
            if (group == null)
            {
                group = go.AddComponent<CanvasGroup>();
            }
            return group;
        }

        // ---- scenes ----

        // Saves what needs saving, then loads the scene behind the blocker. With fade the blocker
        // fades in first; without, it covers the screen at once. A second call while a load is
        // under way is ignored.
        public static void LoadScene(string scene, bool fade = false)
        {
            TransitionView view = existing();
            if (view != null && view.pendingScene != null)
            {
                return;
            }

            saveIfNeeded();

            // Reloading the same scene (the next level) keeps the scene it was entered from.
            string active = activeSceneName();
            if (active != scene)
            {
                lastSceneName = active;
            }
            currentSceneName = scene;

            if (view != null && view.gameObject.activeInHierarchy)
            {
                view.beginLoad(scene, fade);
            }
            else
            {
                SceneManager.LoadScene(scene);
            }
        }

        public static void LoadLastScene()
        {
            string scene = string.IsNullOrEmpty(lastSceneName) ? AppModel.HomeScene : lastSceneName;
            LoadScene(scene);
        }

        // The name the active scene was loaded by (LoadScene may have been given a path).
        static string activeSceneName()
        {
            string active = SceneManager.GetActiveScene().name;
            if (currentSceneName != null &&
                (string.IsNullOrEmpty(active) || currentSceneName == active || currentSceneName.EndsWith("/" + active)))
            {
                return currentSceneName;
            }
            return active;
        }

        void beginLoad(string scene, bool fade)
        {
            setup();
            pendingScene = scene;
            blockerForLoad = true;
            blockerUp = true;
            stopBlockerRoutine();
            image.gameObject.SetActive(true);

            if (fade && blockerGroup.alpha < 1f)
            {
                blockerRoutine = StartCoroutine(fadeGroup(blockerGroup, 1f, fadeTime, loadPending));
            }
            else
            {
                blockerGroup.alpha = 1f;
                loadPending();
            }
        }

        void loadPending()
        {
            blockerRoutine = null;
            SceneManager.LoadScene(pendingScene);
            StartCoroutine(afterLoad());
        }

        IEnumerator afterLoad()
        {
            // The load happens at the end of the frame it was asked in.
            yield return null;
            pendingScene = null;

            float waited = 0f;
            while (waited < autoHideTime)
            {
                yield return null;
                waited += Time.unscaledDeltaTime;
            }
            if (blockerForLoad && blockerUp)
            {
                hideBlocker();
            }
        }

        // ---- blocker ----

        public static void HideBlocker()
        {
            TransitionView view = existing();
            if (view != null)
            {
                view.hideBlocker();
            }
        }

        // Covers the screen with the colour, then calls onShown.
        public static void ShowBlocker(Color c, Action onShown)
        {
            Instance.showBlocker(c, onShown);
        }

        void hideBlocker()
        {
            setup();
            blockerForLoad = false;
            if (!blockerUp && !image.gameObject.activeSelf)
            {
                return;
            }
            blockerUp = false;
            stopBlockerRoutine();
            if (gameObject.activeInHierarchy && image.gameObject.activeSelf && fadeTime > 0f)
            {
                blockerRoutine = StartCoroutine(fadeGroup(blockerGroup, 0f, fadeTime, () => {
                    blockerRoutine = null;
                    image.gameObject.SetActive(false);
                }));
            }
            else
            {
                blockerGroup.alpha = 0f;
                image.gameObject.SetActive(false);
            }
        }

        void showBlocker(Color c, Action onShown)
        {
            setup();
            blockerForLoad = false;
            blockerUp = true;
            stopBlockerRoutine();
            image.color = c;
            image.gameObject.SetActive(true);

            if (blockerGroup.alpha >= 1f || !gameObject.activeInHierarchy || fadeTime <= 0f)
            {
                blockerGroup.alpha = 1f;
                if (onShown != null)
                {
                    onShown();
                }
                return;
            }
            blockerRoutine = StartCoroutine(fadeGroup(blockerGroup, 1f, fadeTime, () => {
                blockerRoutine = null;
                if (onShown != null)
                {
                    onShown();
                }
            }));
        }

        void stopBlockerRoutine()
        {
            if (blockerRoutine != null)
            {
                StopCoroutine(blockerRoutine);
                blockerRoutine = null;
            }
        }

        // ---- flash ----

        public static void showFlash(Color c)
        {
            Instance.flash(c);
        }

        void flash(Color c)
        {
            setup();
            if (flashRoutine != null)
            {
                StopCoroutine(flashRoutine);
                flashRoutine = null;
            }
            flashImage.color = c;
            flashImage.gameObject.SetActive(true);
            flashGroup.alpha = 1f;
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            flashRoutine = StartCoroutine(fadeGroup(flashGroup, 0f, flashTime, () => {
                flashRoutine = null;
                flashImage.gameObject.SetActive(false);
            }));
        }

        static IEnumerator fadeGroup(CanvasGroup group, float to, float time, Action onDone)
        {
            float from = group.alpha;
            float t = 0f;
            while (t < time)
            {
                group.alpha = Mathf.Lerp(from, to, t / time);
                yield return null;
                t += Time.unscaledDeltaTime;
            }
            group.alpha = to;
            if (onDone != null)
            {
                onDone();
            }
        }

        // ---- rewarded video ----

        // Plays a rewarded video through AdModel. Once it closes (or fails), onRewarded runs if
        // the reward came, otherwise onNotRewarded.
        public static void ShowRewardVideo(string placement, Action onRewarded, Action onNotRewarded = null)
        {
            if (pendingReward != null)
            {
                pendingReward.finish();
            }
            RewardRequest request = new RewardRequest(onRewarded, onNotRewarded);
            pendingReward = request;
            request.begin(placement);
        }

        // Listens to AdModel for one rewarded video, standing in as its display delegate and
        // passing every callback on to the delegate it replaced.
        private class RewardRequest : IAdDisplayDelegate
        {
            readonly Action onRewarded;
            readonly Action onNotRewarded;
            IAdDisplayDelegate previous;
            bool rewarded;
            bool done;

            public RewardRequest(Action onRewarded, Action onNotRewarded)
            {
                this.onRewarded = onRewarded;
                this.onNotRewarded = onNotRewarded;
            }

            public void begin(string placement)
            {
                AdModel model = AdModel.Instance;
                previous = model.displayDelegate;
                model.displayDelegate = this;
                model.showRewardVideo(placement, (string currency, float amount) => {
                    rewarded = true;
                }, finish);
            }

            public void finish()
            {
                if (done)
                {
                    return;
                }
                done = true;
                AdModel model = AdModel.Instance;
                if (model.displayDelegate == this)
                {
                    model.displayDelegate = previous;
                }
                if (pendingReward == this)
                {
                    pendingReward = null;
                }

                if (rewarded)
                {
                    if (onRewarded != null)
                    {
                        onRewarded();
                    }
                }
                else if (onNotRewarded != null)
                {
                    onNotRewarded();
                }
            }

            public void adShown()
            {
                if (previous != null)
                {
                    previous.adShown();
                }
            }

            public void adRewarded(string currency, float amount)
            {
                rewarded = true;
                if (previous != null)
                {
                    previous.adRewarded(currency, amount);
                }
            }

            public void adHidden()
            {
                if (previous != null)
                {
                    previous.adHidden();
                }
                finish();
            }

            public void adFailed()
            {
                if (previous != null)
                {
                    previous.adFailed();
                }
                finish();
            }
        }

        // ---- saving ----

        // Writes progress and achievement stats that have changes waiting (the inventory saves each change at once).
        public static void saveIfNeeded()
        {
            try
            {
                ProgressModel.Instance.save();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            try
            {
                if (AchieveStats.Instance.saveNeeded)
                {
                    AchieveStats.Instance.save();
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}
