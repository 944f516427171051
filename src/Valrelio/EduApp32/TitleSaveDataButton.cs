/*
 * Displays one save slot on the title screen. setData fills the title, play time and thumbnail
 * from a WorldMeta and remembers its world_id, which click and edit then pass to titleScript.
 */
using UnityEngine;
using System.IO;

namespace Valrelio.EduApp32
{
	public class TitleSaveDataButton : MonoBehaviour
	{
		public TitleScript titleScript;
		
		private string world_id;

		// Use this for initialization
		void Start ()
		{
		}
		
		// Update is called once per frame
		void Update ()
		{
		}

		public void setData(WorldMeta wm)
		{
			world_id = wm.world_id;

			transform.Find (@"Text_Title").GetComponent<UILabel> ().text = wm.user_title;

			// Play seconds are split into hours, minutes and seconds, so 3725 gives 1, 2 and 5,
			// shown as 01:02:05. D2 only pads, so 100 hours or more prints three digits.
			int play_sec_h = wm.play_sec / 3600;
			int play_sec_m = (wm.play_sec % 3600) / 60;
			int play_sec_s = (wm.play_sec % 3600) % 60;

			var play_sec_disp = string.Format( @"{0:D2}:{1:D2}:{2:D2}", play_sec_h, play_sec_m, play_sec_s);
			transform.Find (@"Text_Time").GetComponent<UILabel> ().text = @"TIME " + play_sec_disp;

			var path = Define.path_save_data_dir + wm.world_id + ".png";

			var ui_tex = transform.Find (@"Thumb").GetComponent<UITexture> ();

			// The thumbnail is a PNG named after world_id in the save directory. LoadImage
			// replaces the 0x0 texture's size with the image's size.
			byte[] imageBytes = File.ReadAllBytes (path);
			Texture2D t = new Texture2D (0, 0);
			t.LoadImage (imageBytes);

			var width = t.width;
			var height = t.height;

			ui_tex.mainTexture = t;	
			ui_tex.SetDimensions (width, height);
		}

		public void click () 
		{
			if (titleScript != null) {
				titleScript.selectSaveData (world_id);
			}
		}

		public void edit()
		{
			if (titleScript != null) {
				titleScript.editSaveData(world_id);
			}
		}

	}
}
