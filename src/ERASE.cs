/*
 * Each frame shifts the y of mesh vertices 0 and 2 by sin(angle) times 90 per second, so that edge
 * bobs; angle grows two radians per second.
 */
using UnityEngine;

public class ERASE : MonoBehaviour {
	private float angle;
	void Start () {
		angle = 0;
	}
	
	void Update () {
		MeshFilter mf = gameObject.GetComponent<MeshFilter>();
		Vector3[] vertices = mf.mesh.vertices;
		vertices[0] = new Vector3(vertices[0].x, vertices[0].y + Mathf.Sin(angle) * 90 * Time.deltaTime, vertices[0].z);
		vertices[2] = new Vector3(vertices[2].x, vertices[2].y + Mathf.Sin(angle) * 90 * Time.deltaTime, vertices[2].z);
		mf.mesh.vertices = vertices;
		angle += Time.deltaTime * 2;
	}
}
