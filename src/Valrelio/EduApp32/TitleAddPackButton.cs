/*
 * Shows one add-on pack on the title screen. Start fills its description label in the player's
 * language, updateDisp sets the price label and button state from the Purchaser object and the
 * saved unlock flag, and click hands addpack_id to titleScript.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Valrelio.EduApp32
{
	public class TitleAddPackButton : MonoBehaviour
	{
		public TitleScript titleScript;

		public string addpack_id;

		public string product_name_ja;
		public string product_name_en;
		public string product_name_zh_TW;

		// Use this for initialization
		void Start ()
		{
			// Japanese is checked before Traditional Chinese, and every other locale falls back to
			// the English name.
			if (PlatformUtility.isJP()) {
				transform.Find (@"Desc").GetComponent<UILabel> ().text = product_name_ja;
			} else if (PlatformUtility.is_zh_TW()) {
				transform.Find (@"Desc").GetComponent<UILabel> ().text = product_name_zh_TW;
			} else {
				transform.Find (@"Desc").GetComponent<UILabel> ().text = product_name_en;
			}
		}

		public void updateDisp ()
		{
			if (PlatformUtility.is_zh_TW()) {
				transform.parent.Find(@"NEW").GetComponent<UISprite>().spriteName = "ic_NEW_zh_TW";
			}

			// iOS だと 太字に見えない問題があるので対策
			if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXEditor) {
				transform.Find (@"Price").GetComponent<UILabel> ().fontStyle = FontStyle.Bold;
			}

			var purchaser = GameObject.Find (@"Purchaser").GetComponent<Purchaser> ();

			// 初期化が終わってない場合
			if (!purchaser.IsInitialized ()) {
				this.GetComponent<UIButton> ().isEnabled = false;

				return;
			}

			// アンロック済の場合
			if (PlayerPrefs.GetInt (addpack_id, 0) == Define.prefValueUnlockInt) {
				this.GetComponent<UIButton> ().isEnabled = false;
				transform.Find (@"Price").GetComponent<UILabel> ().text = PlatformUtility.isJP () ? "購入済" : PlatformUtility.is_zh_TW () ? "購買完成" : "Purchased";

				return;
			}

			var price = purchaser.GetPrice (addpack_id);

			// When GetPrice returns null, the label shows a not-purchasable message and the
			// button's enabled state is left unchanged here.
			if (price == null) {
				transform.Find (@"Price").GetComponent<UILabel> ().text = PlatformUtility.isJP () ? "購入不可" : PlatformUtility.is_zh_TW () ? "不能購買" : "Discontinued";
			} else {
				transform.Find (@"Price").GetComponent<UILabel> ().text = price;
			}
		}

		// Update is called once per frame
		void Update ()
		{
		}

		public void click () 
		{
			if (titleScript != null) {
				titleScript.selectAddPack (addpack_id);
			}
		}
	}
}
