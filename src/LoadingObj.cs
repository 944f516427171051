/*
 * Animates a row of letter objects for a loading display. ObjAnimationPlay sets the loop flag and
 * starts ObjAnimation, which drifts the whole object slightly down and queues itself again through
 * iTween's oncomplete callback. While the flag stays set, the long version also raises each letter
 * in turn and spins its child object. ObjAnimationPause stops every tween, restores the saved
 * position, drops the letters back to y 0 and clears the flag, which ends the cycle.
 */
using UnityEngine;
using System.Collections.Generic;

public class LoadingObj : MonoBehaviour {

	public GameObject objL;
	public GameObject objO;
	public GameObject objA;
	public GameObject objD;
	public GameObject objI;
	public GameObject objN;
	public GameObject objG;
	public GameObject objN2;
	public GameObject objI2;
	public GameObject objD2;
	public GameObject objA2;
	public GameObject objO2;
	public GameObject childL;
	public GameObject childO;
	public GameObject childA;
	public GameObject childD;
	public GameObject childI;
	public GameObject childN;
	public GameObject childG;
	public GameObject childN2;
	public GameObject childI2;
	public GameObject childD2;
	public GameObject childA2;
	public GameObject childO2;
	bool loop = false;
	float delaytime = 0.15f;
	/// <summary>
	/// Letter target height grows by 2 each cycle: 3 on the first, then 5, and so on, until a pause
	/// resets it to 1.
	/// </summary>
	float letterY = 1f;
	Vector3 pos;
	List<GameObject> objs;
	List<GameObject> children;
	bool longVersion;

	void Awake(){
		// The letters are listed in reverse order, O2 first and L last, so the staggered delays
		// start the wave from the end of the word.
		objs = new List<GameObject> ();
		objs.Add (objO2);
		objs.Add (objA2);
		objs.Add (objD2);
		objs.Add (objI2);
		objs.Add (objN2);
		objs.Add (objG);
		objs.Add (objN);
		objs.Add (objI);
		objs.Add (objD);
		objs.Add (objA);
		objs.Add (objO);
		objs.Add (objL);
		children = new List<GameObject> ();
		children.Add (childO2);
		children.Add (childA2);
		children.Add (childD2);
		children.Add (childI2);
		children.Add (childN2);
		children.Add (childG);
		children.Add (childN);
		children.Add (childI);
		children.Add (childD);
		children.Add (childA);
		children.Add (childO);
		children.Add (childL);
		// Rest position that ObjAnimationPause restores.
		pos = gameObject.transform.localPosition;
	}

	void Start () {
	}
	
	private void ObjAnimation(){
		if (!loop)
			return;
		letterY += 2f;
		// The 5-second drift of -0.05 calls ObjAnimation again when it finishes. After the flag is
		// cleared, the next call returns at the top.
		iTween.MoveAdd (gameObject, iTween.Hash ("y", -0.05f, "time", 5f, "easetype", "linear","islocal",true, "oncomplete", "ObjAnimation","oncompletetarget",gameObject) );
		if (longVersion) {
			// Index starts at 1, so the first letter waits 0.15 s and the twelfth 1.8 s.
			int i=1;
			foreach (GameObject g in objs) {
				iTween.MoveTo (g, iTween.Hash ("y", letterY, "time", 1f, "delay", delaytime * i, "easetype", "easeInOutExpo", "islocal", true, "ignoretimescale", false));
				i++;
			}
			i=1;
			foreach (GameObject c in children) {
				iTween.RotateTo (c, iTween.Hash ("x", 720, "time", 1f, "delay", delaytime * i, "easetype", "easeInOutExpo", "islocal", true, "ignoretimescale", false));
				i++;
			}
		}
	}

	public void ObjAnimationPlay(bool _longVersion){
		longVersion = _longVersion;
		loop = true;
		ObjAnimation ();
	}

	public void ObjAnimationPause(){
		// The position is reset before the tweens are stopped, and each letter keeps its x and z.
		transform.localPosition = pos;
		iTween.Stop (gameObject);
		foreach (GameObject g in objs) {
			iTween.Stop (g);
			g.transform.localPosition = new Vector3 (g.transform.localPosition.x, 0, g.transform.localPosition.z);
		}
		foreach (GameObject c in children) {
			iTween.Stop (c);
			c.transform.localRotation = Quaternion.identity;
		}
		letterY = 1;
		loop = false;
	}

}
