// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): objects, components and a frame loop that the host drives with MonoBehaviour.Frame.
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		GameObject Owner => this as GameObject ?? ((Component)this).gameObject;
		public T GetComponent<T>() where T : class => Owner.m_components.OfType<T>().FirstOrDefault();
		public bool TryGetComponent<T>(out T component) where T : class => (component = GetComponent<T>()) != null;
		public T GetComponentInParent<T>() where T : class => GetComponent<T>() ?? Owner.transform.parent?.GetComponentInParent<T>();
		public T GetComponentInChildren<T>() where T : class => GetComponent<T>() ?? Owner.transform.m_children.Select(c => c.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
	}

	public class GameObject : Object
	{
		public readonly List<Component> m_components = new();
		readonly List<Component> _sleeping = new();
		public readonly Transform transform;
		public bool activeSelf = true;

		public GameObject(string name = "")
		{
			this.name = name;
			transform = AddComponent<Transform>();
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			var component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			m_components.Add(component);
			if (activeSelf) MonoBehaviour.Wake(component);
			else _sleeping.Add(component);
			return component;
		}

		public void SetActive(bool value)
		{
			// Deactivating leaves components already awake in the frame loop, so they keep getting
			// Update, unlike Unity.
			activeSelf = value;
			if (!value) return;
			_sleeping.ForEach(MonoBehaviour.Wake);
			_sleeping.Clear();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
	}

	public class Transform : Component
	{
		/// <summary>
		/// A plain field, not derived from parents, whereas Unity's position is in world space
		/// through the hierarchy.
		/// </summary>
		public Vector3 position;
		public Transform parent;
		public readonly List<Transform> m_children = new();
		public Transform Find(string name) => m_children.Find(c => c.gameObject.name == name);

		public void SetParent(Transform value)
		{
			// Does not remove the transform from an earlier parent's children, unlike Unity.
			parent = value;
			value.m_children.Add(this);
		}
	}

	public class MonoBehaviour : Component
	{
		record Repeating(MonoBehaviour Target, string Method, float Rate) { public float Next; }
		static readonly List<MonoBehaviour> s_all = new(), s_starting = new();
		static readonly List<Repeating> s_repeating = new();

		public void InvokeRepeating(string methodName, float time, float repeatRate) => s_repeating.Add(new(this, methodName, repeatRate) { Next = Time.time + time });

		internal static void Wake(Component component)
		{
			Call(component, "Awake");
			if (component is not MonoBehaviour behaviour) return;
			s_all.Add(behaviour);
			s_starting.Add(behaviour);
		}

		// One frame: time moves on, pending Starts run, then due InvokeRepeating callbacks, Update and LateUpdate.
		public static void Frame(float deltaTime = 0.1f)
		{
			Time.time += deltaTime;
			var starting = s_starting.ToArray();
			s_starting.Clear();
			foreach (var behaviour in starting) Call(behaviour, "Start");
			foreach (var repeating in s_repeating.Where(r => r.Next <= Time.time).ToArray())
			{
				repeating.Next = Time.time + repeating.Rate;
				Call(repeating.Target, repeating.Method);
			}
			foreach (var method in new[] { "Update", "LateUpdate" })
			foreach (var behaviour in s_all.ToArray()) Call(behaviour, method);
			Input.down.Clear();
		}

		static void Call(object target, string method) => target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
	}

	public record struct Vector3(float x, float y, float z)
	{
		public static float Distance(Vector3 a, Vector3 b) => System.Numerics.Vector3.Distance(new(a.x, a.y, a.z), new(b.x, b.y, b.z));
	}

	public enum KeyCode { None, H, I }

	public static class Input
	{
		public static readonly HashSet<KeyCode> down = new(), held = new();
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetKey(KeyCode key) => held.Contains(key);
	}

	public static class Time
	{
		/// <summary>
		/// A settable field that Frame advances, whereas Unity's Time.time is read-only.
		/// </summary>
		public static float time;
	}

	public class Sprite { }
}

namespace UnityEngine.UI
{
	public class Text : Component
	{
		public bool supportRichText;
	}
}
