using UnityEngine.UI;
using UnityEngine;
using Tether;

/// <summary>
/// Achievement-earned screen with no behaviour of its own.
/// </summary>
public class AchievementEarnedView : MonoBehaviour {

   
    // Use this for initialization
    void Start () {
    }
	
	// Update is called once per frame
	void Update () {
		
	}
}
