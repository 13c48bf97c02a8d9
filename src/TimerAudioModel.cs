using UnityEngine;

/// <summary>
/// Sounds of the in-game timer view.
/// </summary>
public class TimerAudioModel : MonoBehaviour {
}
