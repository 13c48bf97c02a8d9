using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Header above a group of levels in the level list (EASY, MEDIUM, ...).
/// </summary>
public class GameLevelGroupView : MonoBehaviour {
	public Text title;
	public Graphic background; // takes the group colour

	public void show(string titleText, Color color) {
		if (title != null) {
			title.text = titleText;
		}
		if (background != null) {
			background.color = color;
		}
	}
}
