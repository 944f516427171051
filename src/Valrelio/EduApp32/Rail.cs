/*
 * Represents one placed track piece and its two end tips, and runs the timed physics probes used
 * to place it. createRail instantiates the prefab for railType under the rotation axis and caches
 * the Start and End tips, and later methods rely on both. railTriggerTest decides usableRail from
 * rail and tip overlaps, and pinSetting joins each tip to an existing pin or creates a new one.
 * Each probe enables colliders, waits so that tipTriggerHit and railTriggerHit can record hits,
 * and then reads the recorded fields.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Valrelio.EduApp32
{
	public class Rail : MonoBehaviour {
	
		//===============================
		// public 変数宣言
		//===============================
		public RAIL_TYPE railType;
		public DIRECTION direction;
		public FROMTO fromto;
		public DESTINATION destination;
		/// <summary>
		/// Records which blink is running, so each stop method turns off only its own kind.
		/// </summary>
		LIGHT_STATE lightState;
		GameObject railGO;
		GameObject splineGO;
		public RailPath railPath;
		public GameObject railPathGO;
		Tip startTip;
		Tip endTip;
		public string railAttachmentId;	// プレファブ名 ( Station , Station2 ,... )
		public Crossing crossing;		// 踏切（遮断機で使用する）
		public Transform axisOfRotation;	// レールの回転軸　上下の坂道でこの軸を上下させる
		/// <summary>
		/// Counts End tip hits during a probe. The first hit goes to endOtherGO and later ones to
		/// endOtherGO2.
		/// </summary>
		int endHitCount;
		/// <summary>
		/// Delay before probe results are read in _pinSetting and girderHitTest. railTriggerTest
		/// uses waitSecond2.
		/// </summary>
		float waitSecond = 0.03f;
		float waitSecond2 = 0.03f;
		const float waitSecond3 = 0.03f;
		//===============================
		// private 変数宣言
		//===============================
		bool startHit;
		bool endHit;
		bool endHit2;
		GameObject startOtherGO;
		GameObject endOtherGO;
		GameObject endOtherGO2;
		public enum LIGHT_STATE
		{
			OFF,	// 消灯
			BLINK,	// 点滅
			BLINK_FOR_WARNING,	// 警告用点滅:設置不可レールをタッチしたときの挙動
		}



		/// <summary>
		/// This rail is Station
		/// </summary>
		/// <value><c>true</c> if this instance is station; otherwise, <c>false</c>.</value>
		public bool isStation {
			get {
				return railAttachmentId != null && 
					( railAttachmentId == "Station" || 
					  railAttachmentId == "Station_elevated" || 
					  railAttachmentId == "Station_island" || 
					  railAttachmentId == "Station_local");
			}
		}


		/// <summary>
		/// This rail is Crossing
		/// </summary>
		/// <value><c>true</c> if this instance is crossing; otherwise, <c>false</c>.</value>
		public bool isCrossing {
			get {
				return railAttachmentId != null &&
					(railAttachmentId == "Crossing1" ||
				 		railAttachmentId == "Crossing2");
			}
		}

		/// <summary>
		/// Rails whose colliders railTriggerHit ignores.
		/// </summary>
		public List<Rail> excludeRails;
		public bool usableRail;
		/// <summary>
		/// Recreated by railTriggerTest and filled by railTriggerHit.
		/// </summary>
		public List<GameObject> hitRails;


		public Tip getEndTip() {
			return endTip;
		}

		public Tip getStartTip () {
			return startTip;
		}

		public Tip getOppositeTip( Tip t )
		{
			if (t == startTip) {
				return endTip;
			}
			else {
				return startTip;
			}
		}

		/// <summary>
		/// Both tips need a belongPin, which pinSetting assigns.
		/// </summary>
		public bool isEndPoint {
			get {
				// １つでも端点が含まれていれば true
				return startTip.belongPin.tips.Count == 1 || endTip.belongPin.tips.Count == 1;
			}
		}

		public DESTINATION getDestinationFromTip(Tip _tip)
		{
			// The destination is stored as seen from the Start tip, so from any other tip it is
			// inverted.
			if (_tip.gameObject.name == "Start" ) {
				return destination;
			}
			else {
				return RailHelper.getInverseDestination(destination);
			}
		}

		//===============================
		// unity基本関数
		//===============================
		void Awake () 
		{
			// Starts null, so isStation and isCrossing stay false until an id is assigned.
			railAttachmentId = null;
		}
		
		// Use this for initialization
		void Start () {
		}
		
		// Update is called once per frame
		void Update () {
		}
		

		//===============================
		// public 関数定義
		//===============================
		// Destroy Rail
		public void deleteRail()
		{
			// Both pins are told before the rail object goes, and each pin destroys itself if this
			// was its last tip.
			startTip.belongPin.onDeleteRail(startTip);
			endTip.belongPin.onDeleteRail(endTip);
			Destroy(gameObject);
		}

		// createRail
		public void createRail() {
			axisOfRotation = transform.Find("AxisOfRotation");
			// The prefab is indexed by the numeric value of railType, so prefabRails must follow
			// the RAIL_TYPE order.
			float offset = RailHelper.getDegree(direction);

			// レール生成
			railGO = Instantiate( PrefabHolder.Instance.prefabRails[(int)railType] );
			railGO.name = PrefabHolder.Instance.prefabRails[(int)railType].name;
			Transform objGO = railGO.transform;

			// Parented under the axis, so the rail mesh follows it when the axis moves.
			objGO.parent = axisOfRotation;
			objGO.localPosition = Vector3.zero;
			objGO.localRotation = Quaternion.AngleAxis(offset, Vector3.down);
			objGO.localScale = Vector3.one;

			// Tips設定
			startTip = railGO.transform.Find("Tips/Start").GetComponent<Tip>();
			endTip = railGO.transform.Find("Tips/End").GetComponent<Tip>();
		}

		// createSpline
		public void createSpline() {
			// Turns the path to face back along the from direction of fromto.
			float offset = RailHelper.getDegree(RailHelper.getInverseDirection(fromto.from));

			// スプライン生成
			railPathGO = transform.Find("AxisOfRotation/RailPath").gameObject;
			railPathGO.transform.localPosition = Vector3.zero;
			railPathGO.transform.localRotation = Quaternion.AngleAxis(offset, Vector3.down);
			railPath = railPathGO.GetComponent<RailPath>();
			railPath.railType = railType;

		}

		//=============================
		//レール設置時の動作
		//=============================
		public void pinSetting () {
			// Tip attachment and the girder hit test run side by side with the same wait.
			StartCoroutine("_pinSetting");
			StartCoroutine("girderHitTest");
		}

		IEnumerator _pinSetting () {
			// Flags are reset before the tip triggers go on, so only hits in this window count.
			startHit = endHit = false;
			endHitCount = 0;
			Pin newPin = null;

			startTip.setTrigerOnOff(true);
			endTip.setTrigerOnOff(true);
			startTip.setColliderOnOFF(true);
			endTip.setColliderOnOFF(true);

			// During this wait, tipTriggerHit records what each tip touches.
			yield return new WaitForSeconds(waitSecond);

			// startTip はレールの方向(direction)で判定する
			if (startHit) {
				// 他のピンに繋げる処理
				Pin otherPin;
				// The start tip joins the pin that owns the tip it touched.
				otherPin = startOtherGO.GetComponent<Tip> ().belongPin;
				otherPin.AddTip (startTip);
				startTip.belongPin = otherPin;
			} else {
				// 新しくピンを作成
				int startLevel = 1;
				// A new start pin is always at level 1.
				GameObject newPinGO = PinBuilder.Instance.InstantiatePinObject (startTip.transform.position, startLevel, this.gameObject);
				Pin newPinTmp = newPinGO.GetComponent<Pin> ();
				newPinTmp.AddTip (startTip);
				startTip.belongPin = newPinTmp;
				newPin = newPinTmp;
			}

			// endTip
			if (endHit) {
				Pin otherPin;
				otherPin = endOtherGO.GetComponent<Tip>().belongPin;
				otherPin.AddTip(endTip);
				endTip.belongPin = otherPin;
			} else {
				// An unattached end keeps the start pin's level, going one up for U0/U1 and one
				// down for D0/D1. For example, a U1 rail from level 1 ends at level 2, which gets
				// one pillar.
				int endLevel = startTip.belongPin.level;
				if( railType == RAIL_TYPE.U0 || railType == RAIL_TYPE.U1 ){
					endLevel++;
				}else if(railType == RAIL_TYPE.D0 || railType == RAIL_TYPE.D1 ){
					endLevel--;
				}
				GameObject newPin2 = PinBuilder.Instance.InstantiatePinObject( endTip.transform.position , endLevel , this.gameObject);
				Pin newPin2Tmp = newPin2.GetComponent<Pin>();
				newPin2Tmp.AddTip(endTip);
				endTip.belongPin = newPin2Tmp;

				// Only a new end pin gets pillars.
				StartCoroutine( newPin2Tmp.addGirder() );

				// If both tips created pins, the end pin is the one passed to selectNextPin.
				newPin = newPin2Tmp;
			}

			startTip.setTrigerOnOff(false);
			endTip.setTrigerOnOff(false);
			setRailColliderOnOFF(true);

			if (newPin != null) {
				// ピンが作成されてたら、ピンを選択する。
				// ここでonSelectPin を呼び出しているので、tipをselect する。
				GameObject.Find("GameController").SendMessage("selectNextPin" , newPin , SendMessageOptions.DontRequireReceiver);
			}
		}
		// tipの当たり判定情報を取得する
		public void tipTriggerHit(GameObject tipGO , GameObject otherGO) {

			// Called from tip colliders during a probe. Repeated Start hits overwrite, so the last
			// one wins.
			if (tipGO.name == "Start") {
				startOtherGO = otherGO;
				startHit = true;
			}
			
			if (tipGO.name == "End") {

				// A second End hit fills endOtherGO2, which railTriggerTest checks when the end
				// reaches a pin holding two tips.
				if (endHitCount > 0) {
					endOtherGO2 = otherGO;
					endHit2 = true;
				}
				else {
					endOtherGO = otherGO;
					endHit = true;
				}
				endHitCount++;
			}



		}



		/// <summary>
		/// push girder botton to hist test all rails
		/// </summary>
		/// <returns>The hit test.</returns>
		public IEnumerator girderHitTest() {

			// Every RailCollider on the rail is flagged for the length of waitSecond and unflagged
			// afterwards.
			RailCollider[] cols = railGO.transform.Find("Collider").GetComponents<RailCollider>() ;

			foreach (RailCollider col in cols) {
				col.isGirderHitTest = true;
			}

			yield return new WaitForSeconds(waitSecond);

			foreach (RailCollider col in cols) {
				col.isGirderHitTest = false;
			}

		}





		// レール出現時のトリガー処理
		public IEnumerator railTriggerTest() {

			// レールのメッシュを非表示にする
			// 他のレールとの衝突情報を調べたいので、トリガー判定を設置している。
			// レールがメッシュ表示させていると、画面にめり込んだ状態で判定されてしまうために非表示とする。
			railGO.transform.Find("Mesh").gameObject.SetActive( false );

			setRailDispHitAreaColliderOnOFF(false);


			// Assumed usable until a check below rejects it.
			usableRail = true;
			hitRails = new List<GameObject>();
			// The TestRail layer decides which layers this probe can meet, according to the
			// project's physics settings.
			railGO.transform.Find("Collider").gameObject.layer = LayerMask.NameToLayer("TestRail");
			setRailTrigerOnOff( true );
			setRailColliderOnOFF(true);

			yield return new WaitForSeconds(waitSecond2);

			// レールのトリガー判定をOFF
			setRailColliderOnOFF(false);
			// A probe result of zero, one or more rail overlaps selects the branch below.
			setRailTrigerOnOff( false );

			// ヒット数から規定数かどうかを判定
			if (hitRails.Count == 0) {

				// ヒットしたオブジェクトがwallなら？
				// Wall上には設置不可
				usableRail = true;

				// With no rail overlap, a second tip probe checks the End tip. Touching a
				// WallCollider rejects the rail, and otherwise the touched pin is hidden unless
				// its rail is a slope.
				startHit = endHit = false;
				endHitCount = 0;
				
				startTip.setTrigerOnOff(true);
				startTip.setColliderOnOFF(true);
				endTip.setTrigerOnOff(true);
				endTip.setColliderOnOFF(true);

				yield return new WaitForSeconds(waitSecond2);

				if (endHit) {
					// 四角い大きな壁レールを排除する
					if (endOtherGO.name == "WallCollider") {
						usableRail = false;
					} else {

						// 坂道の場合はピンを非表示にしない
						if (!endOtherGO.GetComponent<Tip> ().getRail ().isSlope ()) {
							endOtherGO.GetComponent<Tip> ().belongPin.hidePin ();
						}
					}
				}
				
				startTip.setColliderOnOFF(false);
				startTip.setTrigerOnOff(false);
				endTip.setColliderOnOFF(false);
				endTip.setTrigerOnOff(false);


				
			} else if (hitRails.Count == 1) {

				// Exactly one overlap is accepted only when the End tip meets a tip there. The
				// rail is rejected if that pin already has three or more tips, or if the two
				// directions are neither equal nor inverse.
				startHit = endHit = false;
				endHitCount = 0;
				
				startTip.setTrigerOnOff(true);
				startTip.setColliderOnOFF(true);
				endTip.setTrigerOnOff(true);
				endTip.setColliderOnOFF(true);

				yield return new WaitForSeconds(waitSecond2);
				//endTip[end]に接触したオブジェクトがあった
				if (endHit) {

					// 分岐３になるものは配置不可
					if (endOtherGO.GetComponent<Tip> ().belongPin.tips.Count >= 3) {
						usableRail = false;
					} else if (endOtherGO.GetComponent<Tip> ().getWorldDirection () == endTip.getWorldDirection () ||
					           RailHelper.getInverseDirection (endOtherGO.GetComponent<Tip> ().getWorldDirection ()) == endTip.getWorldDirection ()) {

						if (endHitCount == 2) {		// 接続先のTipが2つ
							// With two tips at the target pin, neither this rail nor either target
							// rail may be a slope.
							if (isSlope ()) {
								usableRail = false;
								MyDebug.Log ("usableRail:" + usableRail);
							} 
							else if ( endOtherGO.GetComponent<Tip> ().getRail ().isSlope ()  ||
								endOtherGO2.GetComponent<Tip> ().getRail ().isSlope ()) {
								// 警告処理 排除する
								usableRail = false;
							} else {
								usableRail = true;
								endOtherGO.GetComponent<Tip> ().belongPin.hidePin ();
							}
						} else {
							if (endOtherGO.GetComponent<Tip> ().getRail ().isSlope ()) {
								usableRail = false;
								// 警告処理	排除する
							} else {
								// A slope joins a single non-slope tip only when the two tips face
								// opposite ways, and equal directions reject it.
								if (isSlope () ) {
									if (endOtherGO.GetComponent<Tip> ().getWorldDirection () == endTip.getWorldDirection ()) {
										usableRail = false;
									} else {
										usableRail = true;
										endOtherGO.GetComponent<Tip> ().belongPin.hidePin ();	
									}
								} else {
									usableRail = true;
									endOtherGO.GetComponent<Tip> ().belongPin.hidePin ();				
								}
							}
						}
					} else {
						usableRail = false;
					}




					
				} else {
					usableRail = false;
				}
				
				startTip.setColliderOnOFF(false);
				startTip.setTrigerOnOff(false);
				endTip.setColliderOnOFF(false);
				endTip.setTrigerOnOff(false);

			} else {
				// Two or more rail overlaps reject the rail.
				usableRail = false;
			}

			yield return null;
		}

		public void railTriggerHit( GameObject tipGO , GameObject otherGO ) {
			// The Rail of the hit collider sits three parents up, and overlaps with rails in
			// excludeRails are ignored.
			if (!excludeRails.Contains(otherGO.transform.parent.parent.parent.GetComponent<Rail> ())) {
				hitRails.Add(otherGO);
			}
		}
		
		public bool isSlope() {
			// The U0, U1, D0 and D1 types count as slopes.
			return railType == RAIL_TYPE.D0 || railType == RAIL_TYPE.D1 || railType == RAIL_TYPE.U0 || railType == RAIL_TYPE.U1;
		}

		public void setRailColliderOnOFF(bool val) {
			// Applies to every collider on the Collider child, not only the first.
			Collider[] cols = railGO.transform.Find("Collider").GetComponents<Collider>();
			foreach (Collider col in cols) {
				col.enabled = val;
			}
		}

		public void setRailTrigerOnOff(bool val) {
			Collider[] cols = railGO.transform.Find("Collider").GetComponents<Collider>();
			foreach (Collider col in cols) {
				col.isTrigger = val;
			}
		}




		//=========================================================
		// レールを白と赤く点滅させる動作
		//=========================================================
		public void setRailDispHitAreaColliderOnOFF(bool val) {
			railGO.transform.Find("RailDispHitArea").GetComponent<Collider>().enabled = val;
		}

		public void startBlink() {
			railGO.transform.Find("RailDispHitArea").GetComponent<DispHitArea>().Blink();
			lightState = LIGHT_STATE.BLINK;
		}

		public void startBlinkForWarning() {
			railGO.transform.Find("RailDispHitArea").GetComponent<DispHitArea>().BlinkForWarning();
			lightState = LIGHT_STATE.BLINK_FOR_WARNING;
			
		}
		
		public void stopBlink() {
			// Leaves a warning blink running. Only stopBlinkForWarning ends that kind.
			if (lightState != LIGHT_STATE.BLINK) {
				return;
			}

			railGO.transform.Find("RailDispHitArea").GetComponent<DispHitArea>().TurnOff();
			lightState = LIGHT_STATE.OFF;
		}
		
		public void stopBlinkForWarning() {
			if (lightState != LIGHT_STATE.BLINK_FOR_WARNING) {
				return;
			}

			railGO.transform.Find("RailDispHitArea").GetComponent<DispHitArea>().TurnOff();
			lightState = LIGHT_STATE.OFF;
		}



	}
}
