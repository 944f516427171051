/*
 * Answers each `show` word by reading the live scene afresh and printing a few lines through
 * host.Print; nothing is kept between calls. Controllers and objects are found with
 * FindObjectOfType and FindObjectsOfType, and non-public fields are read by name with Kit.Get, so
 * a missing field yields null and prints as absent. Positions go through V and Commands.Fmt, other
 * values through Num. Subcommands that take a path resolve it with Commands.Found, which prints
 * the miss itself, so they just return on null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Valrelio.EduApp32;

namespace EduApp32.Host
{
	/// <summary>
	/// `show ...`: what the player would see, in a few lines.
	/// </summary>
	internal static class Show
	{
		public static void Run(GameHost host, List<string> args)
		{
			// args[0] is "show"; the subcommand is lowercased so "Show Pins" works, and a bare
			// "show" gives "" and the summary below.
			string what = args.Count > 1 ? args[1].ToLowerInvariant() : "";
			// The remaining words are rejoined with single spaces into one path or key, e.g. "show
			// label My UI/btn" gives "My UI/btn"; Split has already removed quotes and collapsed
			// runs of spaces.
			string arg = args.Count > 2 ? string.Join(" ", args.GetRange(2, args.Count - 2)) : "";
			switch (what)
			{
				case "":
					host.Print("scene: " + EngineHost.SceneName);
					State(host);
					Counts(host);
					Panels(host);
					break;
				case "scene":
					host.Print("scene: " + EngineHost.SceneName + "  (" + host.Settings() + ")");
					break;
				case "state":
					State(host);
					break;
				case "counts":
					Counts(host);
					break;
				case "rails":
					Rails(host);
					break;
				case "pins":
					Pins(host);
					break;
				case "trains":
					Trains(host);
					break;
				case "sights":
					Sights(host);
					break;
				case "panels":
					Panels(host);
					break;
				case "buttons":
					Buttons(host, arg);
					break;
				case "label":
					Label(host, arg);
					break;
				case "tree":
					// Tree gets the whole list, not arg, because it may take a trailing number off
					// as the depth.
					Tree(host, args);
					break;
				case "prefs":
					Prefs(host, arg);
					break;
				case "saves":
					Saves(host);
					break;
				case "find":
					FindName(host, arg);
					break;
				case "sound":
					Sound(host);
					break;
				default:
					host.Print("show what? scene, state, counts, rails, pins, trains, sights, panels, buttons [path], label <path>, tree <path> [depth], prefs <key>, saves, find <name>, sound");
					break;
			}
		}

		/// <summary>
		/// Only one branch prints, chosen in the order game controller, tutorial controller, title
		/// screen.
		/// </summary>
		static void State(GameHost host)
		{
			if (GameController.Instance != null)
			{
				GameController gc = GameController.Instance;
				host.Print("game: state " + gc.state + " (prev " + gc.prev_state + "), camera " + gc.cameraState
					+ CameraTarget(gc) + Flags(gc, "isTrainPlayDrive", "isShowPins") + SelectedPin());
				UIScript ui = UnityEngine.Object.FindObjectOfType<UIScript>();
				if (ui != null)
				{
					string open = Flags(ui, "isTrashButtonShow", "isRailButtonShow", "isSightSelectorShow", "isTrainSelectorShow",
						"isRailAttachmentSelectorShow", "show_sight_buttons", "show_add_special_rail_buttons");
					// Flags starts its result with ", " before the first name, so Substring(2)
					// drops it for this line.
					host.Print("game ui: " + (open.Length > 0 ? open.Substring(2) : "no balloon or selector open"));
				}
			}
			else if (TutorialController.Instance != null)
			{
				TutorialController tc = TutorialController.Instance;
				host.Print("tutorial: state " + tc.state + ", step " + Kit.Get(tc, "senario_id") + ", camera " + tc.cameraState
					+ CameraTarget(tc) + Flags(tc, "isTrainPlayDrive", "isRailButtonShow", "isTrainSelectorShow") + SelectedPin());
			}
			else
			{
				TitleScript title = UnityEngine.Object.FindObjectOfType<TitleScript>();
				if (title != null)
				{
					// selectPanelMode is unboxed as an int and indexes this table, e.g. 2 prints
					// "saved list" and 7 prints "mode 7".
					string[] modes = { "title menu", "layout list", "saved list", "add-pack list" };
					int mode = (int)Kit.Get(title, "selectPanelMode");
					StringBuilder sb = new StringBuilder("title: language " + title.JA_OR_EN + ", " + (mode >= 0 && mode < modes.Length ? modes[mode] : "mode " + mode));
					sb.Append(Flags(title, "isRenameMode", "isPurchasing", "isRestoring"));
					// Appended only when the field holds a value.
					object editing = Kit.Get(title, "current_edit_world_id");
					if (editing != null)
					{
						sb.Append(", editing save ").Append(editing);
					}
					host.Print(sb.ToString());
				}
				else
				{
					host.Print("no controller in this scene");
				}
			}
		}

		/// <summary>
		/// Reads the controller's orbit object, then its Target and Distance, all by reflection.
		/// Each part is left out when missing, and the distance only when it is a float, e.g. "
		/// looking at (0, 12.5, 0) from 40".
		/// </summary>
		static string CameraTarget(object controller)
		{
			object orbit = Kit.Get(controller, "bl_CameraOrbit1");
			Transform target = orbit != null ? Kit.Get(orbit, "Target") as Transform : null;
			object distance = orbit != null ? Kit.Get(orbit, "Distance") : null;
			return (target != null ? " looking at " + V(target.position) : "") + (distance is float ? " from " + Num(distance) : "");
		}

		/// <summary>
		/// Adds only the names whose field is a bool set to true; missing or non-bool fields add
		/// nothing, so an empty result means none are on.
		/// </summary>
		static string Flags(object o, params string[] names)
		{
			StringBuilder sb = new StringBuilder();
			foreach (string n in names)
			{
				object v = Kit.Get(o, n);
				if (v is bool && (bool)v)
				{
					sb.Append(", ").Append(n);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// A pin counts as selected when its ball's shared material is the very onMaterial object;
		/// the first such pin found is reported.
		/// </summary>
		static string SelectedPin()
		{
			foreach (Pin pin in UnityEngine.Object.FindObjectsOfType<Pin>())
			{
				MeshRenderer r = BallRenderer(pin);
				if (r != null && pin.onMaterial != null && r.sharedMaterial == pin.onMaterial)
				{
					return ", selected pin " + Kit.IndexedPath(pin.gameObject) + " at " + V(pin.transform.position);
				}
			}
			return "";
		}

		static MeshRenderer BallRenderer(Pin pin)
		{
			Transform ball = pin.transform.Find("Pin/Ball");
			return ball != null ? ball.GetComponent<MeshRenderer>() : null;
		}

		/// <summary>
		/// Walks from the component's own transform up to the root; true when it or any ancestor is
		/// named "HitTest", which keeps those rails out of the counts and the rail list.
		/// </summary>
		static bool InHitTest(Component c)
		{
			Transform t = c.transform;
			while (t != null)
			{
				if (t.name == "HitTest")
				{
					return true;
				}
				t = t.parent;
			}
			return false;
		}

		static List<Rail> PlacedRails()
		{
			return UnityEngine.Object.FindObjectsOfType<Rail>().Where(r => !InHitTest(r)).ToList();
		}

		static void Counts(GameHost host)
		{
			List<Rail> rails = PlacedRails();
			Pin[] pins = UnityEngine.Object.FindObjectsOfType<Pin>();
			// A pin with three or more rails in tips is counted as a point.
			int points = pins.Count(p => p.tips != null && p.tips.Count >= 3);
			Train[] trains = UnityEngine.Object.FindObjectsOfType<Train>();
			int wagons = UnityEngine.Object.FindObjectsOfType<Wagon>().Length;
			IndependentSight[] sights = UnityEngine.Object.FindObjectsOfType<IndependentSight>();
			int arrows = UnityEngine.Object.FindObjectsOfType<Arrows>().Length;
			// The error count is added only once the host has seen at least one error.
			host.Print("counts: rails " + rails.Count + ", pins " + pins.Length + " (points " + points + "), trains " + trains.Length
				+ " (wagons " + wagons + "), sights " + sights.Length + ", arrow sets " + arrows
				+ (host.Errors > 0 ? ", errors so far " + host.Errors : ""));
		}

		static void Rails(GameHost host)
		{
			List<Rail> rails = PlacedRails();
			host.Print(rails.Count + " rail(s):");
			foreach (Rail r in rails)
			{
				// The end is omitted when getEndTip returns null, and the attachment id appears in
				// brackets only when set.
				host.Print("  " + r.railType + " dir " + r.direction + " from " + V(r.transform.position)
					+ (r.getEndTip() != null ? " to " + V(r.getEndTip().transform.position) : "")
					+ (string.IsNullOrEmpty(r.railAttachmentId) ? "" : " [" + r.railAttachmentId + "]"));
			}
		}

		static void Pins(GameHost host)
		{
			Pin[] pins = UnityEngine.Object.FindObjectsOfType<Pin>();
			host.Print(pins.Length + " pin(s):");
			foreach (Pin p in pins)
			{
				MeshRenderer r = BallRenderer(p);
				// A pin is shown when its ball renderer exists and is enabled; it is selected when
				// the ball's shared material is its onMaterial.
				bool shown = r != null && r.enabled;
				bool selected = r != null && r.sharedMaterial == p.onMaterial;
				host.Print("  " + Kit.IndexedPath(p.gameObject) + " at " + V(p.transform.position) + " level " + p.level
					+ ", rails " + (p.tips != null ? p.tips.Count : 0) + (p.isPoint() ? " (point " + p.switchState + ")" : "")
					+ (shown ? "" : ", hidden") + (selected ? ", SELECTED" : ""));
			}
		}

		static void Trains(GameHost host)
		{
			Train[] trains = UnityEngine.Object.FindObjectsOfType<Train>();
			host.Print(trains.Length + " train(s):");
			foreach (Train t in trains)
			{
				int wagons = t.wagons != null ? t.wagons.Count : 0;
				// The lead position is the first wagon's; "-" when there are no wagons or that
				// slot is null.
				string pos = wagons > 0 && t.wagons[0] != null ? V(t.wagons[0].transform.position) : "-";
				// driveState and speed are read by reflection; Num prints a float speed with up to
				// two decimals and "-" when the field is missing.
				host.Print("  " + t.trainId + ": " + wagons + " wagon(s), direction " + t.Direction + ", lead at " + pos
					+ ", drive " + Kit.Get(t, "driveState") + ", speed " + Num(Kit.Get(t, "speed")) + (t.runAtStart ? "" : ", waits at start"));
			}
		}

		static void Sights(GameHost host)
		{
			IndependentSight[] sights = UnityEngine.Object.FindObjectsOfType<IndependentSight>();
			host.Print(sights.Length + " sight(s):");
			foreach (IndependentSight s in sights)
			{
				host.Print("  " + s.sightName + " at " + V(s.transform.position) + " turned " + Num(s.transform.eulerAngles.y)
					+ (s.isPending ? " (being placed)" : ""));
			}
		}

		/// <summary>The audio sources playing now: object, clip, volume, loop.</summary>
		static void Sound(GameHost host)
		{
			// Only sources that are active, enabled and playing right now are listed.
			AudioSource[] playing = Array.FindAll(UnityEngine.Object.FindObjectsOfType<AudioSource>(), a => a.isActiveAndEnabled && a.isPlaying);
			host.Print(playing.Length + " sound(s) playing:");
			foreach (AudioSource a in playing)
			{
				host.Print("  " + Kit.IndexedPath(a.gameObject) + ": " + (a.clip != null ? a.clip.name : "no clip") + ", volume " + Num(a.volume)
					+ (a.loop ? ", loop" : "") + (a.mute ? " (muted)" : ""));
			}
		}

		static void Panels(GameHost host)
		{
			StringBuilder sb = new StringBuilder("panels:");
			int n = 0;
			foreach (GameObject root in EngineHost.SceneRoots)
			{
				foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
				{
					// Inactive objects are walked too but skipped here, so only panels active in
					// the hierarchy are listed; a panel nested in another panel gets its own line.
					if (!t.gameObject.activeInHierarchy || !(t.name.EndsWith("Panel") || t.name.EndsWith("Dialog")))
					{
						continue;
					}
					n++;
					sb.Append("\n  ").Append(Kit.PathOf(t.gameObject)).Append(": ");
					List<string> kids = ActiveChildren(t.gameObject, 0);
					sb.Append(kids.Count > 0 ? string.Join(", ", kids) : "(nothing active inside)");
				}
			}
			if (n == 0)
			{
				sb.Append(" none active");
			}
			host.Print(sb.ToString());
		}

		/// <summary>
		/// Names of the active children; language and "Common" nodes are opened one level more.
		/// </summary>
		static List<string> ActiveChildren(GameObject go, int level)
		{
			// Recurses only into language-named and "Common" children. level starts at 0 and
			// recursion stops opening at 3, so at most three such levels are expanded, e.g.
			// "Common{EN{Center, btn_start}}".
			List<string> kids = new List<string>();
			foreach (Transform c in go.transform)
			{
				// activeSelf suffices here, because the panel walked to reach these children is
				// already active in the hierarchy.
				if (!c.gameObject.activeSelf)
				{
					continue;
				}
				if (level < 3 && (Array.IndexOf(Scenes.SceneKit.Langs, c.name) >= 0 || c.name == "Common"))
				{
					kids.Add(c.name + "{" + string.Join(", ", ActiveChildren(c.gameObject, level + 1)) + "}");
				}
				else
				{
					kids.Add(c.name);
				}
			}
			return kids;
		}

		static void Buttons(GameHost host, string path)
		{
			List<GameObject> roots = new List<GameObject>();
			// With no path every scene root is searched; a path that is not found has already been
			// reported by Found.
			if (path.Length > 0)
			{
				GameObject go = Commands.Found(host, path);
				if (go == null)
				{
					return;
				}
				roots.Add(go);
			}
			else
			{
				roots.AddRange(EngineHost.SceneRoots);
			}
			int n = 0;
			foreach (GameObject root in roots)
			{
				foreach (UIButton b in root.GetComponentsInChildren<UIButton>(true))
				{
					if (!b.gameObject.activeInHierarchy)
					{
						continue;
					}
					n++;
					// Each non-null onClick entry is described by its ToString, joined with
					// commas.
					string handlers = string.Join(", ", b.onClick.Where(d => d != null).Select(d => d.ToString()));
					string id = "";
					foreach (MonoBehaviour mb in b.GetComponents<MonoBehaviour>())
					{
						// Only the four selector button types give an id, from "id" or else
						// "template_id".
						object v = mb is TrainSelectButton || mb is SightSelectButton || mb is RailAttachmentSelectButton || mb is TitleTemplateButton ? (Kit.Get(mb, "id") ?? Kit.Get(mb, "template_id")) : null;
						if (v != null)
						{
							id = " [" + v + "]";
						}
						// A save button's id comes from its Text_Title label instead, and replaces
						// any id set before it.
						if (mb is TitleSaveDataButton)
						{
							Transform title = mb.transform.Find("Text_Title");
							UILabel label = title != null ? title.GetComponent<UILabel>() : null;
							id = " [save \"" + (label != null ? label.text : "") + "\"]";
						}
					}
					host.Print("  " + Kit.IndexedPath(b.gameObject) + id + (b.isEnabled ? "" : " (disabled)") + (handlers.Length > 0 ? "  -> " + handlers : ""));
				}
				// Event triggers are counted in the same total and marked as hold targets.
				foreach (UIEventTrigger t in root.GetComponentsInChildren<UIEventTrigger>(true))
				{
					if (t.gameObject.activeInHierarchy)
					{
						n++;
						host.Print("  " + Kit.IndexedPath(t.gameObject) + "  (hold: press/release)");
					}
				}
			}
			host.Print(n + " active button(s)");
		}

		static void Label(GameHost host, string path)
		{
			GameObject go = Commands.Found(host, path);
			if (go == null)
			{
				return;
			}
			// Uses the object's own label first, else the first label below it, inactive ones
			// included.
			UILabel label = go.GetComponent<UILabel>() ?? go.GetComponentInChildren<UILabel>(true);
			if (label == null)
			{
				host.Print(Kit.PathOf(go) + " has no label");
				return;
			}
			host.Print(Kit.PathOf(label.gameObject) + (label.gameObject.activeInHierarchy ? "" : " (inactive)") + ": \"" + label.text + "\"");
		}

		static void Tree(GameHost host, List<string> args)
		{
			int depth = 2;
			List<string> parts = args.GetRange(2, Math.Max(0, args.Count - 2));
			int d;
			// A trailing integer is taken as the depth only when at least two words remain, so
			// "show tree 3" looks up an object named "3".
			if (parts.Count > 1 && int.TryParse(parts[parts.Count - 1], out d))
			{
				depth = d;
				parts.RemoveAt(parts.Count - 1);
			}
			string path = string.Join(" ", parts);
			// With no path, one line is printed for each scene root and none of their children.
			if (path.Length == 0)
			{
				foreach (GameObject root in EngineHost.SceneRoots)
				{
					host.Print(Line(root, 0));
				}
				return;
			}
			GameObject go = Commands.Found(host, path);
			if (go == null)
			{
				return;
			}
			host.Print(Kit.IndexedPath(go) + (go.activeInHierarchy ? "" : " (inactive)"));
			// Levels 1 through depth are printed below the object, e.g. the default depth 2 shows
			// children and grandchildren.
			TreeBelow(host, go, 1, depth);
		}

		static void TreeBelow(GameHost host, GameObject go, int level, int depth)
		{
			// A depth of 0 or less prints nothing below the object.
			if (level > depth)
			{
				return;
			}
			foreach (Transform c in go.transform)
			{
				host.Print(Line(c.gameObject, level));
				TreeBelow(host, c.gameObject, level + 1, depth);
			}
		}

		/// <summary>
		/// The indent is 2 per level plus 2. "+" marks activeSelf and "-" inactive. Every component
		/// but Transform is listed, with label text, sprite name or "(off)" added, and null
		/// components are skipped.
		/// </summary>
		static string Line(GameObject go, int level)
		{
			List<string> comps = new List<string>();
			foreach (Component c in go.GetComponents<Component>())
			{
				if (c != null && !(c is Transform))
				{
					string name = c.GetType().Name;
					if (c is UILabel)
					{
						name += " \"" + ((UILabel)c).text + "\"";
					}
					else if (c is UISprite && !string.IsNullOrEmpty(((UISprite)c).spriteName))
					{
						name += "(" + ((UISprite)c).spriteName + ")";
					}
					if (c is Behaviour && !((Behaviour)c).enabled)
					{
						name += "(off)";
					}
					comps.Add(name);
				}
			}
			return new string(' ', 2 * level + 2) + (go.activeSelf ? "+ " : "- ") + go.name
				+ (comps.Count > 0 ? "  [" + string.Join(", ", comps) + "]" : "") + (go.transform.childCount > 0 ? "  (" + go.transform.childCount + " children)" : "");
		}

		static void Prefs(GameHost host, string key)
		{
			if (key.Length == 0)
			{
				host.Print("usage: show prefs <key>  (e.g. prefKeyFirstTutorial, prefKeySound, prefKeySE)");
				return;
			}
			// PlayerPrefs does not say how a value is typed, so string, then int, then float is
			// tried.
			if (!PlayerPrefs.HasKey(key))
			{
				host.Print(key + ": (not set)");
				return;
			}
			// A null here, the default passed, is taken to mean the key holds no string.
			string s = PlayerPrefs.GetString(key, null);
			if (s != null)
			{
				host.Print(key + " = \"" + s + "\"");
				return;
			}
			// The sentinel is an unlikely stored value; when GetInt returns it, the key is read as
			// a float.
			const int none = int.MinValue + 7;
			int i = PlayerPrefs.GetInt(key, none);
			if (i != none)
			{
				host.Print(key + " = " + i);
				return;
			}
			host.Print(key + " = " + PlayerPrefs.GetFloat(key, 0f).ToString(CultureInfo.InvariantCulture));
		}

		static void Saves(GameHost host)
		{
			string dir = Define.path_save_data_dir;
			if (!Directory.Exists(dir))
			{
				host.Print("no save folder (" + dir + ")");
				return;
			}
			// Newest files first, by last write time in UTC.
			FileInfo[] files = new DirectoryInfo(dir).GetFiles().OrderByDescending(f => f.LastWriteTimeUtc).ToArray();
			host.Print(files.Length + " file(s) in " + dir);
			foreach (FileInfo f in files)
			{
				string extra = "";
				// Metadata files are parsed as WorldMeta JSON; a read or parse failure marks the
				// file unreadable and the listing goes on.
				if (f.Extension == ".metadata")
				{
					try
					{
						WorldMeta meta = JsonUtility.FromJson<WorldMeta>(File.ReadAllText(f.FullName));
						extra = "  title \"" + meta.user_title + "\", play " + meta.play_sec + " s";
					}
					catch (Exception)
					{
						extra = "  (unreadable)";
					}
				}
				host.Print("  " + f.Name + "  " + f.Length + " bytes" + extra);
			}
		}

		static void FindName(GameHost host, string name)
		{
			int n = 0;
			foreach (GameObject root in EngineHost.SceneRoots)
			{
				foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
				{
					// Case-insensitive substring match over every object, inactive ones included;
					// an empty name matches them all.
					if (t.name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
					{
						n++;
						// All matches are counted, but only the first 40 are printed.
						if (n <= 40)
						{
							host.Print("  " + Kit.IndexedPath(t.gameObject) + (t.gameObject.activeInHierarchy ? "" : " (inactive)"));
						}
					}
				}
			}
			host.Print(n + " object(s) named like \"" + name + "\"" + (n > 40 ? " (first 40 shown)" : ""));
		}

		/// <summary>
		/// Each coordinate has at most one decimal, e.g. (1.24, 0, -3.06) prints "(1.2, 0, -3.1)".
		/// </summary>
		internal static string V(Vector3 v)
		{
			return "(" + Commands.Fmt(v.x) + ", " + Commands.Fmt(v.y) + ", " + Commands.Fmt(v.z) + ")";
		}

		/// <summary>
		/// Floats get at most two decimals in invariant culture, e.g. 3.14159 prints "3.14"; other
		/// values use ToString, and null prints "-".
		/// </summary>
		static string Num(object o)
		{
			if (o is float)
			{
				return ((float)o).ToString("0.##", CultureInfo.InvariantCulture);
			}
			return o == null ? "-" : o.ToString();
		}
	}
}
