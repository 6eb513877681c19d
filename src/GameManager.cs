/*
 * Keeps a single manager alive across scene loads, either the one placed in a scene or one created
 * on first access.
 */
using BillionWorlds.Core.Client;
using BillionWorlds.Core.Models;
using BillionWorlds.Server;
using UnityEngine;

/// <summary>
/// Kept across scenes: the game's parameters and the client shared by every scene.
/// </summary>
public class GameManager : MonoBehaviour
{
    private static GameManager _current;

    public static bool DebugMode;

    public NewGameContainer GameParameters;

    public GameClient GlobalGameClient = new GameClient(new GameServer());

    public static GameManager Current
    {
        get
        {
            // When there is no manager yet, a new object is made and kept across loads, so callers
            // always get one.
            if (_current == null)
            {
                var managerObject = new GameObject("GameManager");
                DontDestroyOnLoad(managerObject);
                _current = managerObject.AddComponent<GameManager>();
            }
            return _current;
        }
    }

    private void Awake()
    {
        if (_current == null)
        {
            _current = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (_current != this)
        {
            // A second manager, such as one in a reloaded scene, removes its whole object so only
            // the first survives.
            Destroy(gameObject);
        }
    }

    public void Log(string message)
    {
        if (DebugMode)
        {
            Debug.Log(message);
        }
    }
}
