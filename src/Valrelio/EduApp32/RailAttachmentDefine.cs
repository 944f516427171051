/*
 * Keeps the catalog of rail attachments: each entry names an attachment, the rail shapes it can
 * sit on and whether it belongs on ground-level or raised track. One shared instance is rebuilt
 * from scratch by updateDefine, which always adds the base set and adds each pack's entries only
 * when the PlayerPrefs key named after that product holds Define.prefValueUnlockInt, so Purchaser
 * calls it after every unlock or refund. getUsableAttachementIds then filters the catalog for one
 * rail type and level.
 */
using UnityEngine;
using System.Collections.Generic;
using Valrelio.EduApp32;

namespace Valrelio.EduApp32 {
	public class RailAttachmentParam {
		public string id;
		/// <summary>
		/// Several rail types may be listed; each element equal to the queried type adds the id
		/// once.
		/// </summary>
		public RAIL_TYPE[] rail_types;
		public ATTACHEMENT_TYPE attachement_type;
		
		public RailAttachmentParam(string id,RAIL_TYPE[] rail_types,ATTACHEMENT_TYPE attachement_type){
			this.id=id;
			this.rail_types=rail_types;
			this.attachement_type=attachement_type;
		}
	}

	public class RailAttachmentDefine {
		public List<RailAttachmentParam> railAttachmentParams;

		/// <summary>
		/// Built by the static initializer, so the constructor's updateDefine reads PlayerPrefs on
		/// the first use of the class.
		/// </summary>
		private static RailAttachmentDefine _singleInstance=new RailAttachmentDefine();

		public static RailAttachmentDefine Instance {
			get {
				return _singleInstance;
			}
		}

		public RailAttachmentDefine () {
			updateDefine ();
		}

		public void updateDefine() {
			// A new list replaces the old one instead of clearing it, so a list a caller took
			// before the rebuild keeps the old entries.
			railAttachmentParams=new List<RailAttachmentParam>();
			railAttachmentParams.Add(new RailAttachmentParam("Bridge",new RAIL_TYPE[]{RAIL_TYPE.S0},ATTACHEMENT_TYPE.NOT_GROUND));
			railAttachmentParams.Add(new RailAttachmentParam("Platform",new RAIL_TYPE[]{RAIL_TYPE.S0},ATTACHEMENT_TYPE.GROUND));
			railAttachmentParams.Add(new RailAttachmentParam("Station",new RAIL_TYPE[]{RAIL_TYPE.S0},ATTACHEMENT_TYPE.GROUND));
			railAttachmentParams.Add(new RailAttachmentParam("Tunnel_S0",new RAIL_TYPE[]{RAIL_TYPE.S0},ATTACHEMENT_TYPE.GROUND));
			railAttachmentParams.Add(new RailAttachmentParam("Tunnel_S1",new RAIL_TYPE[]{RAIL_TYPE.S1},ATTACHEMENT_TYPE.GROUND));
			railAttachmentParams.Add(new RailAttachmentParam("Tunnel_S2",new RAIL_TYPE[]{RAIL_TYPE.S2},ATTACHEMENT_TYPE.GROUND));
			railAttachmentParams.Add(new RailAttachmentParam("Tunnel_C0_R",new RAIL_TYPE[]{RAIL_TYPE.C0_R},ATTACHEMENT_TYPE.GROUND));
			railAttachmentParams.Add(new RailAttachmentParam("Tunnel_C0_L",new RAIL_TYPE[]{RAIL_TYPE.C0_L},ATTACHEMENT_TYPE.GROUND));
			railAttachmentParams.Add(new RailAttachmentParam("Tunnel_C1_R",new RAIL_TYPE[]{RAIL_TYPE.C1_R},ATTACHEMENT_TYPE.GROUND));
			railAttachmentParams.Add(new RailAttachmentParam("Tunnel_C1_L",new RAIL_TYPE[]{RAIL_TYPE.C1_L},ATTACHEMENT_TYPE.GROUND));
			// GetInt falls back to 0, so a missing key, or one reset to 0 on refund, leaves the
			// pack locked.
			if (PlayerPrefs.GetInt(Purchaser.kProductIDRailAttachMent1,0) == Define.prefValueUnlockInt) {
				railAttachmentParams.Add(new RailAttachmentParam("Crossing1",new RAIL_TYPE[]{RAIL_TYPE.S0},ATTACHEMENT_TYPE.ALL));
				railAttachmentParams.Add(new RailAttachmentParam("Crossing2",new RAIL_TYPE[]{RAIL_TYPE.S0},ATTACHEMENT_TYPE.ALL));
			}
			if (PlayerPrefs.GetInt(Purchaser.kProductIDRailAttachMent2,0) == Define.prefValueUnlockInt) {
				railAttachmentParams.Add(new RailAttachmentParam("Station_elevated",new RAIL_TYPE[]{RAIL_TYPE.S0},ATTACHEMENT_TYPE.NOT_GROUND));
				railAttachmentParams.Add(new RailAttachmentParam("Platform_elevated",new RAIL_TYPE[]{RAIL_TYPE.S0},ATTACHEMENT_TYPE.NOT_GROUND));
				// Platform and Station already exist as GROUND entries; adding the same ids as
				// NOT_GROUND makes them usable on raised levels as well.
				railAttachmentParams.Add(new RailAttachmentParam("Platform",new RAIL_TYPE[]{RAIL_TYPE.S0},ATTACHEMENT_TYPE.NOT_GROUND));
				railAttachmentParams.Add(new RailAttachmentParam("Station",new RAIL_TYPE[]{RAIL_TYPE.S0},ATTACHEMENT_TYPE.NOT_GROUND));
			}
			if (PlayerPrefs.GetInt(Purchaser.kProductIDRailAttachMent3,0) == Define.prefValueUnlockInt) {
				railAttachmentParams.Add(new RailAttachmentParam("Bridge_Arch_bottom",new RAIL_TYPE[]{RAIL_TYPE.S0},ATTACHEMENT_TYPE.NOT_GROUND));
				railAttachmentParams.Add(new RailAttachmentParam("Bridge_Arch_bottom_slant",new RAIL_TYPE[]{RAIL_TYPE.S1},ATTACHEMENT_TYPE.NOT_GROUND));
				railAttachmentParams.Add(new RailAttachmentParam("Bridge_Arch_up",new RAIL_TYPE[]{RAIL_TYPE.S0},ATTACHEMENT_TYPE.NOT_GROUND));
				railAttachmentParams.Add(new RailAttachmentParam("Bridge_Arch_up_slant",new RAIL_TYPE[]{RAIL_TYPE.S1},ATTACHEMENT_TYPE.NOT_GROUND));
				railAttachmentParams.Add(new RailAttachmentParam("Bridge_Digit_bottom",new RAIL_TYPE[]{RAIL_TYPE.S0},ATTACHEMENT_TYPE.NOT_GROUND));
				railAttachmentParams.Add(new RailAttachmentParam("Bridge_Digit_bottom_slant",new RAIL_TYPE[]{RAIL_TYPE.S1},ATTACHEMENT_TYPE.NOT_GROUND));
			}
			if (PlayerPrefs.GetInt(Purchaser.kProductIDRailAttachMent4,0) == Define.prefValueUnlockInt) {
				railAttachmentParams.Add(new RailAttachmentParam("Station_local",new RAIL_TYPE[]{RAIL_TYPE.S0},ATTACHEMENT_TYPE.GROUND));
				railAttachmentParams.Add(new RailAttachmentParam("Platform_local",new RAIL_TYPE[]{RAIL_TYPE.S0},ATTACHEMENT_TYPE.GROUND));
			}
			if (PlayerPrefs.GetInt(Purchaser.kProductIDRailAttachMent5,0) == Define.prefValueUnlockInt) {
				railAttachmentParams.Add(new RailAttachmentParam("Station_island",new RAIL_TYPE[]{RAIL_TYPE.S0},ATTACHEMENT_TYPE.GROUND));
				railAttachmentParams.Add(new RailAttachmentParam("Platform_island",new RAIL_TYPE[]{RAIL_TYPE.S0},ATTACHEMENT_TYPE.GROUND));
			}
		}
		
		/// <summary>
		/// Returns null, not an empty list, when nothing fits. Level 1 is ground: GROUND entries
		/// need level 1, NOT_GROUND entries need a level above 1 and ALL fits any level, so level 0
		/// or below yields only ALL entries. With no packs, S0 at level 1 gives Platform, Station
		/// and Tunnel_S0, and at level 2 only Bridge.
		/// </summary>
		public List<string> getUsableAttachementIds(RAIL_TYPE rail_type,int level) {
			List<string> ids=null;
			foreach (RailAttachmentParam param in railAttachmentParams) {
				// && binds tighter than ||, so this reads as three alternatives: ALL, GROUND at
				// level 1, or NOT_GROUND above level 1.
				if (param.attachement_type == ATTACHEMENT_TYPE.ALL || param.attachement_type == ATTACHEMENT_TYPE.GROUND && level == 1 || param.attachement_type == ATTACHEMENT_TYPE.NOT_GROUND && level > 1) {
					for (int i = 0; i < param.rail_types.Length; i++) {
						if (param.rail_types [i] == rail_type) {
							if (ids == null) {
								ids = new List<string> ();
							}
							ids.Add (param.id);
						}
					}
				}
			}
			return ids;
		}

		/// <summary>
		/// Maps "Tunnel" to the catalog entry "Tunnel_S0"; every other id passes through unchanged.
		/// </summary>
		public string getCanonicalId(string id) {
			if (id == "Tunnel") {
				return "Tunnel_S0";
			}
			return id;
		}
	}

}
