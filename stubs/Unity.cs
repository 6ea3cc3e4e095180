// Plain stand-in for the Unity engine: the members that are called; nothing is drawn.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
	bool destroyed;

	public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

	/// <summary>
	/// Unity defers destruction to the end of the frame; here the object is marked destroyed and
	/// OnDestroy runs before Destroy returns.
	/// </summary>
	public static void Destroy(Object obj) {
		obj.destroyed = true;
		obj.Send("OnDestroy");
	}

	/// <summary>
	/// Finds only non-public methods, while Unity sends messages whatever their access.
	/// </summary>
	internal void Send(string message) => GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(this, null);
}

public class GameObject : Object
{
	readonly List<Component> components = new();
	public readonly Transform transform = new();

	public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

	public T AddComponent<T>() where T : Component, new() {
		var component = new T { gameObject = this };
		components.Add(component);
		component.Send("Awake");
		component.Send("OnEnable");
		return component;
	}
}

public class Transform { public Vector3 position; }

public class Component : Object
{
	public GameObject gameObject;
	public Transform transform => gameObject.transform;

	public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class MonoBehaviour : Component
{
	public bool enabled = true;
	public bool isActiveAndEnabled => enabled && this;

	// Runs it to its end at once.
	public void StartCoroutine(IEnumerator routine) {
		while (routine.MoveNext()) { }
	}
}

public record struct Vector3(float x, float y, float z)
{
	public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
	public float sqrMagnitude => x * x + y * y + z * z;
}

public record struct Vector2(float x, float y);
public record struct Rect(float x, float y, float width, float height);

public static class Time { public static float time; }

public static class Mathf
{
	public static float Min(float a, float b) => a < b ? a : b;
	public static float Max(float a, float b) => a > b ? a : b;
}

public class Texture2D(int width, int height) : Object
{
	public int width = width, height = height;

	public bool LoadImage(byte[] data) => data.Length > 8 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
}

public class Sprite : Object { public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new(); }
