/*
 * Controls one car of a train. setup binds the car to a RailPath through its RailPathController
 * and builds three alternative bodies (lead, middle, rear), and the display methods keep at most
 * one of them active. Direction is tracked in three places: wagon_direction, which
 * setWagonDirection flips; currentReverse, which OnHanten toggles; and the controller's Direction,
 * which is what the other methods write. setup must run before the body and direction methods, and
 * Start before the button methods, since those fields start out null.
 */
using UnityEngine;

//客車を表すコンポーネント

namespace Valrelio.EduApp32{
	public class Wagon : MonoBehaviour {
		/// <summary>
		/// Setter-only; forwards the value to the WagonCollider under Body, where canPlay gates end
		/// detection and hitTesting gates hit marking.
		/// </summary>
		public bool canPlay {
			set{
				transform.Find ("AxisOfRotation/Body/WagonCollider").GetComponent<WagonCollider>().canPlay = value;
			}
		}
		public bool hitTesting {
			set{
				transform.Find ("AxisOfRotation/Body/WagonCollider").GetComponent<WagonCollider>().hitTesting = value;
			}
		}
		private GameObject lead;
		private GameObject middle;
		private GameObject rear;
		private GameObject forwardButton;
		private GameObject backButton;

		private int wagon_direction = 1;
		public bool initialReverse;
		public bool currentReverse;
		public RailPathController railPathController;

		// Use this for initialization
		void Start () {
			forwardButton = transform.Find ("AxisOfRotation/BtnDirectionForward").gameObject;
			backButton = transform.Find ("AxisOfRotation/BtnDirectionBack").gameObject;
		}
		
		// Update is called once per frame
		void Update () {
		}

		// 客車の動作設定
		public RailPath setup(RailPath _path, float railPathPosition, string trainId,bool isReverse, bool isLeadWagon){
			// currentReverse starts equal to isReverse and is toggled by OnHanten, while
			// initialReverse keeps the value given to setup.
			initialReverse = isReverse;
			currentReverse = initialReverse;

			if (isReverse) {
				wagon_direction = -1;
			}else{
				wagon_direction = 1;
			}

			railPathController = this.GetComponent<RailPathController>();
			railPathController.targetPath = _path;
			railPathController.distance = railPathPosition;

			// Prefab names are the train id plus a suffix: _03 for lead, _02 for middle and _01
			// for rear, so id Type05 looks up Type05_03, Type05_02 and Type05_01. All three bodies
			// are created inactive, and one is then shown.
			lead = this.createWagonBody (trainId + "_03");
			middle = this.createWagonBody (trainId + "_02");
			rear = this.createWagonBody (trainId + "_01");

			if (isLeadWagon) {
				lead.SetActive (true);
			} else {
				rear.SetActive (true);
			}
			return _path;
		}

		//客車本体の見た目のパラメータを設定
		private GameObject createWagonBody(string prefabName){
			// Find returns null when no prefab has that name, and Instantiate then throws, so each
			// train id needs all three suffixed prefabs in PrefabHolder.
			GameObject prefab = PrefabHolder.Instance.wagonTypePrefabs.Find (delegate(GameObject item) {
				return (item.name == prefabName);
			});
			GameObject instancedObject = GameObject.Instantiate (prefab);
			instancedObject.name = prefab.name;
			instancedObject.transform.parent = this.transform.Find ("AxisOfRotation/Body");
			instancedObject.transform.localPosition = Vector3.zero;
			instancedObject.transform.localRotation = Quaternion.identity;
			instancedObject.SetActive (false);
			return instancedObject;
		}

		// 客車指定方向をセット
		public void setWagonDirection(bool prepareReverse){
			if (prepareReverse) {
				// Each call with true flips the stored value, from 1 to -1 and back again on a
				// second true call; a call with false just reapplies the stored value to the
				// controller.
				this.wagon_direction *= -1;
			}
			this.railPathController.Direction = wagon_direction;
		}

		// 客車向き指定
		public void setDirection(int direction){
			// While the car is turned round the requested direction is inverted, so
			// setDirection(1) on a reversed car sets the controller to -1.
			if (this.currentReverse) {
				direction *= -1;
			}
			this.railPathController.Direction = direction;
		}

		//客車向き取得
		public int getDirection(){
			return this.railPathController.Direction;
		}

		//客車向きを逆にセット
		public void setOppositeDirection(){
			int direction = this.railPathController.Direction;
			direction *= -1;
			this.railPathController.Direction = direction;
			MyDebug.Log ("setOppositeDirection. wagonDirection:" + direction);
		}

		//客車速度セット
		public void setSpeed(float speed){
			// Direction is saved before the speed change and written back after it, so the
			// controller still holds its earlier Direction when this returns.
			int direction = this.railPathController.Direction;
			this.railPathController.speed = speed;
			this.railPathController.Direction = direction;
		}

		//客車を180度回転
		public void OnHanten(){
			this.transform.Find ("AxisOfRotation").Rotate (new Vector3(0,180,0));
			currentReverse = !currentReverse;
		}

		// 一つ先の客車を取得
		public Wagon goForward(){
			// The result comes from the Train on the parent object; this wagon is not passed in,
			// so the parent Train decides which car is returned.
			return this.transform.parent.GetComponent<Train> ().goForward ();
		}

		// 一つ手前の客車を取得
		public Wagon goBack(){
			return this.transform.parent.GetComponent<Train> ().goBack ();
		}

		// 客車に先頭用ボディを表示
		public void dispLead(){
			lead.SetActive (true);
			middle.SetActive (false);
			rear.SetActive (false);
		}

		// 客車に中間用ボディを表示
		public void dispMiddle(){
			lead.SetActive (false);
			middle.SetActive (true);
			rear.SetActive (false);
		}

		// 客車に最後用ボディを表示
		public void dispRear(){
			lead.SetActive (false);
			middle.SetActive (false);
			rear.SetActive (true);
		}

		// 客車ボティをすべて非表示にする
		public void hideLeadMiddleRear(){
			lead.SetActive (false);
			middle.SetActive (false);
			rear.SetActive (false);
		}

		// 客車の列車進行方向を示す矢印の向きを変更
		public void setDirectionArrow(int direction){
			// 1 shows the forward arrow with the back-off arrow, -1 shows the back arrow with the
			// forward-off arrow, and any other value, such as 0, shows only the two off arrows.
			if (direction == 1) {
				transform.Find ("AxisOfRotation/DirectionArrowForward").gameObject.SetActive (true);
				transform.Find ("AxisOfRotation/DirectionArrowBack").gameObject.SetActive (false);
				transform.Find ("AxisOfRotation/DirectionArrowForwardOff").gameObject.SetActive (false);
				transform.Find ("AxisOfRotation/DirectionArrowBackOff").gameObject.SetActive (true);
			}else if (direction == -1) {
				transform.Find ("AxisOfRotation/DirectionArrowForward").gameObject.SetActive (false);
				transform.Find ("AxisOfRotation/DirectionArrowBack").gameObject.SetActive (true);
				transform.Find ("AxisOfRotation/DirectionArrowForwardOff").gameObject.SetActive (true);
				transform.Find ("AxisOfRotation/DirectionArrowBackOff").gameObject.SetActive (false);
			} else {
				transform.Find ("AxisOfRotation/DirectionArrowForward").gameObject.SetActive (false);
				transform.Find ("AxisOfRotation/DirectionArrowBack").gameObject.SetActive (false);
				transform.Find ("AxisOfRotation/DirectionArrowForwardOff").gameObject.SetActive (true);
				transform.Find ("AxisOfRotation/DirectionArrowBackOff").gameObject.SetActive (true);
			}
		}

		// 客車の列車進行方向を示す矢印を非表示にする
		public void hideDirectionArrow(){
			transform.Find ("AxisOfRotation/DirectionArrowForward").gameObject.SetActive (false);
			transform.Find ("AxisOfRotation/DirectionArrowBack").gameObject.SetActive (false);
			transform.Find ("AxisOfRotation/DirectionArrowForwardOff").gameObject.SetActive (false);
			transform.Find ("AxisOfRotation/DirectionArrowBackOff").gameObject.SetActive (false);
		}

        //「進む」ボタンを表示
		public void ShowForwardButton(){
			forwardButton.GetComponent<Renderer>().enabled = true;
			forwardButton.GetComponent<Collider>().enabled = true;
		}
		//「戻る」ボタンを表示
		public void ShowBackButton(){
			backButton.GetComponent<Renderer> ().enabled = true;
			backButton.GetComponent<Collider> ().enabled = true;
		}
		//ボタンを非表示
		public void HideButton(){
			// Colliders are disabled along with the renderers, so hidden buttons can no longer be
			// hit by raycasts.
			forwardButton.GetComponent<Renderer>().enabled = false;
			backButton.GetComponent<Renderer>().enabled = false;
			forwardButton.GetComponent<Collider>().enabled = false;
			backButton.GetComponent<Collider>().enabled = false;
		}
	}
}
