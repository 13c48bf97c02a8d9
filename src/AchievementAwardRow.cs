/*
 * Displays an achievement entry by writing its ToString result into the row's label.
 */
using UnityEngine;
using UnityEngine.UI;

using Tether.Achievements;

public class AchievementAwardRow : MonoBehaviour {
    public Text label;
    public Image icon;

    public void show(Entry entry, bool animated) {
        this.label.text = entry.ToString();
    }
}
