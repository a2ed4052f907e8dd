using UnityEngine;

/// <summary>
/// Carries no logic yet beyond what SuperBehavior provides.
/// </summary>
public class BaseManager : SuperBehavior {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
