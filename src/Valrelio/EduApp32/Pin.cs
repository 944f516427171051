/*
 * Tracks the rail tips that meet at one joint of the track layout, and turns a joint with three
 * tips into a switch point. Rails register their tips through AddTip and drop them through
 * RemoveTip or onDeleteRail. When the third tip arrives, AddTip picks the master tip and the left
 * and right branches from the tips' world directions and from the destinations their rails report.
 * getConnectTip then uses those roles and switchState to route from one tip to the next, and
 * changeSwitchState flips switchState only when a short collider probe finds no wagon on the
 * point. The other methods swap pin and point visuals, spawn arrows on selection and stack girder
 * pillars under raised pins.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Valrelio.EduApp32
{
	public class Pin : MonoBehaviour {
	
		//===============================
		// public 変数宣言
		//===============================
		public List<Tip> tips;
		/// <summary>
		/// Set by AddTip when the third tip arrives and cleared by RemoveTip once two or fewer
		/// remain. It is the tip left over after a pair with matching world direction is found, and
		/// getConnectTip sends every other tip to it.
		/// </summary>
		public Tip pointTipMaster;
		/// <summary>
		/// Reached from the master tip when switchState is L. AddTip picks it from the destinations
		/// of the two non-master tips.
		/// </summary>
		public Tip pointTipBranchL;
		/// <summary>
		/// Reached from the master tip when switchState is R.
		/// </summary>
		public Tip pointTipBranchR;
		public Material offMaterial;
		public Material onMaterial;
		/// <summary>
		/// AddTip sets this to 0, 1 or 2 from the pair of branch destinations. For example, left
		/// plus right gives 0 and straight plus right gives 2.
		/// </summary>
		public int pointType;
		/// <summary>
		/// Passed in by PinBuilder. addGirder builds level minus one pillars, so levels below 2 get
		/// none.
		/// </summary>
		public int level;				// 0:0段, 1:1段, 2: 2段,...
		public bool hasGirder;			// 0段以外で柱を保持しているか？
		/// <summary>
		/// Null until addGirder builds pillars, and null again after removeGirders.
		/// </summary>
		GameObject[] girders;
		public float girderDegree;
		/// <summary>
		/// Cleared at the start of the switch coroutine and set by PointWagonCollider while the
		/// probe collider is enabled.
		/// </summary>
		public bool wagonHit;			// ポイントブロック出現時にトロッコがいた場合にトップされるようにはるために使用

		/// <summary>
		/// Probe window for the switch and girder coroutines: colliders are enabled, and the
		/// results are read after this delay.
		/// </summary>
		const float waitSecond = 0.03f;
		const float waitSecond2 = 0.03f;
		//===============================
		// private 変数宣言
		//===============================
		public SWITCH_STATE switchState = SWITCH_STATE.R;
		public enum SWITCH_STATE
		{
			L,
			R
		}
		
		//===============================
		// unity基本関数
		//===============================
		void Awake () 
		{
			// Each pin starts with an empty tip list before any rail calls AddTip.
			tips = new List<Tip>();
		}
		
		// Use this for initialization
		void Start () 
		{
		}
		
		// Update is called once per frame
		void Update () 
		{
		}
		

		//===============================
		// public 関数定義
		//===============================
		public void AddTip(Tip t)
		{
			tips.Add(t);

			// Point setup runs only at the moment the count reaches exactly three.
			if (tips.Count == 3) { 
				// ポイントの設定

				Tip nosashi = null;
				Tip shibasaki = null;
				
				// The two tips that face the same world direction become the branches, and the
				// remaining tip becomes the master. For example, if tips[0] and tips[1] face the
				// same way, tips[2] is the master.
				if (tips[0].getWorldDirection() == tips[1].getWorldDirection()) {
					pointTipMaster = tips[2];
					nosashi = tips[0];
					shibasaki = tips[1];
				}
				else if (tips[1].getWorldDirection() == tips[2].getWorldDirection()) {
					pointTipMaster = tips[0];
					nosashi = tips[1];
					shibasaki = tips[2];
				}
				else {
					pointTipMaster = tips[1];
					nosashi = tips[2];
					shibasaki = tips[0];
				}

				// Each branch rail reports its destination relative to the tip at this pin.
				// getDestinationFromTip inverts the destination for an End tip, so both branches
				// are seen from the same side.
				DESTINATION nosashiDest = nosashi.getRail().getDestinationFromTip(nosashi);
				DESTINATION shibasakiDest = shibasaki.getRail().getDestinationFromTip(shibasaki);
				
				// Sorts the two branch tips into left and right, so the tip heading further left
				// becomes BranchL. For example, STRAIGHT with TURNRIGHT puts the straight tip on
				// L, and TURNRIGHT with TURNLEFT puts the left-turning tip on L.
				switch(nosashiDest) {
				case DESTINATION.TURNLEFT:
					switch(shibasakiDest) {
					case DESTINATION.TURNLEFT:	// ←
						// When both branches turn left, the first tip's rail type breaks the tie
						// and a C0_L or C0_R rail goes to BranchL. In the both-right case below, a
						// C0 rail goes to BranchR instead.
						if (nosashi.getRail().railType == RAIL_TYPE.C0_L || nosashi.getRail().railType == RAIL_TYPE.C0_R ) {
							pointTipBranchL = nosashi;
							pointTipBranchR = shibasaki;
						}
						else {
							pointTipBranchL = shibasaki;
							pointTipBranchR = nosashi;
						}
						pointType = 1;
						break;
					case DESTINATION.STRAIGHT:	// ↑
						pointTipBranchL = nosashi;
						pointTipBranchR = shibasaki;
						pointType = 1;
						break;
					case DESTINATION.TURNRIGHT:	// →
						pointTipBranchL = nosashi;
						pointTipBranchR = shibasaki;
						pointType = 0;
						break;
					}
					break;
				case DESTINATION.STRAIGHT:
					switch(shibasakiDest) {
					case DESTINATION.TURNLEFT:	// ←
						pointTipBranchL = shibasaki;
						pointTipBranchR = nosashi;
						pointType = 1;
						break;
					case DESTINATION.STRAIGHT:	// ↑
						MyDebug.Log("Both Tips is STRAIGHT!");
						pointType = 0;
						break;
					case DESTINATION.TURNRIGHT:	// →
						pointTipBranchL = nosashi;
						pointTipBranchR = shibasaki;
						pointType = 2;
						break;
					}
					break;
				case DESTINATION.TURNRIGHT:
					switch(shibasakiDest) {
					case DESTINATION.TURNLEFT:	// ←
						pointTipBranchL = shibasaki;
						pointTipBranchR = nosashi;
						pointType = 0;
						break;
					case DESTINATION.STRAIGHT:	// ↑
						pointTipBranchL = shibasaki;
						pointTipBranchR = nosashi;
						pointType = 2;
						break;
					case DESTINATION.TURNRIGHT:	// →
						if (nosashi.getRail().railType == RAIL_TYPE.C0_L || nosashi.getRail().railType == RAIL_TYPE.C0_R ) {
							pointTipBranchL = shibasaki;
							pointTipBranchR = nosashi;
						}
						else {
							pointTipBranchL = nosashi;
							pointTipBranchR = shibasaki;
						}
						pointType = 2;
						break;
					}
					break;
				}

				// 左右分岐のとき直線で出ないように、向きを設定する
				float degree = RailHelper.getDegree(RailHelper.getInverseDirection(pointTipMaster.getWorldDirection()));
				Transform objPointGO = transform.Find("Point");
				objPointGO.localRotation = Quaternion.AngleAxis(degree, Vector3.down);
			}
		}
		
		public void RemoveTip(Tip t)
		{
			tips.Remove(t);

			// With fewer than three tips the point roles are dropped, so getConnectTip and
			// isBranch fall back to two-tip behaviour.
			if (tips.Count <= 2) {
				pointTipMaster = null;
				pointTipBranchL = null;
				pointTipBranchR = null;
			}
		}

		/// <summary>
		/// Collects every other tip whose world direction is opposite to the given tip's. The list
		/// is empty when no tip faces the opposite way.
		/// </summary>
		public List<Tip> getOppositeTips( Tip _tip )
		{
			List<Tip> opposite_tips = new List<Tip>();

			foreach( Tip tip in tips ) {

				// 自分自身はのぞく
				if (tip == _tip) {
					continue;
				}

				if (RailHelper.isOppositeDirection(tip.getWorldDirection() , _tip.getWorldDirection())) {
					opposite_tips.Add(tip);
				}
			}
			return opposite_tips;
		}

		/// <summary>
		/// 対面のTipを取得する（2つのTipのペアのみ対象）
		/// </summary>
		/// <returns>The opposite tip.</returns>
		/// <param name="_tip">Tip.</param>
		public Tip getOppositeTip( Tip _tip )
		{
			if (tips.Count != 2) {
				return null;
			}

			if (tips[0] == _tip) {
				return tips[1];
			}
			else {
				return tips[0];
			}
		}

		// 斜面レールがぶら下げられているか？
		public bool isExistSlope() {
			bool result = false;
			// Stops at the first tip whose rail has an UP or DOWN destination.
			foreach(Tip tip in tips) {
				if (tip.getRail().destination == DESTINATION.DOWN || tip.getRail().destination == DESTINATION.UP) {
					result = true;
					break;
				}
			}
			return result;
		}


		public List<Rail>getRails()
		{
			List<Rail> rails = new List<Rail>();
			foreach(Tip tip in tips) {
				// Contains keeps each rail at most once in the result.
				if (!rails.Contains(tip.getRail())) {
					rails.Add(tip.getRail());
				}
			}
			return rails;
		}
		
		/// <summary>
		/// Get the tip connected to current
		/// </summary>
		/// <returns></returns>
		public Tip getConnectTip(Tip current) {
			// A pin with no tips or a single tip has nothing to connect to.
			if (tips.Count < 2) {
				return null;
			}

			// A two-tip joint links its tips directly. The result is null only when both entries
			// equal current.
			if (tips.Count == 2) {
				for (int i = 0 ; i < tips.Count ; i++) {
					if (tips[i] != current) {
						return tips[i];
					}
				}
				return null;
			}

			// At a point, every branch tip leads to the master, and the master leads to the branch
			// that switchState selects. For example, state L sends traffic arriving at the master
			// onto pointTipBranchL.
			if (current != pointTipMaster) {
				return pointTipMaster;
			}
			else if (switchState == SWITCH_STATE.L) {
				return pointTipBranchL;
			}
			else {
				return pointTipBranchR;
			}
		}
		
		/// <summary>
		/// This pin is point
		/// </summary>
		/// <returns></returns>
		public bool isPoint() {
			return tips.Count == 3;
		}
		
		/// <summary>
		/// This Tip is masterTip
		/// </summary>
		/// <returns>true if current is the master tip.</returns>
		/// <param name="current">Current.</param>
		public bool isBranch(Tip current) {
			// Returns true only for the master tip of a pin with three or more tips.
			if (tips.Count <= 2) {
				return false;
			}
			
			if (current == pointTipMaster) {
				return true;
			}
			else {
				return false;
			}
		}



		//===============================
		// public 関数定義
		//===============================
		public void onDeleteRail(Tip t) {
			// Removing the last tip destroys the pin object along with its child visuals.
			RemoveTip(t);

			if (tips.Count <= 0) {
				Destroy(gameObject);
			}
		}

		/// <summary>
		/// Highlights the ball and asks the GameController to run destroyHitTest. A pin with one or
		/// two tips also spawns direction arrows, while a point gets none.
		/// </summary>
		public void selectPin( bool playSound ) {
			Transform ballGO = transform.Find("Pin/Ball");
			ballGO.GetComponent<MeshRenderer>().material = onMaterial;
			GameObject.Find("GameController").SendMessage("destroyHitTest", SendMessageOptions.DontRequireReceiver);

			// Sound plays only when the pin holds a tip and the caller asks for it.
			if (tips.Count >= 1 && playSound ) {
				SoundManager.Instance.playSE(SoundManager.Instance.se_ObjSelect);
			}

			if (tips.Count >= 3) {
			}
			else if (tips.Count >= 1) {

				// tips[0] に対して矢印を作成　tips[0]の方向に対して矢印を１つ出すだけならこれだけでよい
				GameObject arrowsGo = ArrowsBuilder.Instance.InstantiateArrowsObject( transform.position , tips[0].getWorldDirection() , this , tips[0] );
				Arrows arrows = arrowsGo.GetComponent<Arrows>();
				arrows.showArrows();


				// tipが2つあり逆方向になっている場合は、新たに矢印を作成する
				if (tips.Count == 2) {
					if (RailHelper.isOppositeDirection(tips[0].getWorldDirection() , tips[1].getWorldDirection())) {
						arrowsGo = ArrowsBuilder.Instance.InstantiateArrowsObject( transform.position , tips[1].getWorldDirection() , this , tips[1] );
						arrows = arrowsGo.GetComponent<Arrows>();
						arrows.showArrows();
					}
				}

			}
		}

		
		public void deselectPin() {
			Transform ballGO = transform.Find("Pin/Ball");
			ballGO.GetComponent<MeshRenderer>().material = offMaterial;
		}

		// ピンを表示
		public void showPin() {

			// A point disables the bar and ball renderers and their colliders, so neither can be
			// seen or hit.
			if (isPoint()) {
				// ポイント（分岐）の場合はピンを非表示にしてポイントブロックを表示する
				transform.Find("Pin/Bar").GetComponent<MeshRenderer>().enabled = false;
				transform.Find("Pin/Ball").GetComponent<MeshRenderer>().enabled = false;
				transform.Find("Pin/Bar").GetComponent<CapsuleCollider>().enabled = false;
				transform.Find("Pin/Ball").GetComponent<SphereCollider>().enabled = false;

				showPoint();

			}
			else {
				transform.Find("Pin/Bar").GetComponent<MeshRenderer>().enabled = true;
				transform.Find("Pin/Ball").GetComponent<MeshRenderer>().enabled = true;
				transform.Find("Pin/Bar").GetComponent<CapsuleCollider>().enabled = true;
				transform.Find("Pin/Ball").GetComponent<SphereCollider>().enabled = true;
			}

		}

		// ピンを非表示
		public void hidePin() {
			transform.Find("Pin/Bar").GetComponent<MeshRenderer>().enabled = false;
			transform.Find("Pin/Ball").GetComponent<MeshRenderer>().enabled = false;
			transform.Find("Pin/Bar").GetComponent<CapsuleCollider>().enabled = false;
			transform.Find("Pin/Ball").GetComponent<SphereCollider>().enabled = false;
		}


		// ポイントブロックを表示
		public void showPoint() {
			transform.Find("Point").gameObject.SetActive(true);
		}
		// ポイントブロックを非表示
		public void hidePoint() {
			transform.Find("Point").gameObject.SetActive(false);
		}
	
		public void changeSwitchState() {
			// Runs as a coroutine because the wagon check must wait for physics before wagonHit is
			// read.
			StartCoroutine(_changeSwitchState());
		}
		IEnumerator _changeSwitchState()
		{
			// wagonHit is cleared before the probe collider is enabled, so only contacts during
			// this probe count.
			wagonHit = false;
			transform.Find("Point/PointWagonCollider").GetComponent<Collider>().enabled = true;
			yield return new WaitForSeconds(waitSecond);

			// After waitSecond the probe is disabled, and any trigger from PointWagonCollider
			// during the window has already set wagonHit.
			transform.Find("Point/PointWagonCollider").GetComponent<Collider>().enabled = false;
			if (wagonHit) {
				// トロッコがいたので、無効
				SoundManager.Instance.playSE(SoundManager.Instance.se_common_error);
			}
			else {
				SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);

				// Toggles the state and moves PointSwitch to match: L becomes R through TurnRight,
				// and R becomes L through TurnLeft.
				if (switchState == SWITCH_STATE.L) {
					switchState = SWITCH_STATE.R;
					transform.Find("Point/PointCollider").GetComponent<PointSwitch>().TurnRight();
				} else {
					switchState = SWITCH_STATE.L;
					transform.Find("Point/PointCollider").GetComponent<PointSwitch>().TurnLeft();
				}
			}

		}


		/// <summary>
		/// Builds pillars facing tips[0], so the pin needs at least one tip. hitGirder is reset
		/// after building, and if something sets it during the wait, the pillars are removed again.
		/// </summary>
		public IEnumerator addGirder()
		{
			addGirder( RailHelper.getDegree(tips[0].getWorldDirection()) );
			hitGirder = false;
			yield return new WaitForSeconds(waitSecond);

			if (hitGirder) {
				removeGirders();
			}
		}

		// girder柱作成処理
		public void addGirder( float degree )
		{
			// Only level 2 and above gets pillars. For example, level 3 makes two pillars at local
			// heights 0 and -3.5.
			if( level >= 2 ){
				GameObject girderGo = null;
				Transform objGo = null;

				girders = new GameObject[level-1];

				for( int i = 0; i < level-1; i++ ){
					girderGo =Instantiate( PrefabHolder.Instance.girderPrefab);
					girders[i] = girderGo;
					girderGo.name = PrefabHolder.Instance.girderPrefab.name;
					objGo = girderGo.transform;
					objGo.parent = gameObject.transform;
					objGo.localRotation = Quaternion.AngleAxis(degree, Vector3.down);
					objGo.localPosition = new Vector3(0, -3.5f * i, 0);
					objGo.localScale = Vector3.one;
				}
				hasGirder = true;
				girderDegree = degree;
			}

		}
	
		// girder柱戻し処理
		public void removeGirders()
		{
			// Does nothing without pillars, and clears the array after destroying them.
			if( hasGirder ){
				for( int i = 0; i < girders.Length; i++ ){
					Destroy (girders[i]);
				}
				hasGirder = false;
				girders = null;
			}
		}

		/// <summary>
		/// Reset by the addGirder coroutine and read after its wait. A true value removes the new
		/// pillars.
		/// </summary>
		public bool hitGirder;
	}
}
