using UnityEngine;

/// <summary>
/// The home screen's sound holder. The home screen plays its UI sounds through MasterAudioModel,
/// so nothing here is called.
/// </summary>
public class HomeAudioModel : MonoBehaviour {
}
