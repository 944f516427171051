/*
 * Plays the rail-set sound and slides the object into place from 2 local units above.
 */
using UnityEngine;

namespace Valrelio.EduApp32 {
public class RailSetTween : MonoBehaviour {

	public void RailTween (){
		SoundManager.Instance.playSE(SoundManager.Instance.se_RailSetOk);
		iTween.MoveFrom ( gameObject, iTween.Hash( "y",2f, "time",0.6f, "islocal",true, "easetype","easeOutQuint") );

	}
}

} // namespace Valrelio.EduApp32
