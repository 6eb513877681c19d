using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Mosframe;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Does the engine's part: builds the scenes as scene files would, sets the input and runs the frames.
/// </summary>
public class Host
{
    public Host()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Engine.Reset();
        Engine.AddScene("MainMenu", () =>
        {
            Fill(new GameObject("MainMenu").AddComponent<MainMenu>());
            new GameObject("GameManager").AddComponent<GameManager>();
        });
        Engine.AddScene("HexGame", () => Fill(new GameObject("HexGame").AddComponent<HexGame>()));
        Engine.AddScene("MapGenerator", () => Fill(new GameObject("MapGenerator").AddComponent<MapGeneratorDebugger>()));
        Run("scene 0");
    }

    public bool Stopped { get; private set; }

    /// <summary>
    /// Runs one command line and returns what it prints.
    /// </summary>
    public string Run(string commandLine)
    {
        var w = commandLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Concat(new[] { string.Empty }).ToArray();
        var result = string.Empty;
        try
        {
            switch (w[0])
            {
                case "scene":
                    SceneManager.LoadScene(int.Parse(w[1]));
                    break;
                case "type":
                    Find<InputField>(w[1]).text = string.Join(" ", w.Skip(2)).Trim();
                    break;
                case "select":
                    Find<Dropdown>(w[1]).value = int.Parse(w[2]);
                    break;
                case "press":
                    result = Press(w.Take(w.Length - 1).ToArray());
                    break;
                case "click":
                    var hex = Object.FindObjectsOfType<HexInfo>().First(h => h.CoreHex.X == int.Parse(w[1]) && h.CoreHex.Y == int.Parse(w[2]));
                    Input.mousePosition = MainCamera().WorldToScreenPoint(hex.transform.position);
                    Button(true);
                    Button(false);
                    break;
                case "drag":
                    Input.mousePosition = new Vector3(400, 300);
                    Button(true);
                    for (int i = 0; i < 4; i++)
                    {
                        Input.mousePosition += new Vector3(float.Parse(w[1]), float.Parse(w[2])) * 0.25f;
                        Step();
                    }
                    Button(false);
                    break;
                case "scroll":
                    Input.ScrollWheel = float.Parse(w[1]);
                    break;
                case "pinch":
                    // Two fingers that each moved D/2 px apart this frame.
                    var d = float.Parse(w[1]) / 2;
                    Input.Touches = new[] { new Touch { position = new Vector2(300, 300), deltaPosition = new Vector2(-d, 0) }, new Touch { position = new Vector2(500, 300), deltaPosition = new Vector2(d, 0) } };
                    break;
                case "key":
                    Input.Key = (KeyCode)Enum.Parse(typeof(KeyCode), w[1]);
                    break;
                case "frames":
                    Enumerable.Range(1, int.Parse(w[1]) - 1).ToList().ForEach(i => Step());
                    break;
                case "show":
                    return Show();
                case "quit":
                    Stopped = true;
                    return result;
                case "":
                    return result;
                default:
                    return "unknown command (see README)";
            }
            Step();
        }
        catch (Exception e)
        {
            return "error: " + (e.InnerException ?? e).Message;
        }
        Stopped = Application.HasQuit;
        return Stopped ? (result + "\napplication quit").Trim() : result;
    }

    /// <summary>
    /// One frame, and one more when a scene was loaded at its end, so that the new scene starts.
    /// </summary>
    private static void Step()
    {
        if (Engine.Frame())
        {
            Engine.Frame();
        }
    }

    /// <summary>
    /// The left button goes down for a frame and stays held, or is released on the next frame.
    /// </summary>
    private static void Button(bool down)
    {
        Input.ButtonDown = Input.ButtonHeld = down;
        Input.ButtonUp = !down;
        if (down)
        {
            Step();
        }
    }

    private static T Find<T>(string name) where T : Component
    {
        return Object.FindObjectsOfType<T>().FirstOrDefault(c => c.name == name) ?? throw new ArgumentException("no " + typeof(T).Name + " " + name);
    }

    private static Camera MainCamera()
    {
        return Object.FindObjectsOfType<Camera>().First();
    }

    /// <summary>
    /// Calls a public method of a behaviour on an active object (on the one named OBJECT when given).
    /// </summary>
    private static string Press(string[] w)
    {
        var all = Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.gameObject.activeInHierarchy).ToList();
        var at = w.Length > 2 && all.Any(b => b.name == w[1] && Method(b, w[2], w.Length > 3) != null) ? 2 : 1;
        var arg = string.Join(" ", w.Skip(at + 1));
        foreach (var behaviour in all.Where(b => at == 1 || b.name == w[1]))
        {
            var method = Method(behaviour, w[at], arg.Length > 0);
            if (method != null)
            {
                var type = arg.Length > 0 ? method.GetParameters()[0].ParameterType : null;
                var value = method.Invoke(behaviour, type == null ? null : new[] { type.IsEnum ? Enum.Parse(type, arg, true) : Convert.ChangeType(arg, type) });
                return value is IEnumerable && !(value is string) ? string.Join(", ", ((IEnumerable)value).Cast<object>()) : Convert.ToString(value);
            }
        }
        throw new ArgumentException("no method " + w[at]);
    }

    private static MethodInfo Method(MonoBehaviour behaviour, string name, bool withArgument)
    {
        return behaviour.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
            .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == (withArgument ? 1 : 0));
    }

    /// <summary>
    /// Gives each public field of a UI type a new child object named after the field.
    /// </summary>
    private static void Fill(Component behaviour)
    {
        foreach (var field in behaviour.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            var type = field.FieldType;
            // The selected unit is the game's state, not a reference that a scene file sets.
            if (field.Name == "CurrentlySelectedUnit" || type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
            {
                continue;
            }
            var child = new GameObject(field.Name);
            child.transform.parent = behaviour.transform;
            child.SetActive(!field.Name.StartsWith("Panel") || field.Name == "PanelMainMenu" || field.Name == "PanelDefault");
            field.SetValue(behaviour, type == typeof(GameObject) ? child : typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type).Invoke(child, null));
            if (field.Name == "LoginFailed")
            {
                // The scene file's label, shown by the script on a failed login.
                child.GetComponent<Text>().text = "Login failed";
                child.SetActive(false);
            }
            if (field.Name == "PanelEndGame")
            {
                Fill(child.AddComponent<EndGameInfo>());
            }
            if (field.Name == "PanelAttack")
            {
                Fill(child.AddComponent<AttackInfoPanel>());
            }
            if (field.Name == "battleScrollView")
            {
                var item = new GameObject("BattleListItem");
                item.AddComponent<BattleListItem>();
                item.AddComponent<Text>();
                item.SetActive(false);
                item.transform.parent = child.transform;
                child.GetComponent<DynamicScrollView>().itemPrototype = item;
            }
        }
    }

    private static string Show()
    {
        var objects = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).ToList();
        var children = objects.ToLookup(g => g.transform.parent);
        var shown = objects.Where(g => g.activeInHierarchy && Root(g).name != "HexMap").ToList();
        var s = new StringBuilder("scene: " + Engine.SceneName + (GameManager.DebugMode ? " (debug mode)" : string.Empty));
        s.Append("\npanels: " + string.Join(" ", shown.Where(g => g.name.StartsWith("Panel")).Select(g => g.name)));
        s.Append("\nbuttons: " + string.Join(" ", shown.Where(g => g.name.StartsWith("Button")).Select(g => g.name + (g.GetComponent<Button>()?.interactable == false ? " (off)" : string.Empty))));
        foreach (var g in shown)
        {
            var text = g.GetComponent<Text>()?.text;
            s.Append(string.IsNullOrEmpty(text) ? string.Empty : "\n" + g.name + ": " + string.Join(" / ", text.Trim().Split('\n').Select(l => l.Trim())));
        }
        var camera = Object.FindObjectsOfType<Camera>().FirstOrDefault();
        s.Append(camera == null ? string.Empty : string.Format("\ncamera: x {0:0.##} y {1:0.##} size {2:0.##}", camera.transform.position.x, camera.transform.position.y, camera.orthographicSize));
        s.Append("\nlists: " + string.Join(", ", Object.FindObjectsOfType<DynamicScrollView>().Select(v => v.name + " " + v.totalItemCount)));
        // The map, cut to the columns and rows that are not all fog.
        var hexes = Object.FindObjectsOfType<HexInfo>().Where(h => h.name != "Fog").ToList();
        var cells = Object.FindObjectsOfType<HexInfo>().ToDictionary(h => h.CoreHex, h => Cell(h, children[h.transform].Where(g => g.activeSelf).ToList()));
        var width = cells.Values.Select(c => c.Length + 1).DefaultIfEmpty().Max();
        var xs = hexes.Select(h => h.CoreHex.X).DefaultIfEmpty().ToList();
        var ys = hexes.Select(h => h.CoreHex.Y).DefaultIfEmpty().ToList();
        var columns = Enumerable.Range(xs.Min(), xs.Max() - xs.Min() + 1).ToList();
        s.Append(hexes.Count == 0 ? string.Empty : "\n   " + string.Concat(columns.Select(x => x.ToString().PadRight(width))));
        for (int y = ys.Min(); y <= ys.Max() && hexes.Count > 0; y++)
        {
            s.Append("\n" + y.ToString().PadLeft(2) + new string(' ', 1 + y % 2 * width / 2));
            s.Append(string.Concat(columns.Select(x => cells.First(c => c.Key.X == x && c.Key.Y == y).Value.PadRight(width))).TrimEnd());
        }
        foreach (var h in hexes.Where(h => h.CityName != null))
        {
            s.AppendFormat("\ncity {0} at {1},{2}: level {3}, next level in {4}, population {5:0.##}, supply {6:0.##}", h.CityName.text, h.CoreHex.X, h.CoreHex.Y,
                h.CitySize.text, h.NextLevelPopulation.text.Trim(), h.CityPopulation.value, h.CityUnitSupply.value);
        }
        foreach (var h in hexes.Where(h => h.HexUnit != null))
        {
            s.AppendFormat("\nunit {0} at {1},{2}: health {3}", h.HexUnit.name, h.CoreHex.X, h.CoreHex.Y, h.HexUnit.GetComponent<UnitInfo>().Health.text);
        }
        return s.ToString();
    }

    /// <summary>
    /// See the README: terrain, improvement, border, city, unit, highlights, debug distance.
    /// </summary>
    private static string Cell(HexInfo hex, List<GameObject> children)
    {
        var names = children.Select(g => g.name).ToList();
        var parts = hex.name.Split('+');
        var cell = parts[0] == "DeepOcean" ? "~" : parts[0] == "Ocean" ? "-" : parts[0] == "Fog" ? "#" : parts[0].Substring(0, 1).ToLower();
        cell += (parts.Length > 1 ? Initials(parts[1]) : string.Empty) + (names.Contains("Border") ? "^" : string.Empty);
        cell += hex.CityName != null ? "C" + hex.CitySize.text : string.Empty;
        if (hex.HexUnit != null)
        {
            var unit = hex.HexUnit.name.Split(' ');
            cell += (unit.Length > 2 ? Initials(unit[0]).ToLower() : Initials(unit[0])) + unit[1].Substring(unit[1].Length - 1) + ":" + hex.HexUnit.GetComponent<UnitInfo>().Health.text;
        }
        cell += (names.Contains("Selected") ? "@" : string.Empty) + (names.Contains("Move") ? "*" : string.Empty) + (names.Contains("Attack") ? "!" : string.Empty);
        return cell + children.FirstOrDefault(g => g.name == "Distance")?.GetComponent<Text>().text;
    }

    private static string Initials(string name)
    {
        return new string(name.Where(char.IsUpper).ToArray());
    }

    private static GameObject Root(GameObject g)
    {
        return g.transform.parent == null ? g : Root(g.transform.parent.gameObject);
    }
}
