/*
 * An archer kind of Unit whose Start and Update hooks do nothing.
 */
using UnityEngine;


public class Archer : Unit {
	void Start () {
	
	}
	
	
	void Update () {
	}
}
