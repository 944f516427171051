/*
 * Destroys its own object once its particle system's duration has elapsed.
 */
using UnityEngine;

public class DestroyFx : MonoBehaviour {
	
	void Start () {
		float fxlength = gameObject.GetComponent<ParticleSystem>().duration;
		Invoke ("Remove", fxlength);
	}
	
	void Remove() {
		Destroy(gameObject);
	}
}
