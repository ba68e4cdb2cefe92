// Stand-in for the game engine (no engine runs here): the objects, components, time, keys and log that
// src/ uses, and what Maze/Program.cs needs to build a scene and run its frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class GameObject {
		// The objects of the loaded scene.
		public static List<GameObject> scene = new List<GameObject>();
		public string name;
		public int layer;
		public bool activeSelf = true;
		public Transform transform;
		private List<Component> components = new List<Component>();

		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform>();
			scene.Add(this);
		}

		public void SetActive(bool value) {
			activeSelf = value;
		}

		public T AddComponent<T>() where T : Component, new() {
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : Component {
			return components.OfType<T>().FirstOrDefault();
		}

		// Calls the method, private or public, on each script of the object that has it.
		public void SendMessage(string method, params object[] args) {
			foreach(Component component in components){
				MethodInfo info = component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if(info != null){
					info.Invoke(component, args);
				}
			}
		}
	}

	public class Component {
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {}

	public class Camera : Behaviour {}

	public class Transform : Component {
		public Vector3 position;
		public Quaternion rotation = Quaternion.Euler(0, 0, 0);
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformDirection(Vector3 direction) {
			return rotation * direction;
		}
	}

	public class Material {
		public string name;
	}

	public class MeshRenderer : Component {
		public Material sharedMaterial;
		private Material instance;
		// Reading it makes the renderer's own copy of its shared material, once.
		public Material material {
			get { return instance ?? (instance = new Material { name = sharedMaterial.name + " (Instance)" }); }
		}
	}

	// Set by the start each frame.
	public static class Time {
		public static float time;
		public static float deltaTime;
	}

	public enum KeyCode { Alpha1 = '1', Alpha2 = '2', Alpha3 = '3', R = 'r' }

	public static class Input {
		// The keys released this frame, set by the start.
		public static HashSet<KeyCode> keys_up = new HashSet<KeyCode>();

		public static bool GetKeyUp(KeyCode key) {
			return keys_up.Contains(key);
		}
	}

	public static class Debug {
		public static void Log(object message) {
			Console.WriteLine(message);
		}
	}
}

namespace UnityEngine.UI {
	public class Text : Behaviour {}
}

namespace UnityEngine.SceneManagement {
	public static class SceneManager {
		// The scene asked for; the start loads it at the end of the frame.
		public static string requested;

		public static void LoadScene(string name) {
			requested = name;
		}
	}
}
