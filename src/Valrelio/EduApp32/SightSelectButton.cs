/*
 * Drives one selectable button. On start it applies the configured icon, hides the "New" marker
 * and shows the badge count. A click passes the button's id to the UIScript, and setSelected shows
 * the red highlight only on the button whose id matches.
 */
using UnityEngine;

namespace Valrelio.EduApp32 {
    public class SightSelectButton : MonoBehaviour {
        public UIScript uiscript;
        public string id;
        public string icon;
        public int badge;

        void Start() {
            // The "New" marker is hidden only when an icon is assigned; with a null icon, both the
            // gray sprite and the marker stay as set in the scene.
            if (icon != null) {
                transform.Find("Gray").GetComponent<UISprite> ().spriteName = icon;
                transform.Find ("New").GetComponent<UISprite> ().enabled = false;
            }
            transform.Find("BadgeCircle/Badge").GetComponent<UILabel>().text = badge.ToString();
        }

        void Update() {
        }

        public void click(){
            if (uiscript != null) {
                uiscript.sightSelectButton (id);
            }
        }

        public void setSelected(string selectedId){
            if (selectedId == this.id) {
                transform.Find ("Red").GetComponent<UISprite> ().enabled = true;
            } else {
                transform.Find("Red").GetComponent<UISprite>().enabled = false;
            }
        }
    }
}
