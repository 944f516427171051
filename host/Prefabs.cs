using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Valrelio.EduApp32;

namespace EduApp32.Host
{
	/// <summary>
	/// The prefabs and Resources the scripts instantiate, built in code as assets (no art: named
	/// objects, blank materials and clips, colliders sized from the track geometry). Scene builders
	/// read these fields to fill PrefabHolder, UIScript, TitleScript and SoundManager.
	/// </summary>
	public static class Prefabs
	{
		public const int UILayer = 5;
		public const int TestRailLayer = 8;
		public const int TipLayer = 9;
		public const int WagonLayer = 10;
		public const int FloorLayer = 11;
		public const int WallLayer = 12;

		/// <summary>
		/// The project's layer names and collision matrix: probe rails (TestRail) ignore each
		/// other; rail tips meet only tips and walls; wagon triggers, pin dead-end and point
		/// wagon colliders meet only each other.
		/// </summary>
		public static void SetupLayers()
		{
			LayerMask.SetLayerName(0, "Default");
			LayerMask.SetLayerName(1, "TransparentFX");
			LayerMask.SetLayerName(2, "Ignore Raycast");
			LayerMask.SetLayerName(4, "Water");
			LayerMask.SetLayerName(UILayer, "UI");
			LayerMask.SetLayerName(TestRailLayer, "TestRail");
			LayerMask.SetLayerName(TipLayer, "Tip");
			LayerMask.SetLayerName(WagonLayer, "Wagon");
			LayerMask.SetLayerName(FloorLayer, "Floor");
			LayerMask.SetLayerName(WallLayer, "Wall");
			Physics.IgnoreLayerCollision(TestRailLayer, TestRailLayer, true);
			for (int x = 0; x < 32; x++)
			{
				Physics.IgnoreLayerCollision(TipLayer, x, x != TipLayer && x != WallLayer);
				Physics.IgnoreLayerCollision(WagonLayer, x, x != WagonLayer);
			}
		}

		// PrefabHolder
		public static GameObject Rail;
		public static GameObject[] Rails;
		public static GameObject[] Splines = new GameObject[0];
		public static GameObject Pin;
		public static GameObject InnerPin;
		public static GameObject Point;
		public static GameObject Girder;
		public static GameObject Arrows;
		public static GameObject Arrow;
		public static GameObject Train;
		public static GameObject Wagon;
		public static List<GameObject> WagonTypes;
		public static GameObject TrainSound;
		public static GameObject Sight;
		public static List<GameObject> Sights;
		public static List<GameObject> RailAttachments;

		// UI
		public static GameObject SightSelectButton;
		public static GameObject TrainSelectButton;
		public static GameObject RailAttachmentSelectButton;
		public static GameObject SaveDataButton;
		public static GameObject SaveDataButton_zh_TW;

		// Resources.Load
		public static GameObject Purchaser;
		public static GameObject ValrelioAccessLogger;
		public static GameObject GoogleMobileAdsManager;
		public static GameObject GAv4;
		public static GameObject RewardVideoAdManager;

		static bool built;
		static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
		static readonly Dictionary<string, Material> materials = new Dictionary<string, Material>();

		/// <summary>
		/// A blank clip of that name, one second long, shared by name.
		/// </summary>
		public static AudioClip Clip(string name)
		{
			AudioClip clip;
			if (!clips.TryGetValue(name, out clip) || clip == null)
			{
				clip = new AudioClip(name, 1f);
				clips[name] = clip;
			}
			return clip;
		}

		/// <summary>
		/// A blank material of that name, shared by name.
		/// </summary>
		public static Material Mat(string name)
		{
			Material m;
			if (!materials.TryGetValue(name, out m) || m == null)
			{
				m = new Material();
				m.name = name;
				materials[name] = m;
			}
			return m;
		}

		/// <summary>
		/// Builds every prefab once (inside EngineHost.AssetScope) and registers the Resources.
		/// Later calls only register again (registries survive EngineHost.Reset anyway).
		/// </summary>
		public static void Build()
		{
			if (!built)
			{
				using (EngineHost.AssetScope())
				{
					PrefabBuild.Rails();
					PrefabBuild.Pins();
					PrefabBuild.ArrowsPrefab();
					PrefabBuild.Trains();
					PrefabBuild.Sights();
					PrefabBuild.Attachments();
					PrefabBuild.UiButtons();
					PrefabBuild.ResourcePrefabs();
				}
				built = true;
			}
			EngineHost.RegisterResource("Purchaser", Purchaser);
			EngineHost.RegisterResource("ValrelioAccessLogger", ValrelioAccessLogger);
			EngineHost.RegisterResource("GoogleMobileAdsManager", GoogleMobileAdsManager);
			EngineHost.RegisterResource("GAv4", GAv4);
			EngineHost.RegisterResource("RewardVideoAdManager", RewardVideoAdManager);
			RegisterTextAssets();
		}

		/// <summary>
		/// Every file under Resources/ beside the binary as a TextAsset, by its path without the
		/// extension (e.g. "Strings-Howto/en").
		/// </summary>
		static void RegisterTextAssets()
		{
			string dir = Path.Combine(AppContext.BaseDirectory, "Resources");
			if (!Directory.Exists(dir))
			{
				return;
			}
			foreach (string file in Directory.GetFiles(dir, "*.txt", SearchOption.AllDirectories))
			{
				string rel = Path.GetRelativePath(dir, file).Replace('\\', '/');
				string key = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
				TextAsset asset = new TextAsset(File.ReadAllText(file));
				asset.name = Path.GetFileNameWithoutExtension(file);
				EngineHost.RegisterResource(key, asset);
			}
		}

		/// <summary>
		/// Sets every prefab field of the scene's PrefabHolder (its parents are the scene's own).
		/// </summary>
		public static void FillPrefabHolder(PrefabHolder h)
		{
			h.railPrefab = Rail;
			h.prefabRails = (GameObject[])Rails.Clone();
			h.prefabSplines = (GameObject[])Splines.Clone();
			h.pinPrefab = Pin;
			h.innerPinPrefab = InnerPin;
			h.pointPrefab = Point;
			h.girderPrefab = Girder;
			h.arrowsPrefab = Arrows;
			h.arrowPrefab = Arrow;
			h.trainPrefab = Train;
			h.wagonPrefab = Wagon;
			h.wagonTypePrefabs = new List<GameObject>(WagonTypes);
			h.trainSoundPrefab = TrainSound;
			h.sightPrefab = Sight;
			h.sightPrefabs = new List<GameObject>(Sights);
			h.railAttachmentPrefabs = new List<GameObject>(RailAttachments);
		}

		/// <summary>
		/// Sets every AudioClip field of the SoundManager to a blank clip named after the field
		/// (bgm_Plays gets three). The scene adds the AudioSource itself.
		/// </summary>
		public static void FillSoundManager(SoundManager s)
		{
			foreach (System.Reflection.FieldInfo f in typeof(SoundManager).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
			{
				if (f.FieldType == typeof(AudioClip))
				{
					f.SetValue(s, Clip(f.Name));
				}
				else if (f.FieldType == typeof(AudioClip[]))
				{
					f.SetValue(s, new AudioClip[] { Clip(f.Name + "_0"), Clip(f.Name + "_1"), Clip(f.Name + "_2") });
				}
			}
		}

		/// <summary>
		/// Like Unity's serializer: fills the null serialized fields (strings, lists, arrays,
		/// UnityEvents, [Serializable] classes) of the game's components on go and below, so scripts
		/// see empty values instead of null. Scene builders may call it on their objects too.
		/// </summary>
		public static void Serialized(GameObject go)
		{
			foreach (Component c in go.GetComponentsInChildren<Component>(true))
			{
				if (c == null)
				{
					continue;
				}
				Type t = c.GetType();
				if (t.Assembly != typeof(PrefabHolder).Assembly)
				{
					continue;
				}
				while (t != null && t.Assembly == typeof(PrefabHolder).Assembly)
				{
					foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
					{
						bool serialized = (f.IsPublic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)) || f.IsDefined(typeof(SerializeField), true);
						if (!serialized || f.GetValue(c) != null)
						{
							continue;
						}
						Type ft = f.FieldType;
						object value = null;
						if (ft == typeof(string))
						{
							value = "";
						}
						else if (ft.IsArray)
						{
							value = Array.CreateInstance(ft.GetElementType(), 0);
						}
						else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
						{
							value = Activator.CreateInstance(ft);
						}
						else if (ft.Namespace == "UnityEngine.Events" && ft.IsClass && !ft.IsAbstract && ft.GetConstructor(Type.EmptyTypes) != null)
						{
							value = Activator.CreateInstance(ft);
						}
						if (value != null)
						{
							f.SetValue(c, value);
						}
					}
					t = t.BaseType;
				}
			}
		}
	}
}
