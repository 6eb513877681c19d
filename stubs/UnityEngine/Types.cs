// Stand-in for the Unity engine (not rebuilt), with only the members the project calls: vectors, an
// orthographic camera, a raycast onto BoxColliders, input and clock set by the host, and small services.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3();
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1;
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Color
    {
        public float r, g, b, a;

        public static Color green => new Color { g = 1, a = 1 };
        public static Color red => new Color { r = 1, a = 1 };
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
    }

    // Orthographic, looking down z: a screen of 800 x 600 px centred on the camera's x, y, 2 x orthographicSize units high.
    public class Camera : Component
    {
        public float orthographicSize = 5;

        public Vector3 ScreenToWorldPoint(Vector3 p) => transform.position + new Vector3(p.x - 400, p.y - 300) * (orthographicSize / 300) + new Vector3(0, 0, p.z);
        public Ray ScreenPointToRay(Vector3 p) => new Ray { origin = ScreenToWorldPoint(new Vector3(p.x, p.y)), direction = new Vector3(0, 0, 1) };

        // Host side.
        public Vector3 WorldToScreenPoint(Vector3 p) => (p - transform.position) * (300 / orthographicSize) + new Vector3(400, 300);
    }

    public struct Ray
    {
        public Vector3 origin, direction;
    }

    public struct RaycastHit
    {
        public Collider collider;
    }

    public class Collider : Component
    {
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public static class Physics
    {
        // The first BoxCollider on an active object whose box around its x, y holds the ray's x, y.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            // Ignores the ray's direction, z and maxDistance and takes the first BoxCollider in
            // creation order, unlike Unity, which returns the nearest hit along the ray within
            // maxDistance.
            hitInfo = new RaycastHit
            {
                collider = GameObject.All.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<BoxCollider>()).FirstOrDefault(c => c != null
                    && Math.Abs(ray.origin.x - c.transform.position.x) * 2 <= c.size.x && Math.Abs(ray.origin.y - c.transform.position.y) * 2 <= c.size.y)
            };
            return hitInfo.collider != null;
        }
    }

    public enum KeyCode { None, F12 }

    public enum TouchScreenKeyboardType { Default }

    public struct Touch
    {
        public Vector2 position, deltaPosition;
    }

    // The host sets the left button, the scroll wheel, a key and the touches; the frame's end clears all but the button held.
    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool ButtonDown, ButtonHeld, ButtonUp;
        public static float ScrollWheel;
        public static KeyCode Key;
        public static Touch[] Touches = new Touch[0];

        public static int touchCount => Touches.Length;
        public static bool GetMouseButtonDown(int button) => button == 0 && ButtonDown;
        public static bool GetMouseButton(int button) => button == 0 && ButtonHeld;
        public static bool GetMouseButtonUp(int button) => button == 0 && ButtonUp;
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? ScrollWheel : 0;
        public static Touch GetTouch(int index) => Touches[index];
        public static bool GetKeyDown(KeyCode key) => key == Key;

        internal static void EndFrame()
        {
            ButtonDown = ButtonUp = false;
            ScrollWheel = 0;
            Key = KeyCode.None;
            Touches = new Touch[0];
        }
    }

    public static class Time
    {
        /// <summary>
        /// Advances only by 0.1 per Engine.Frame and is set by the host, unlike Unity's read-only
        /// real-time clock.
        /// </summary>
        public static float realtimeSinceStartup;
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Held in memory only and cleared by Engine.Reset, unlike Unity, which keeps preferences
        /// on disk between runs.
        /// </summary>
        internal static readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue) => Values.ContainsKey(key) ? Values[key] : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public static class Application
    {
        public static bool HasQuit { get; internal set; }

        /// <summary>
        /// Only sets a flag, unlike Unity, which shuts down the built application.
        /// </summary>
        public static void Quit() => HasQuit = true;
    }

    public class Animator : Component
    {
        public string State { get; private set; }

        public void Play(string stateName) => State = stateName;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        public static EventSystem current = new EventSystem();

        /// <summary>
        /// Always false here, unlike Unity, which reports whether the pointer is over a UI object.
        /// </summary>
        public bool IsPointerOverGameObject() => false;
    }
}
