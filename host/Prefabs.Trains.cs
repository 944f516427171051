using System.Collections.Generic;
using UnityEngine;
using Valrelio.EduApp32;

namespace EduApp32.Host
{
	internal static partial class PrefabBuild
	{
		public static void Trains()
		{
			// Train root: wagons become its direct children.
			GameObject train = new GameObject("Train");
			Train t = Kit.Add<Train>(train);
			t.wagons = new List<Wagon>();
			Prefabs.Serialized(train);
			Prefabs.Train = train;

			// Wagon: Wagon + RailPathController (OnHanten -> Wagon.OnHanten); the wagon faces +z
			// (RailPathController turns it with LookRotation along the path).
			GameObject wagon = new GameObject("Wagon");
			Wagon w = Kit.Add<Wagon>(wagon);
			RailPathController rpc = Kit.Add<RailPathController>(wagon);
			// Inspector value: a wagon stands still until its train pushes a speed (Train.Update
			// sends only changes, from 0), so a parked train does not creep at the field's 0.1.
			rpc.speed = 0f;
			Prefabs.Serialized(wagon);
			rpc.OnHanten.AddPersistentListener(w, "OnHanten");

			GameObject axis = Kit.Child(wagon, "AxisOfRotation");
			GameObject body = Kit.Child(axis, "Body");
			Kit.Box(body, new Vector3(0f, 1.6f, 0f), new Vector3(1.6f, 1.6f, 2.6f));
			Rigidbody rb = Kit.Add<Rigidbody>(body);
			rb.isKinematic = true;
			GameObject wagonCollider = Kit.Child(body, "WagonCollider");
			Kit.Box(wagonCollider, new Vector3(0f, 1.6f, 0f), new Vector3(1.2f, 1.4f, 2.4f), true);
			Kit.Add<WagonCollider>(wagonCollider);
			wagonCollider.layer = Prefabs.WagonLayer;

			DirectionButton(axis, "BtnDirectionForward", new Vector3(0f, 3f, 2.2f));
			DirectionButton(axis, "BtnDirectionBack", new Vector3(0f, 3f, -2.2f));
			foreach (string name in new string[] { "DirectionArrowForward", "DirectionArrowBack", "DirectionArrowForwardOff", "DirectionArrowBackOff" })
			{
				GameObject arrow = Kit.Child(axis, name, new Vector3(0f, 2.6f, name.Contains("Forward") ? 1.5f : -1.5f));
				Kit.Renderer(arrow, "Arrow");
				arrow.SetActive(false);
			}
			DispArea<DispHitArea>(Kit.Child(axis, "DispHitArea"));
			Prefabs.Serialized(wagon);
			Prefabs.Wagon = wagon;

			// Wagon bodies: visuals only, no colliders (a tap must hit "Body").
			Prefabs.WagonTypes = new List<GameObject>();
			foreach (string id in Ids.Trains)
			{
				foreach (string part in new string[] { "_01", "_02", "_03" })
				{
					GameObject b = new GameObject(id + part);
					Kit.Renderer(b, id);
					Prefabs.WagonTypes.Add(b);
				}
			}

			// Train sound: four sources with blank clips.
			GameObject sound = new GameObject("TrainSound");
			TrainSound ts = Kit.Add<TrainSound>(sound);
			ts.as_start = Source(sound, "Start", "train_start", false);
			ts.as_driving = Source(sound, "Driving", "train_driving", true);
			ts.as_brake = Source(sound, "Brake", "train_brake", false);
			ts.as_stop = Source(sound, "Stop", "train_stop", false);
			Prefabs.TrainSound = sound;
		}

		static void DirectionButton(GameObject axis, string name, Vector3 pos)
		{
			GameObject button = Kit.Child(axis, name, pos);
			MeshRenderer r = Kit.Renderer(button, "DirectionButton");
			r.enabled = false;
			BoxCollider c = Kit.Box(button, Vector3.zero, new Vector3(1.2f, 0.6f, 1.2f));
			c.enabled = false;
		}

		static AudioSource Source(GameObject parent, string name, string clip, bool loop)
		{
			GameObject go = Kit.Child(parent, name);
			AudioSource a = go.AddComponent<AudioSource>();
			a.clip = Prefabs.Clip(clip);
			a.loop = loop;
			a.playOnAwake = false;
			return a;
		}
	}
}
