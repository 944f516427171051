/*
 * Shows one template choice on the title screen, picking its artwork and NEW badge sprites by
 * locale in Start and passing template_id to titleScript on click.
 */
using UnityEngine;

namespace Valrelio.EduApp32
{
	public class TitleTemplateButton : MonoBehaviour
	{
		public TitleScript titleScript;
		
		public string template_id;

		// Use this for initialization
		void Start ()
		{
			// Sprite names are template_id plus a locale suffix: none for Japanese, _zh_TW or _en
			// otherwise, so a template "t1" in English uses "t1_en".
			if (PlatformUtility.isJP ()) {
				transform.Find (@"Sprite").GetComponent<UISprite> ().spriteName = template_id + @"";
				transform.Find (@"NEW").GetComponent<UISprite> ().spriteName = "ic_NEW";
			} else if (PlatformUtility.is_zh_TW ()) {
				transform.Find (@"Sprite").GetComponent<UISprite> ().spriteName = template_id + @"_zh_TW";
				transform.Find (@"NEW").GetComponent<UISprite> ().spriteName = "ic_NEW_zh_TW";
			} else {
				transform.Find (@"Sprite").GetComponent<UISprite> ().spriteName = template_id + @"_en";
				transform.Find (@"NEW").GetComponent<UISprite> ().spriteName = "ic_NEW";
			}
		}
		
		// Update is called once per frame
		void Update ()
		{
		}

		public void click () 
		{
			if (titleScript != null) {
				titleScript.selectTemplate (template_id);
			}
		}
	}
}
