// Stand-in for the Unity engine's UnityEngine API: objects, game objects, components, camera, collider and meshes, only what this game calls; meshes are kept, not drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Nothing here overloads ==, so a destroyed object still compares unequal to null, unlike
	/// Unity, where a destroyed object equals null; test the destroyed flag instead.
	/// </summary>
	public class Object
	{
		// Live game objects and components, in creation order.
		private static readonly List<Object> registry = new List<Object>();
		private static readonly List<KeyValuePair<Object, float>> pending_destroys = new List<KeyValuePair<Object, float>>();

		private string object_name;
		internal bool destroyed;

		public virtual string name
		{
			get { return object_name; }
			set { object_name = value; }
		}

		internal static void Register(Object obj)
		{
			registry.Add(obj);
		}

		public static void Destroy(Object obj, float t = 0f)
		{
			if (obj == null || obj.destroyed)
			{
				return;
			}
			if (t <= 0f)
			{
				// Removal happens at once, unlike Unity, which destroys the object at the end of
				// the current frame.
				obj.DestroyNow();
			}
			else
			{
				pending_destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
			}
		}

		internal static void ProcessPendingDestroys()
		{
			for (int i = 0; i < pending_destroys.Count; i++)
			{
				if (Time.time >= pending_destroys[i].Value)
				{
					Object obj = pending_destroys[i].Key;
					pending_destroys.RemoveAt(i);
					i--;
					if (!obj.destroyed)
					{
						obj.DestroyNow();
					}
				}
			}
		}

		internal virtual void DestroyNow()
		{
			destroyed = true;
			registry.Remove(this);
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			ProcessPendingDestroys();
			List<T> found = new List<T>();
			foreach (Object obj in registry)
			{
				if (obj is T match)
				{
					found.Add(match);
				}
			}
			return found.ToArray();
		}
	}

	public class GameObject : Object
	{
		private readonly List<Component> components = new List<Component>();
		public Transform transform;

		public GameObject(string name)
		{
			this.name = name;
			Register(this);
			transform = AddComponent<Transform>();
		}

		public Renderer renderer => GetComponent<Renderer>();

		public static GameObject Find(string name)
		{
			foreach (GameObject go in FindObjectsOfType<GameObject>())
			{
				if (go.name == name)
				{
					return go;
				}
			}
			return null;
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			Attach(component);
			return component;
		}

		public Component AddComponent(string className)
		{
			System.Type type = System.Type.GetType("UnityEngine." + className);
			Component component = (Component)System.Activator.CreateInstance(type);
			Attach(component);
			return component;
		}

		private void Attach(Component component)
		{
			component.gameObject = this;
			components.Add(component);
			Register(component);
		}

		internal void Detach(Component component)
		{
			components.Remove(component);
		}

		public T GetComponent<T>()
		{
			foreach (Component component in components)
			{
				if (component is T match)
				{
					return match;
				}
			}
			return default(T);
		}

		public Component GetComponent(System.Type type)
		{
			foreach (Component component in components)
			{
				if (type.IsInstanceOfType(component))
				{
					return component;
				}
			}
			return null;
		}

		internal override void DestroyNow()
		{
			base.DestroyNow();
			foreach (Component component in components.ToArray())
			{
				component.DestroyNow();
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform => gameObject != null ? gameObject.transform : null;

		public Renderer renderer => gameObject != null ? gameObject.GetComponent<Renderer>() : null;

		public override string name
		{
			get { return gameObject != null ? gameObject.name : base.name; }
			set
			{
				if (gameObject != null)
				{
					gameObject.name = value;
				}
				else
				{
					base.name = value;
				}
			}
		}

		public T GetComponent<T>()
		{
			return gameObject != null ? gameObject.GetComponent<T>() : default(T);
		}

		public Component GetComponent(System.Type type)
		{
			return gameObject != null ? gameObject.GetComponent(type) : null;
		}

		internal override void DestroyNow()
		{
			base.DestroyNow();
			if (gameObject != null)
			{
				gameObject.Detach(this);
			}
		}
	}

	public class Behaviour : Component
	{
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public class Transform : Component
	{
		/// <summary>
		/// This is a plain field, so setting parent does not move the child, unlike Unity, where
		/// position is in world space and follows the parent.
		/// </summary>
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public Transform parent;
	}

	public class Camera : Behaviour
	{
		public float fov = 60f;
		public Color backgroundColor;

		public static Camera main
		{
			get
			{
				// This looks up the object name Main Camera and then falls back to any camera,
				// unlike Unity, which returns the first enabled camera tagged MainCamera.
				GameObject named = GameObject.Find("Main Camera");
				Camera cam = named != null ? named.GetComponent<Camera>() : null;
				if (cam != null)
				{
					return cam;
				}
				Camera[] cameras = FindObjectsOfType<Camera>();
				return cameras.Length > 0 ? cameras[0] : null;
			}
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			float aspect = (float)Screen.width / Screen.height;
			float tan_half = Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad);
			float x_ndc = 2f * position.x / Screen.width - 1f;
			float y_ndc = 2f * position.y / Screen.height - 1f;
			Vector3 local = new Vector3(x_ndc * tan_half * aspect, y_ndc * tan_half, 1f).normalized;
			return new Ray(transform.position, transform.rotation * local);
		}
	}

	public class Collider : Component
	{
		public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			// Only the transform's position is applied and its rotation and scale are ignored,
			// unlike Unity, where the box turns and scales with its transform.
			Vector3 c = (transform != null ? transform.position : Vector3.zero) + center;
			float[] origin = { ray.origin.x, ray.origin.y, ray.origin.z };
			float[] dir = { ray.direction.x, ray.direction.y, ray.direction.z };
			float[] mid = { c.x, c.y, c.z };
			float[] half = { Mathf.Abs(size.x) * 0.5f, Mathf.Abs(size.y) * 0.5f, Mathf.Abs(size.z) * 0.5f };
			float t_enter = float.NegativeInfinity;
			float t_exit = float.PositiveInfinity;
			int enter_axis = -1;
			for (int i = 0; i < 3; i++)
			{
				float lo = mid[i] - half[i];
				float hi = mid[i] + half[i];
				if (dir[i] == 0f)
				{
					if (origin[i] < lo || origin[i] > hi)
					{
						return false;
					}
					continue;
				}
				float t1 = (lo - origin[i]) / dir[i];
				float t2 = (hi - origin[i]) / dir[i];
				if (t1 > t2)
				{
					float swap = t1;
					t1 = t2;
					t2 = swap;
				}
				if (t1 > t_enter)
				{
					t_enter = t1;
					enter_axis = i;
				}
				if (t2 < t_exit)
				{
					t_exit = t2;
				}
			}
			if (enter_axis < 0 || t_enter > t_exit || t_enter < 0f || t_enter > maxDistance)
			{
				return false;
			}
			hitInfo.point = ray.origin + ray.direction * t_enter;
			hitInfo.distance = t_enter;
			return true;
		}
	}

	public class Texture : Object
	{
	}

	public class Material : Object
	{
		public Texture mainTexture;
		public int renderQueue = 2000;
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Color[] colors = new Color[0];
		public int[] triangles = new int[0];
		public Bounds bounds;

		public void Clear()
		{
			vertices = new Vector3[0];
			uv = new Vector2[0];
			colors = new Color[0];
			triangles = new int[0];
			bounds = new Bounds();
		}
	}

	public class MeshFilter : Component
	{
		private Mesh current_mesh;

		public Mesh mesh
		{
			get
			{
				if (current_mesh == null)
				{
					current_mesh = new Mesh();
				}
				return current_mesh;
			}
			set { current_mesh = value; }
		}
	}

	public class Renderer : Component
	{
		private Material current_material;

		public Material material
		{
			get
			{
				if (current_material == null)
				{
					current_material = new Material();
				}
				return current_material;
			}
			set { current_material = value; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}
}
