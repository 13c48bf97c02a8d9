using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// What the engine's scene files would hold for UI: a canvas in screen pixels (1080x1920) with
/// panels, labels, buttons and dialogs. Art is a blank placeholder.
/// </summary>
public static class UiKit {
	public static GameObject Canvas(string name) {
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.AddComponent<Canvas>();
		RectTransform rt = (RectTransform)go.transform;
		rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
		rt.sizeDelta = new Vector2(Screen.width, Screen.height);
		return go;
	}

	/// <summary>A child rect centred at (x, y) from its parent's centre.</summary>
	public static GameObject Node(Transform parent, string name, float x = 0, float y = 0, float w = 1080, float h = 1920) {
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent, false);
		RectTransform rt = (RectTransform)go.transform;
		rt.localPosition = new Vector3(x, y, 0);
		rt.sizeDelta = new Vector2(w, h);
		return go;
	}

	public static Image Panel(Transform parent, string name, float x = 0, float y = 0, float w = 1080, float h = 1920) {
		Image image = Node(parent, name, x, y, w, h).AddComponent<Image>();
		image.color = new Color(0, 0, 0, 0.8f);
		return image;
	}

	public static Text Label(Transform parent, string name, string text, float x = 0, float y = 0, float w = 900, float h = 100) {
		Text label = Node(parent, name, x, y, w, h).AddComponent<Text>();
		label.text = text;
		label.color = Color.white;
		label.raycastTarget = false;
		return label;
	}

	public static Button Button(Transform parent, string name, float x, float y, UnityAction onClick, float w = 420, float h = 140) {
		GameObject go = Node(parent, name, x, y, w, h);
		go.AddComponent<Image>();
		Button button = go.AddComponent<Button>();
		if (onClick != null) {
			button.onClick.AddListener(onClick);
		}
		return button;
	}

	/// <summary>A full-screen dialog with a centred panel, starting hidden.</summary>
	public static T Dialog<T>(Transform parent, string name) where T : AlertDialog {
		Image shade = Panel(parent, name);
		T dialog = shade.gameObject.AddComponent<T>();
		dialog.dialogTransform = Panel(shade.transform, "Panel", 0, 0, 900, 1100).transform;
		shade.gameObject.AddComponent<CanvasGroup>();
		shade.gameObject.SetActive(false);
		return dialog;
	}

	public static Camera MainCamera(Vector3 position) {
		GameObject go = new GameObject("Main Camera");
		go.tag = "MainCamera";
		go.transform.position = position;
		return go.AddComponent<Camera>();
	}
}
