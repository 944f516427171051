/*
 * One attachment choice in a selection list: Start fills its sprites and badge count, click passes
 * its id to a UIScript, and setSelected shows the red highlight only when the given id equals its
 * own.
 */
using UnityEngine;
using Valrelio.EduApp32;

namespace Valrelio.EduApp32 {
	public class RailAttachmentSelectButton : MonoBehaviour {
		public UnityEngine.Object uiscript;
		public string id;
		public string icon;
		public int badge;

		// Use this for initialization
		void Start () {
			// With no icon, the Gray sprite and the New marker keep their prefab settings.
			if (icon != null) {
				transform.Find ("Gray").GetComponent<UISprite> ().spriteName = "RailAttachment_" + icon;
				transform.Find ("New").GetComponent<UISprite> ().enabled = false;
			}
			transform.Find ("BadgeCircle/Badge").GetComponent<UILabel> ().text = badge.ToString ();
		}
	
		// Update is called once per frame
		void Update () {
		
		}

		public void click() {
			if (uiscript != null && uiscript is UIScript) {
				((UIScript)uiscript).railAttachmentSelectButton (id);
			}
		}

		public void setSelected(string selectedId) {
			if (selectedId == id) {
				transform.Find ("Red").GetComponent<UISprite> ().enabled = true;
			} else {
				transform.Find ("Red").GetComponent<UISprite> ().enabled = false;
			}
		}
	}
}
