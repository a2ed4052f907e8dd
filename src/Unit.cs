using UnityEngine;
using System;

/// <summary>
/// Base component that every unit behaviour type derives from.
/// </summary>
public class Unit : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Type must be a Unit subclass, otherwise GetComponent&lt;Unit&gt; finds nothing and null is
	/// returned.
	/// </summary>
	public static Unit CreateUnitWithBehavior (Type type){
		GameObject newUnit = Instantiate(PrefabManager.Instance.Unit) as GameObject;
		newUnit.AddComponent(type);
		return newUnit.GetComponent<Unit>();
	}
}
