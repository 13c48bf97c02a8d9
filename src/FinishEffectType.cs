/// <summary>
/// The effect a mode plays when a level is finished.
/// </summary>
public enum FinishEffectType {
}
