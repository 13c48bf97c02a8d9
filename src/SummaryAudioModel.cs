using UnityEngine;

/// <summary>
/// Sounds of the round summary view.
/// </summary>
public class SummaryAudioModel : MonoBehaviour {
}
