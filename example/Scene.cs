using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace GameHost
{
	/// <summary>
	/// Builds the game's main scene (scene prefabs plus one object per singleton) and runs its frames.
	/// Tests build their scene with it too.
	/// </summary>
	public static class Scene
	{
		public const float FrameTime = 1f / 30f;

		public static Assembly GameAssembly
		{
			get { return typeof(Singleton<>).Assembly; }
		}

		public static void Build(string saveFolder)
		{
			Engine.Reset();
			saveFolder = Path.GetFullPath(saveFolder);
			Directory.CreateDirectory(saveFolder);
			Application.persistentDataPath = saveFolder;
			GameServer.Reset();
			GameServer.dataPath = saveFolder;

			GameObject root = new GameObject("Scene");
			root.SetActive(false);
			// The game controller comes first, so its Start loads the saved game before any other Start runs.
			AddSingleton(root, typeof(GameController));
			string folder = Path.Combine(AppContext.BaseDirectory, "Resources", "Prefabs", "Scene");
			if (Directory.Exists(folder))
			{
				foreach (string file in Directory.GetFiles(folder, "*.prefab").OrderBy(f => f, StringComparer.Ordinal))
				{
					string name = Path.GetFileNameWithoutExtension(file);
					GameObject prefab = Resources.Load("Prefabs/Scene/" + name) as GameObject;
					if (prefab == null) throw new InvalidOperationException("prefab Prefabs/Scene/" + name + " did not load");
					GameObject obj = UnityEngine.Object.Instantiate(prefab, root.transform);
					obj.name = name;
				}
			}
			List<GameObject> built = Descendants(root).ToList();
			foreach (Type type in GameAssembly.GetTypes().Where(IsSingleton).OrderBy(t => t.Name, StringComparer.Ordinal))
			{
				if (built.Any(o => o.GetComponent(type) != null)) continue;
				AddSingleton(root, type);
			}
			root.SetActive(true);
		}

		static void AddSingleton(GameObject root, Type type)
		{
			GameObject obj = new GameObject(type.Name);
			obj.transform.SetParent(root.transform, false);
			obj.AddComponent(type);
			PrefabLoader.FillEmptyFields(obj);
		}

		public static void Frame()
		{
			Engine.RunFrame(FrameTime);
		}

		/// <summary>Sends the quit message to every component, so the game saves.</summary>
		public static void Quit()
		{
			Engine.SendApplicationQuit();
		}

		static bool IsSingleton(Type type)
		{
			if (type.IsAbstract || type.ContainsGenericParameters) return false;
			for (Type t = type.BaseType; t != null; t = t.BaseType)
			{
				if (t.IsGenericType && t.GetGenericTypeDefinition().Name == "Singleton`1") return true;
			}
			return false;
		}

		/// <summary>Every live object of the scene: each root in creation order, followed by its subtree.</summary>
		public static IEnumerable<GameObject> All()
		{
			return Engine.rootObjects.ToList().Where(o => o != null).SelectMany(Descendants);
		}

		public static IEnumerable<GameObject> Descendants(GameObject obj)
		{
			yield return obj;
			for (int i = 0; i < obj.transform.childCount; i++)
			{
				foreach (GameObject child in Descendants(obj.transform.GetChild(i).gameObject)) yield return child;
			}
		}

		public static string PathOf(GameObject obj)
		{
			string path = obj.name;
			for (Transform t = obj.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
			return path;
		}

		/// <summary>Objects whose path ends with name (one name or a path suffix), newest first.</summary>
		public static List<GameObject> FindAll(string name, bool activeOnly)
		{
			int hash = name.LastIndexOf('#');
			int index;
			if (hash > 0 && int.TryParse(name.Substring(hash + 1), out index))
			{
				// NAME#N: the N-th of the objects named so, oldest first.
				List<GameObject> matches = FindAll(name.Substring(0, hash), activeOnly);
				matches.Reverse();
				return index < matches.Count ? new List<GameObject> { matches[index] } : new List<GameObject>();
			}
			return All().Where(o => (!activeOnly || o.activeInHierarchy) && EndsWith(PathOf(o), name))
				.OrderByDescending(o => o.GetInstanceID()).ToList();
		}

		/// <summary>The newest active object whose path ends with name (one name or a path suffix), or null.</summary>
		public static GameObject Find(string name)
		{
			return FindAll(name, true).FirstOrDefault();
		}

		/// <summary>The newest active object whose path ends with name, else the newest inactive one.</summary>
		public static GameObject FindAny(string name)
		{
			return Find(name) ?? FindAll(name, false).FirstOrDefault();
		}

		static bool EndsWith(string path, string name)
		{
			return path == name || path.EndsWith("/" + name, StringComparison.Ordinal);
		}
	}
}
