/*
 * UI button component that shows a train icon and a badge count. On tap it passes its id to the
 * UIScript or TutorialController held in uiscript, and setSelected shows the red highlight only
 * when the given id matches its own.
 */
using UnityEngine;

//列車選択用UIボタンに付けるコンポーネント

namespace Valrelio.EduApp32{
	public class TrainSelectButton : MonoBehaviour {
		public Object uiscript;
		public string id;
		public string icon;
		public int badge;

		// Use this for initialization
		void Start () {
			//デフォルトだと列車ID=01になっているので、アイコンを設定することでIDを実機用に見せかける
			if (icon != null) {
				transform.Find ("Gray").GetComponent<UISprite> ().spriteName = "Train_" + icon;
				transform.Find ("New").GetComponent<UISprite> ().enabled = false;
			}
			transform.Find ("BadgeCircle/Badge").GetComponent<UILabel> ().text = badge.ToString();
		}
		
		// Update is called once per frame
		void Update () {
		
		}

        //ボタンをタップしたときの処理
		public void click(){
			// uiscript is tested against each type at run time; an object of any other type makes
			// the tap do nothing.
			if (uiscript != null) {
				if(uiscript is UIScript){
					((UIScript)uiscript).trainSelectButton (id);
				}else if(uiscript is TutorialController){
					((TutorialController)uiscript).trainSelectButton (id);
				}
			}
		}

		//列車選択用UIボタンが選択状態であるかどうか
		public void setSelected(string selectedId){
			if (selectedId == id) {
				transform.Find ("Red").GetComponent<UISprite> ().enabled = true;
			} else {
				transform.Find ("Red").GetComponent<UISprite> ().enabled = false;
			}
		}

	}
}
