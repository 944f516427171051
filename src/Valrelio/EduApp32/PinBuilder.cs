/*
 * Keeps one scene-wide PinBuilder and builds pin objects from prefabs held by PrefabHolder.
 * InstantiatePinObject creates the pin under the node parent with the given level. It then parents
 * an inner pin visual and a point block to it at the pin's origin, and the point block stays
 * inactive until it is shown.
 */
using UnityEngine;

namespace Valrelio.EduApp32
{
	public class PinBuilder : MonoBehaviour {
	
		//===============================
		// private 変数宣言
		//===============================
		private static PinBuilder instance = null;

		//===============================
		// unity基本関数
		//===============================
		public static PinBuilder Instance
		{
			get { return instance; }
		}
		
		void Awake()
		{
			// The first instance to wake becomes Instance. Later ones destroy only this component
			// and leave their GameObject in place.
			if (instance == null) {
				instance = this;
			}
			else {
				Destroy (this);
			}
		}

		
		//===============================
		// public 関数定義
		//===============================
		public GameObject InstantiatePinObject( Vector3 _pos , int level , GameObject _rail1=null)
		{
			GameObject pin = Instantiate( PrefabHolder.Instance.pinPrefab);
			pin.name = PrefabHolder.Instance.pinPrefab.name;
			pin.GetComponent<Pin>().level = level;
			Transform objTr = pin.transform;
			objTr.parent = PrefabHolder.Instance.nodeParent.transform;
			// The position is local to nodeParent.
			objTr.localPosition = _pos;
			objTr.localRotation = Quaternion.identity;
			objTr.localScale = Vector3.one;

			// ピンの中身（表示物
			GameObject innerPin = Instantiate( PrefabHolder.Instance.innerPinPrefab);
			innerPin.name = PrefabHolder.Instance.innerPinPrefab.name;
			objTr = innerPin.transform;
			objTr.parent = pin.transform;
			objTr.localPosition = Vector3.zero;
			objTr.localRotation = Quaternion.identity;
			objTr.localScale = Vector3.one;

			GameObject point = Instantiate( PrefabHolder.Instance.pointPrefab);
			point.name = PrefabHolder.Instance.pointPrefab.name;
			objTr = point.transform;
			objTr.parent = pin.transform;
			objTr.localPosition = Vector3.zero;
			objTr.localRotation = Quaternion.identity;
			objTr.localScale = Vector3.one;
			// Starts hidden, and Pin.showPin enables it only for a point.
			point.SetActive(false);

			return pin;

		}

	}
}
