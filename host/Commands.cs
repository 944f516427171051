/*
 * Parses one line into words, dispatches on the lowercased first word, and drives the game through
 * UICamera's host hooks, Input overrides and key presses. Most commands then advance simulated
 * time with EngineHost.Step or Run, so their effects show in the same output. Objects are named by
 * scene path through Found and Shown, which print why they failed and return null. A finger
 * pressed by one command stays down in UICamera until release, which is why move and pinch rely on
 * an earlier press.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace EduApp32.Host
{
	/// <summary>
	/// The player's commands, one per line (see Help).
	/// </summary>
	internal static class Commands
	{
		public const string Help =
			"commands:\n" +
			"  click <path>          click a UI button (scene path, e.g. MyUI/BasicPanel/Common/EN/Center/Mobile/btn_start)\n" +
			"  tap <path> | tap x y  finger tap on a 3-D object at its screen point (e.g. Nodes/Pin[2]/Pin/Ball), or at screen pixels\n" +
			"  press x y | move x y | release   finger down / drag / up at screen pixels (origin bottom-left); press|move <path> too\n" +
			"  hold <path> <seconds>  keep a finger on a button (zoom buttons, joystick), then release\n" +
			"  pinch x0 y0 dx0 dy0 x1 y1 dx1 dy1   with a finger down (press), two fingers for one frame at x y, each moved by dx dy\n" +
			"  key <KeyCode>         a key for one frame (Escape, U, F6, ...)\n" +
			"  type <text>           answer the open on-screen keyboard\n" +
			"  wait <seconds>        run the game for that much time\n" +
			"  send <object> <method> [arg]   a native message to a scene object (UnitySendMessage)\n" +
			"  show [scene|state|counts|rails|pins|trains|sights|panels|buttons [path]|label <path>|tree <path> [depth]|prefs <key>|saves|find <name>]\n" +
			"  help | quit\n" +
			"paths: Root/child/child; name[2] = the 2nd child of that name, #3 = the 3rd child; a path not found from a root is\n" +
			"searched below every object.";

		public static void Run(GameHost host, string line)
		{
			List<string> args = Split(line);
			// Blank lines and lines whose first word starts with "#" are ignored.
			if (args.Count == 0 || args[0].StartsWith("#"))
			{
				return;
			}
			string cmd = args[0].ToLowerInvariant();
			// rest is the trimmed line after the first word, with inner spaces and quotes kept,
			// e.g. `click "A B/c"` gives `"A B/c"`, which Unquote turns into `A B/c`.
			string rest = line.Trim().Length > args[0].Length ? line.Trim().Substring(args[0].Length).Trim() : "";
			switch (cmd)
			{
				case "click":
					Click(host, Unquote(rest));
					break;
				case "tap":
					Tap(host, Unquote(rest));
					break;
				case "press":
				case "move":
					// press and move get the split words, for x y, and the raw rest, for a path.
					Finger(host, cmd, args, Unquote(rest));
					break;
				case "hold":
					Hold(host, args);
					break;
				case "pinch":
					Pinch(host, args);
					break;
				case "release":
					UICamera.HostRelease();
					// One frame lets the release reach the UI before the reply.
					EngineHost.Step();
					host.Print("released");
					break;
				case "key":
					Key(host, args);
					break;
				case "type":
					// HostType returns false when no on-screen keyboard is open, so nothing is
					// typed.
					if (TouchScreenKeyboard.HostType(Unquote(rest)))
					{
						EngineHost.Step();
						host.Print("typed \"" + Unquote(rest) + "\"");
					}
					else
					{
						host.Print("no keyboard is open");
					}
					break;
				case "wait":
					{
						float s;
						// Parsed in invariant culture so "0.5" reads the same everywhere; negative
						// or unparsable values print the usage.
						if (args.Count < 2 || !float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out s) || s < 0)
						{
							host.Print("usage: wait <seconds>");
							break;
						}
						EngineHost.Run(s);
						host.Print("waited " + s.ToString(CultureInfo.InvariantCulture) + " s (time " + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + ")");
					}
					break;
				case "send":
					Send(host, args);
					break;
				case "show":
					Show.Run(host, args);
					break;
				case "help":
				case "?":
					host.Print(Help);
					break;
				case "quit":
				case "exit":
					host.SetQuit();
					host.Print("bye");
					break;
				default:
					host.Print("unknown command '" + args[0] + "' (help lists them)");
					break;
			}
		}

		static void Click(GameHost host, string path)
		{
			if (path.Length == 0)
			{
				host.Print("usage: click <path>");
				return;
			}
			GameObject go = Shown(host, path, "clicked");
			if (go == null)
			{
				return;
			}
			UIButton button = go.GetComponent<UIButton>();
			// A disabled button is refused here rather than sent a click.
			if (button != null && !button.isEnabled)
			{
				host.Print(Kit.IndexedPath(go) + " is disabled: not clicked");
				return;
			}
			bool handled = UICamera.HostClick(go);
			host.Print("clicked " + Kit.IndexedPath(go) + (handled ? "" : " (nothing handled it)"));
			// Three frames' worth of time lets the click's handlers run before the command
			// returns.
			EngineHost.Run(EngineHost.FrameTime * 3f);
		}

		static void Tap(GameHost host, string path)
		{
			if (path.Length == 0)
			{
				host.Print("usage: tap <path>");
				return;
			}
			Camera cam = ActiveCamera();
			// Exactly two numbers are screen pixels, e.g. "tap 667 375" is the centre of a
			// 1334x750 screen; anything else is a path.
			List<string> xy = Split(path);
			float sx, sy;
			if (xy.Count == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out sx)
				&& float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out sy))
			{
				TapAt(host, cam, new Vector2(sx, sy), "(" + Fmt(sx) + ", " + Fmt(sy) + ")");
				return;
			}
			GameObject go = Shown(host, path, "tapped");
			if (go == null)
			{
				return;
			}
			// The camera is needed only for a path, to project the object to the screen.
			if (cam == null)
			{
				host.Print("no 3-D camera in this scene");
				return;
			}
			Vector3 screen = cam.WorldToScreenPoint(CenterOf(go));
			// z <= 0 means the point is behind the camera; x or y outside 0..width or 0..height is
			// off screen.
			if (screen.z <= 0f || screen.x < 0f || screen.y < 0f || screen.x > Screen.width || screen.y > Screen.height)
			{
				host.Print(Kit.IndexedPath(go) + " is not on screen (" + Fmt(screen.x) + ", " + Fmt(screen.y) + "): not tapped; move the camera first");
				return;
			}
			TapAt(host, cam, new Vector2(screen.x, screen.y), Kit.IndexedPath(go) + " at (" + Fmt(screen.x) + ", " + Fmt(screen.y) + ")");
		}

		static void TapAt(GameHost host, Camera cam, Vector2 point, string what)
		{
			// The raycast only reports what lies first under the point; the press and release
			// below are what the game receives.
			string first = "nothing";
			if (cam != null)
			{
				RaycastHit hit;
				Ray ray = cam.ScreenPointToRay(new Vector3(point.x, point.y, 0f));
				if (Physics.Raycast(ray.origin, ray.direction, out hit, Mathf.Infinity))
				{
					first = Kit.IndexedPath(hit.collider.gameObject) + " at " + Show.V(hit.point);
				}
			}
			host.Print("tap " + what + ", first hit: " + first);
			UICamera.HostPress(point);
			EngineHost.Step();
			UICamera.HostRelease();
			// Press, one frame, release, then half a second so the tap's effects play out.
			EngineHost.Run(0.5f);
		}

		/// <summary>
		/// The 3-D camera the controller of the scene uses (orbitCamera), else the main camera.
		/// </summary>
		internal static Camera ActiveCamera()
		{
			Camera cam = null;
			if (Valrelio.EduApp32.GameController.Instance != null)
			{
				cam = Valrelio.EduApp32.GameController.Instance.orbitCamera;
			}
			else if (Valrelio.EduApp32.TutorialController.Instance != null)
			{
				cam = Valrelio.EduApp32.TutorialController.Instance.orbitCamera;
			}
			// An inactive or missing controller camera falls back to Camera.main, which may also
			// be null.
			if (cam == null || !cam.isActiveAndEnabled)
			{
				cam = Camera.main;
			}
			return cam;
		}

		/// <summary>
		/// The scene object at path when it is shown; else null, after saying so ("not " + done).
		/// </summary>
		static GameObject Shown(GameHost host, string path, string done)
		{
			GameObject go = Found(host, path);
			if (go != null && !go.activeInHierarchy)
			{
				host.Print(Kit.IndexedPath(go) + " is inactive (not shown): not " + done);
				return null;
			}
			return go;
		}

		/// <summary>
		/// The scene object at path (Kit.Find); else null, after saying so.
		/// </summary>
		internal static GameObject Found(GameHost host, string path)
		{
			GameObject go = Kit.Find(path);
			if (go == null)
			{
				host.Print("no object at " + path);
			}
			return go;
		}

		/// <summary>
		/// The centre of the object's collider if it has an enabled one, else its position.
		/// </summary>
		static Vector3 CenterOf(GameObject go)
		{
			Collider col = go.GetComponent<Collider>();
			return col != null && col.enabled ? col.bounds.center : go.transform.position;
		}

		/// <summary>
		/// Screen point of a scene object: through the UI camera whose layer it is on (NGUI
		/// widgets), else through the scene's 3-D camera; the centre of its collider if it has one.
		/// </summary>
		internal static bool ScreenPointOf(GameObject go, out Vector2 point)
		{
			point = Vector2.zero;
			Vector3 world = CenterOf(go);
			Camera cam = null;
			// Each UICamera on the object's layer is taken in turn, so when several match, the
			// last one found is used.
			foreach (UICamera ui in UnityEngine.Object.FindObjectsOfType<UICamera>())
			{
				Camera c = ui.GetComponent<Camera>();
				if (c != null && c.enabled && ui.gameObject.layer == go.layer)
				{
					cam = c;
				}
			}
			if (cam == null)
			{
				cam = ActiveCamera();
			}
			if (cam == null)
			{
				return false;
			}
			Vector3 s = cam.WorldToScreenPoint(world);
			point = new Vector2(s.x, s.y);
			// point is set even when false is returned, which means the point is off screen or
			// behind the camera.
			return s.z > 0f && s.x >= 0f && s.y >= 0f && s.x <= Screen.width && s.y <= Screen.height;
		}

		static void Hold(GameHost host, List<string> args)
		{
			float seconds;
			// The seconds are the last word and the path is every word between, so an unquoted
			// path with spaces works, e.g. "hold A B 2" holds "A B".
			if (args.Count < 3 || !float.TryParse(args[args.Count - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0)
			{
				host.Print("usage: hold <path> <seconds>   (press a button, e.g. a zoom button, and keep the finger on it)");
				return;
			}
			string path = string.Join(" ", args.GetRange(1, args.Count - 2));
			GameObject go = Shown(host, path, "held");
			if (go == null)
			{
				return;
			}
			Vector2 point;
			if (!ScreenPointOf(go, out point))
			{
				host.Print(Kit.IndexedPath(go) + " is not on screen: not held");
				return;
			}
			// Press, run the full time with the finger down, release, then one more frame for the
			// release.
			bool got = UICamera.HostPress(point);
			host.Print("holding " + Kit.IndexedPath(go) + " at (" + Fmt(point.x) + ", " + Fmt(point.y) + ") for " + seconds.ToString(CultureInfo.InvariantCulture) + " s" + (got ? "" : " (nothing took the press)"));
			EngineHost.Run(seconds);
			UICamera.HostRelease();
			EngineHost.Step();
		}

		static void Finger(GameHost host, string cmd, List<string> args, string rest)
		{
			float x, y;
			// Two leading numbers are pixels; otherwise rest is looked up as a path, and a missing
			// or off-screen object prints the usage.
			if (args.Count < 3 || !float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
				|| !float.TryParse(args[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
			{
				GameObject go = rest.Length > 0 ? Kit.Find(rest) : null;
				Vector2 point;
				if (go == null || !go.activeInHierarchy || !ScreenPointOf(go, out point))
				{
					host.Print("usage: " + cmd + " x y   (screen pixels, 0..." + Screen.width + " x 0..." + Screen.height + "), or " + cmd + " <path> of a shown object");
					return;
				}
				x = point.x;
				y = point.y;
			}
			if (cmd == "press")
			{
				bool got = UICamera.HostPress(new Vector2(x, y));
				host.Print("pressed at (" + Fmt(x) + ", " + Fmt(y) + ")" + (got ? "" : " (nothing took it)"));
			}
			else
			{
				UICamera.HostMove(new Vector2(x, y));
				host.Print("moved to (" + Fmt(x) + ", " + Fmt(y) + ")");
			}
			// One frame so the press or move registers.
			EngineHost.Step();
		}

		/// <summary>
		/// A second finger for one frame: touch 0 at (x0, y0) moved by (dx0, dy0), touch 1 likewise;
		/// the first finger drags to (x0, y0), as in a real pinch.
		/// </summary>
		static void Pinch(GameHost host, List<string> args)
		{
			float[] v = new float[8];
			// Exactly eight numbers are required; each is parsed into v by the lambda's out, and
			// Any stops at the first failure.
			if (args.Count != 9 || Enumerable.Range(0, 8).Any(i => !float.TryParse(args[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])))
			{
				host.Print("usage: pinch x0 y0 dx0 dy0 x1 y1 dx1 dy1   (screen pixels; press first)");
				return;
			}
			// Both touches exist for one frame only; the empty SetTouches and the second Step
			// leave the following frames with no touches.
			Input.SetTouches(new Touch { fingerId = 0, position = new Vector2(v[0], v[1]), deltaPosition = new Vector2(v[2], v[3]) },
				new Touch { fingerId = 1, position = new Vector2(v[4], v[5]), deltaPosition = new Vector2(v[6], v[7]) });
			// HostMove reports whether a finger is down; the reply is printed after both frames
			// ran.
			bool down = UICamera.HostMove(new Vector2(v[0], v[1]));
			EngineHost.Step();
			Input.SetTouches();
			EngineHost.Step();
			host.Print(down ? "pinched (" + Fmt(v[0]) + ", " + Fmt(v[1]) + ") and (" + Fmt(v[4]) + ", " + Fmt(v[5]) + ")" : "no finger is down: press first");
		}

		static void Key(GameHost host, List<string> args)
		{
			KeyCode key;
			if (args.Count < 2 || !Enum.TryParse(args[1], true, out key))
			{
				host.Print("usage: key <KeyCode>, e.g. key Escape, key U, key F6");
				return;
			}
			// The key is down for one frame, then two more frames' time runs.
			Input.SetKeyDown(key);
			EngineHost.Step();
			host.Print("key " + key);
			EngineHost.Run(EngineHost.FrameTime * 2f);
		}

		// What the native side sends (UnitySendMessage): the rating dialog's answers and the ad SDK's interstitial events.
		static readonly HashSet<string> nativeMessages = new HashSet<string> { "PleaseNow", "PleaseRater", "PleaseNever",
			"AdmobInterstitialOpened", "AdmobInterstitialFailed", "AdmobInterstitialClosed" };

		static void Send(GameHost host, List<string> args)
		{
			if (args.Count < 3)
			{
				host.Print("usage: send <object> <method> [arg]");
				return;
			}
			// Only the listed native messages are accepted.
			if (!nativeMessages.Contains(args[2]))
			{
				host.Print("not a message the platform sends: " + args[2] + " (" + string.Join(", ", nativeMessages) + ")");
				return;
			}
			// GameObject.Find matches only active objects.
			GameObject go = GameObject.Find(args[1]);
			if (go == null)
			{
				host.Print("no active object named " + args[1]);
				return;
			}
			// Extra words are joined into a single string argument.
			string arg = args.Count > 3 ? string.Join(" ", args.GetRange(3, args.Count - 3)) : null;
			if (arg == null)
			{
				// DontRequireReceiver means a message nobody handles raises no error.
				go.SendMessage(args[2], SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				go.SendMessage(args[2], arg, SendMessageOptions.DontRequireReceiver);
			}
			host.Print("sent " + args[2] + (arg != null ? "(\"" + arg + "\")" : "()") + " to " + Kit.IndexedPath(go));
			EngineHost.Run(EngineHost.FrameTime * 3f);
		}

		internal static string Fmt(float v)
		{
			// At most one decimal, invariant culture, e.g. 12.34 prints "12.3".
			return v.ToString("0.#", CultureInfo.InvariantCulture);
		}

		static string Unquote(string s)
		{
			s = s.Trim();
			// Only a pair of quotes enclosing the whole string is removed.
			if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
			{
				return s.Substring(1, s.Length - 2);
			}
			return s;
		}

		/// <summary>
		/// Splits on spaces; "double quotes" keep spaces inside one argument.
		/// </summary>
		internal static List<string> Split(string line)
		{
			List<string> list = new List<string>();
			StringBuilder cur = new StringBuilder();
			bool quoted = false;
			// any records that an argument has started, so "" gives an empty argument and runs of
			// spaces give none, e.g. `a "b c" ""` gives a, b c and an empty string.
			bool any = false;
			foreach (char c in line)
			{
				if (c == '"')
				{
					// Quotes toggle quoting and are dropped, so ab"c d"e gives one word, abc de;
					// an unclosed quote runs to the end of the line.
					quoted = !quoted;
					any = true;
				}
				else if (char.IsWhiteSpace(c) && !quoted)
				{
					if (any)
					{
						list.Add(cur.ToString());
						cur.Clear();
						any = false;
					}
				}
				else
				{
					cur.Append(c);
					any = true;
				}
			}
			if (any)
			{
				list.Add(cur.ToString());
			}
			return list;
		}
	}
}
