/*
 * Shows or hides a hit-area renderer in white or red, either held at a fixed alpha or pulsing.
 * Every public method first stops any iTween on the renderer's object, so a new fade never runs
 * alongside an old one. Awake hides the renderer at start.
 */
using UnityEngine;

public class DispHitArea : MonoBehaviour {
	[SerializeField]private Material CautionWhite;
	[SerializeField]private Material CautionRed;
	[SerializeField]private Renderer DispHitAreaObj;
	/// <summary>
	/// Alphas are on a 0-255 scale and are divided by 255 for iTween, so 80 gives about 0.31 and
	/// 120 about 0.47.
	/// </summary>
	float AlphaBlink = 80;
	float AlphaOn = 120;

	void Awake(){
		TurnOff();
	}

	public void Blink(){
		iTween.Stop( DispHitAreaObj.gameObject );
		DispHitAreaObj.enabled=true;
		DispHitAreaObj.material = CautionWhite;
		// A zero-time fade snaps the alpha to 0, so the pulse always starts from transparent.
		iTween.FadeTo( DispHitAreaObj.gameObject, iTween.Hash("alpha",0f,"time",0f) );
		// Ping-pongs between 0 and the blink alpha, one second each way, until the next call stops
		// it.
		iTween.FadeTo( DispHitAreaObj.gameObject, iTween.Hash("alpha",(AlphaBlink/255), "time",1f, "delay",0.1f, "looptype","pingpong", "easetype","linear" ) );
	}
	public void BlinkForWarning(){
		iTween.Stop( DispHitAreaObj.gameObject );
		DispHitAreaObj.enabled=true;
		DispHitAreaObj.material = CautionRed;
		iTween.FadeTo( DispHitAreaObj.gameObject, iTween.Hash("alpha",0f,"time",0f) );
		iTween.FadeTo( DispHitAreaObj.gameObject, iTween.Hash("alpha",(AlphaBlink/255), "time",1f, "delay",0.1f, "looptype","pingpong","easetype","linear") );
	}
	public void TurnOn(){
		iTween.Stop( DispHitAreaObj.gameObject );
		DispHitAreaObj.enabled=true;
		DispHitAreaObj.material = CautionWhite;
		iTween.FadeTo( DispHitAreaObj.gameObject, iTween.Hash("alpha",(AlphaOn/255),"time",0f) );
	}
	public void TurnOnForWarning(){
		iTween.Stop( DispHitAreaObj.gameObject );
		DispHitAreaObj.enabled=true;
		DispHitAreaObj.material = CautionRed;
		iTween.FadeTo( DispHitAreaObj.gameObject, iTween.Hash("alpha",(AlphaOn/255), "time",0f) );
	}
	public void TurnOff(){
		iTween.Stop( DispHitAreaObj.gameObject );
		DispHitAreaObj.enabled=false;
	}
}
