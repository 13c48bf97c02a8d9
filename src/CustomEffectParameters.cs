/// <summary>
/// Per-mode settings for the finish effect, set in the inspector.
/// </summary>
[System.Serializable]
public class CustomEffectParameters {
}
