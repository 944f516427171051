/*
 * Handles trigger contacts for one car and reports them to the owning Train, found four parents
 * up, with the Wagon three parents up. With canPlay set, touching a RailEndCollider or another
 * train's WagonCollider counts as reaching an end. Otherwise, with hitTesting set, any trigger
 * marks the Train as hit.
 */
using UnityEngine;

//客車のコライダーに付けるコンポーネント
//列車の当たり判定を取る

namespace Valrelio.EduApp32{
	public class WagonCollider : MonoBehaviour {
		public bool hitTesting;
		public bool canPlay;

		// Use this for initialization
		void Start () {
		}
		
		// Update is called once per frame
		void Update () {
		}

        //コライダーに渡ったときの処理
		void OnTriggerEnter(Collider other){
			if (canPlay) {
				//ゴールは自分のEndに来たときしか認識しない
				if (other.name == "RailEndCollider") {
					// The Pin that holds the end's level sits two parents above the end collider.
					int endLevel = other.transform.parent.parent.GetComponent<Pin>().level;
					this.transform.parent.parent.parent.parent.GetComponent<Train> ().wagonOnEndReached (this.transform.parent.parent.parent.GetComponent<Wagon> (), endLevel);
				} else if (other.name == "WagonCollider") {
					// Matching instance IDs mean both colliders belong to the same Train, and such
					// contact is ignored.
					if (this.transform.parent.parent.parent.parent.GetComponent <Train> ().GetInstanceID() == other.transform.parent.parent.parent.parent.GetComponent <Train> ().GetInstanceID()) {
						return;
					}
					// A car of another train is reported with a fixed end level of 1.
					int endLevel = 1;
					this.transform.parent.parent.parent.parent.GetComponent<Train> ().wagonOnEndReached (this.transform.parent.parent.parent.GetComponent<Wagon> (), endLevel);
				}

			} else if(hitTesting) {
				this.transform.parent.parent.parent.parent.GetComponent<Train> ().wagonHit = true;
			}
		}
	}
}
