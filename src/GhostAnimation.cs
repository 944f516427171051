/*
 * Scrolls the renderer's main texture leftward at one unit per second of game time.
 */
using UnityEngine;

public class GhostAnimation : MonoBehaviour {

	Renderer rend;
	float speed = 1.0f;
	
	void Start () {
		rend = GetComponent<Renderer>();
	}
	
	void Update () {
		float offset = Time.time * speed;
		rend.material.mainTextureOffset = new Vector2(-offset,0);
	}
}
