using UnityEngine;

/// <summary>
/// Recolours the start colour of its particle system, keeping the alpha.
/// </summary>
public class ParticleSystemRecolor : MonoBehaviour {
	public void setNewColor(Color c) {
		ParticleSystem ps = GetComponent<ParticleSystem>();
		if (ps == null) {
			return;
		}
		var main = ps.main;
		var grad = main.startColor;
		grad.color = Colors.alpha(c, grad.color.a);
		main.startColor = grad;
	}
}
