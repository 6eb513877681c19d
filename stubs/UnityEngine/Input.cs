// Stand-in for the Unity engine, which is not rebuilt: a plain stand-in with only the members the
// project calls. Input and clock set by the host, in-memory PlayerPrefs, Debug, Application, Animator.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None, F12 }

    public enum TouchScreenKeyboardType { Default }

    public struct Touch
    {
        public Vector2 position, deltaPosition;
    }

    /// <summary>
    /// The host sets the left button, the scroll wheel, a key and the touches for a frame.
    /// </summary>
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
        public static float realtimeSinceStartup;
    }

    public static class PlayerPrefs
    {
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

        public bool IsPointerOverGameObject() => false;
    }
}
