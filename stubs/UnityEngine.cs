// Stand-in for the Unity engine, which is not on these machines: only the members that the
// plugin, the example and the tests call, with plain bodies that let the plugin's code run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        // The engine's scene: every object made and not yet destroyed.
        static readonly List<Object> live = new List<Object>();

        public string name;

        public Object()
        {
            live.Add(this);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return live.OfType<T>().FirstOrDefault();
        }

        public static void Destroy(Object obj)
        {
            live.Remove(obj);
        }
    }

    public class ScriptableObject : Object { }

    public class MonoBehaviour : Object { }

    public class Transform
    {
        public Vector3 position;
    }

    public class GameObject : Object
    {
        public Transform transform = new Transform();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
        }

        // Creates the component and calls its Awake, public or private, as the engine does.
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            component.name = name;
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        }
    }

    public struct Keyframe
    {
        public float time, value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }
    }

    public static class Mathf
    {
        public static float Min(params float[] values)
        {
            return values.Min();
        }
    }

    public static class Time
    {
        // The stand-in runs at a fixed 50 frames a second.
        public static float deltaTime => 0.02f;
    }
}
