/*
 * Switches a bar between a left and a right position. It turns the bar to +35 or -35 degrees on
 * local x and shows only the matching cylinder. isRight records the current side, and TurnLeft and
 * TurnRight do nothing when already on that side.
 */
using UnityEngine;

	public class PointSwitch : MonoBehaviour {
	
	public GameObject PointTurnLeftCylinder;
	public GameObject PointTurnRightCylinder;
	public GameObject Bar;
	public bool isRight = true;
			
	void Start () {
		PointTurnLeftCylinder.SetActive(false);
		PointTurnRightCylinder.SetActive(true);
	}
	
	public void TurnToggle(){
		if(isRight){
			TurnLeft();
		}
		else{
			TurnRight();
		}
	}

	public void TurnLeft(){
		if (!isRight) 
			return;
		iTween.RotateTo (Bar, iTween.Hash ("x", 35f, "islocal", true, "time", 0.8f, "easetype", "easeOutExpo"));
		PointTurnLeftCylinder.SetActive (true);
		PointTurnRightCylinder.SetActive(false);
		isRight =false;
	}
	
	public void TurnRight(){
		if (isRight) 
			return;
		iTween.RotateTo (Bar, iTween.Hash ("x", -35f, "islocal", true, "time", 0.8f, "easetype", "easeOutExpo"));
		PointTurnLeftCylinder.SetActive (false);
		PointTurnRightCylinder.SetActive(true);
		isRight =true;
	}

}
