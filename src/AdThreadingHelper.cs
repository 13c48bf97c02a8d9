using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>
/// Hands the ad-ready answer, worked out on the Android UI thread, back to the game's main thread.
/// An answer published on the main thread is delivered at once; one from another thread waits
/// until a hidden runner object delivers it on the next frame.
/// </summary>
public static class AdThreadingHelper {
	static readonly object queueLock = new object();
	static readonly Queue<Action<bool>> subscribers = new Queue<Action<bool>>();
	static readonly Queue<bool> results = new Queue<bool>();
	static int mainThreadId = -1;
	static Runner runner;

	/// <summary>
	/// onComplete gets the next published answer, on the main thread. Called on the main thread.
	/// </summary>
	public static void SubscribeAdReadyState(Action<bool> onComplete) {
		mainThreadId = Thread.CurrentThread.ManagedThreadId;
		if (runner == null) {
			GameObject go = new GameObject("AdThreadingHelper");
			UnityEngine.Object.DontDestroyOnLoad(go);
			runner = go.AddComponent<Runner>();
		}
		lock (queueLock) {
			subscribers.Enqueue(onComplete);
		}
	}

	public static void PublishAdReadyState(bool ready) {
		lock (queueLock) {
			results.Enqueue(ready);
		}
		if (Thread.CurrentThread.ManagedThreadId == mainThreadId) {
			deliver();
		}
	}

	/// <summary>
	/// Pairs waiting answers with waiting subscribers, oldest first. Main thread only.
	/// </summary>
	static void deliver() {
		while (true) {
			Action<bool> callback;
			bool ready;
			lock (queueLock) {
				if (subscribers.Count == 0 || results.Count == 0) {
					return;
				}
				callback = subscribers.Dequeue();
				ready = results.Dequeue();
			}
			if (callback != null) {
				callback(ready);
			}
		}
	}

	class Runner : MonoBehaviour {
		void Update() {
			deliver();
		}
	}
}
