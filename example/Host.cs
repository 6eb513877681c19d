/*
 * Drives the game without the engine's scene files or input devices. The constructor registers
 * three scene builders with Engine and loads scene 0. Run parses one text command into a scene
 * load, input state, a reflected method call or a text dump, then advances a frame. Fill stands in
 * for a scene file: it gives each public GameObject or Component field of a script a new child
 * object. Show walks the live objects to list panels, buttons, texts, the camera, list sizes and a
 * character map of the hexes. Stopped mirrors Application.HasQuit after each command and ends the
 * caller's read loop.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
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
        // Invariant culture makes int.Parse, float.Parse and the "0.##" formats in Show use '.'
        // for decimals whatever the machine's locale is.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Engine.Reset();
        Engine.AddScene("MainMenu", () =>
        {
            Fill(new GameObject("MainMenu").AddComponent<MainMenu>());
            // The GameManager object is created only with the main menu scene.
            new GameObject("GameManager").AddComponent<GameManager>();
        });
        Engine.AddScene("HexGame", () => Fill(new GameObject("HexGame").AddComponent<HexGame>()));
        Engine.AddScene("MapGenerator", () => Fill(new GameObject("MapGenerator").AddComponent<MapGeneratorDebugger>()));
        // Loading scene 0 here runs its first frame, so the menu exists before the first command
        // is read.
        Run("scene 0");
    }

    public bool Stopped { get; private set; }

    public string Run(string commandLine)
    {
        // Two empty strings are appended so w[1] and w[2] can be read without a length check. For
        // example, "frames" gives ["frames", "", ""], and int.Parse("") then throws a
        // FormatException, which is returned as an error line. An empty line gives ["", "", ""]
        // and reaches case "".
        var w = commandLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Concat(new[] { "", "" }).ToArray();
        var result = "";
        try
        {
            switch (w[0])
            {
                case "scene":
                    SceneManager.LoadScene(int.Parse(w[1]));
                    break;
                case "type":
                    // The padding words join into trailing spaces, which Trim removes: "type Login
                    // bob" joins to "bob  " and sets the text to "bob".
                    Find<InputField>(w[1]).text = string.Join(" ", w.Skip(2)).Trim();
                    break;
                case "select":
                    Find<Dropdown>(w[1]).value = int.Parse(w[2]);
                    break;
                case "press":
                    // The padding words are dropped, so Press sees only the words that were typed.
                    result = Press(w.Skip(1).Where(x => x != "").ToArray());
                    break;
                case "click":
                    // "click X Y" looks up the hex whose Id is "X_Y"; if there is none, First
                    // throws and the command reports an error.
                    var hex = Object.FindObjectsOfType<HexInfo>().First(h => h.CoreHex.Id == w[1] + "_" + w[2]);
                    Input.mousePosition = Object.FindObjectsOfType<Camera>()[0].WorldToScreenPoint(hex.transform.position);
                    // The press runs its own frame inside Button, and the Step after the switch
                    // delivers the release frame.
                    Button(true);
                    Button(false);
                    break;
                case "drag":
                    // The drag starts at (400, 300) and moves a quarter of the offset per frame.
                    // For example, "drag 100 -40" moves by (25, -10) four times and ends at (500,
                    // 260); the final Step releases the button there.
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
                    // Two fingers, each moved D/2 px outwards in this frame.
                    var d = float.Parse(w[1]) / 2;
                    Input.Touches = new[] { new Touch { position = new Vector2(300, 300), deltaPosition = new Vector2(-d, 0) }, new Touch { position = new Vector2(500, 300), deltaPosition = new Vector2(d, 0) } };
                    break;
                case "key":
                    Input.Key = (KeyCode)Enum.Parse(typeof(KeyCode), w[1]);
                    break;
                case "frames":
                    // Range(1, N - 1) runs N - 1 frames here, and the Step after the switch runs
                    // one more, N in total. "frames 1" runs only that last frame. "frames 0" makes
                    // Range throw, and the command reports an error.
                    Enumerable.Range(1, int.Parse(w[1]) - 1).ToList().ForEach(i => Step());
                    break;
                case "show":
                    // show, quit, an empty line and unknown commands return before the Step below,
                    // so they advance no frame.
                    return Show();
                case "quit":
                    Stopped = true;
                    return "";
                case "":
                    return "";
                default:
                    return "unknown command (see README)";
            }
            Step();
        }
        catch (Exception e)
        {
            // Methods invoked through reflection wrap their exception in a
            // TargetInvocationException, so the inner message is the one the script raised.
            return "error: " + (e.InnerException ?? e).Message;
        }
        // Checked after every command that ran a frame, so a script that quits ends the loop even
        // when the command was not quit.
        Stopped = Application.HasQuit;
        return Stopped ? (result + "\napplication quit").Trim() : result;
    }

    private static void Step()
    {
        if (Engine.Frame())
        {
            Engine.Frame();
        }
    }

    private static void Button(bool down)
    {
        // ButtonDown and ButtonHeld follow down, and ButtonUp is their opposite. Only a press runs
        // a frame here; the caller's next Step carries the release.
        Input.ButtonDown = Input.ButtonHeld = down;
        Input.ButtonUp = !down;
        if (down)
        {
            Step();
        }
    }

    private static T Find<T>(string name) where T : Component
    {
        // The first component of type T whose object has the given name. A miss throws, and Run
        // returns it as "error: no <name>".
        return Object.FindObjectsOfType<T>().FirstOrDefault(c => c.name == name) ?? throw new ArgumentException("no " + name);
    }

    private static string Press(string[] w)
    {
        var all = Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.gameObject.activeInHierarchy).ToList();
        // at is 1 when the first word names an active behaviour that has the second word as a
        // method taking one argument exactly when more words follow. Otherwise at is 0 and the
        // first word is the method. For example, "press MainMenu Login" calls Login on the
        // MainMenu object if it declares Login(). "press BuyTechnology Mining" finds no object
        // named BuyTechnology, so it calls BuyTechnology("Mining") on the first behaviour that
        // declares it.
        var at = w.Length > 1 && all.Any(b => b.name == w[0] && Method(b, w[1], w.Length > 2) != null) ? 1 : 0;
        // All words after the method form one argument, so a value with spaces can be passed.
        var arg = string.Join(" ", w.Skip(at + 1));
        var behaviour = all.FirstOrDefault(b => (at == 0 || b.name == w[0]) && Method(b, w[at], arg != "") != null) ?? throw new ArgumentException("no method " + w[at]);
        var method = Method(behaviour, w[at], arg != "");
        var type = arg == "" ? null : method.GetParameters()[0].ParameterType;
        // An enum argument is parsed by name, ignoring case. Any other argument goes through
        // Convert.ChangeType, so "3" becomes 3 for an int parameter.
        var value = method.Invoke(behaviour, type == null ? null : new[] { type.IsEnum ? Enum.Parse(type, arg, true) : Convert.ChangeType(arg, type) });
        // A collection result is joined with ", ", for example a list of names. Strings and single
        // values go through Convert.ToString, so a void method's null result prints as nothing.
        return value is IEnumerable && !(value is string) ? string.Join(", ", ((IEnumerable)value).Cast<object>()) : Convert.ToString(value);
    }

    private static MethodInfo Method(MonoBehaviour behaviour, string name, bool withArgument)
    {
        // DeclaredOnly limits the search to public methods of the script's own class, so inherited
        // MonoBehaviour methods cannot be pressed.
        return behaviour.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
            .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == (withArgument ? 1 : 0));
    }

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
            // Objects whose names start with "Panel" are created inactive, except PanelMainMenu
            // and PanelDefault. All other objects start active.
            child.SetActive(!field.Name.StartsWith("Panel") || field.Name == "PanelMainMenu" || field.Name == "PanelDefault");
            // A GameObject field gets the child itself. A Component field gets a new component of
            // the field's exact type on the child, added through the generic AddComponent.
            field.SetValue(behaviour, type == typeof(GameObject) ? child : typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type).Invoke(child, null));
            if (field.Name == "LoginFailed")
            {
                // The scene's label, shown by the script on a failed login.
                child.GetComponent<Text>().text = "Login failed";
                child.SetActive(false);
            }
            if (field.Name == "PanelEndGame")
            {
                // Panels with their own script get it added and filled in turn, so fields such as
                // AttackInfoPanel.DamageText also get objects.
                Fill(child.AddComponent<EndGameInfo>());
            }
            if (field.Name == "PanelAttack")
            {
                Fill(child.AddComponent<AttackInfoPanel>());
            }
            if (field.Name == "battleScrollView")
            {
                // The list's item prototype is created inactive, with the BattleListItem script
                // and the Text it writes to.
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
        // Everything under a root named HexMap is left out of the panel, button and text lines;
        // the map is drawn separately below.
        var shown = objects.Where(g => g.activeInHierarchy && Root(g).name != "HexMap").ToList();
        // Buttons that are not interactable are marked "(off)". Each non-empty Text becomes a line
        // "name: text", with its lines trimmed and joined by " / ".
        var s = "scene: " + Engine.SceneName + (GameManager.DebugMode ? " (debug mode)" : "")
            + "\npanels: " + string.Join(" ", shown.Where(g => g.name.StartsWith("Panel")).Select(g => g.name))
            + "\nbuttons: " + string.Join(" ", shown.Where(g => g.name.StartsWith("Button")).Select(g => g.name + (g.GetComponent<Button>()?.interactable == false ? " (off)" : "")))
            + string.Concat(shown.Where(g => g.GetComponent<Text>()?.text.Length > 0).Select(g => "\n" + g.name + ": " + string.Join(" / ", g.GetComponent<Text>().text.Trim().Split('\n').Select(l => l.Trim()))));
        foreach (var c in Object.FindObjectsOfType<Camera>().Take(1))
        {
            s += string.Format("\ncamera: x {0:0.##} y {1:0.##} size {2:0.##}", c.transform.position.x, c.transform.position.y, c.orthographicSize);
        }
        s += "\nlists: " + string.Join(", ", Object.FindObjectsOfType<DynamicScrollView>().Select(v => v.name + " " + v.totalItemCount));
        // The map, cut to the columns and rows that are not all fog (legend in the README).
        var hexes = Object.FindObjectsOfType<HexInfo>();
        // Each hex Id maps to its cell string, built from the names of the hex's active direct
        // children.
        var cells = hexes.ToDictionary(h => h.CoreHex.Id, h => Cell(h, objects.Where(g => g.transform.parent == h.transform && g.activeSelf).Select(g => g.name).ToList()));
        var seen = hexes.Where(h => h.name != "Fog").Select(h => h.CoreHex).ToList();
        // Every cell is padded to the longest cell plus one. The width is 0 when there are no
        // hexes.
        var width = cells.Values.Select(c => c.Length + 1).DefaultIfEmpty().Max();
        // The loop starts one row above the first row with a non-fog hex, so that row prints the
        // column numbers. When every hex is fog, seen is empty and no map is printed.
        for (int y = (seen.Min(h => (int?)h.Y) ?? 0) - 1; seen.Count > 0 && y <= seen.Max(h => h.Y); y++)
        {
            var xs = Enumerable.Range(seen.Min(h => h.X), seen.Max(h => h.X) - seen.Min(h => h.X) + 1);
            // Each data row is indented by one space plus half a cell on odd rows, to follow the
            // odd-r layout. For example, with width 4, row 3 gets 1 + 1 * 4 / 2 = 3 spaces and row
            // 2 gets 1. Fog hexes inside the bounding box still print as "#".
            s += y < seen.Min(h => h.Y) ? "\n   " + string.Concat(xs.Select(x => x.ToString().PadRight(width)))
                : "\n" + y.ToString().PadLeft(2) + new string(' ', 1 + y % 2 * width / 2) + string.Concat(xs.Select(x => cells[x + "_" + y].PadRight(width))).TrimEnd();
        }
        foreach (var h in hexes.Where(h => h.CityName != null))
        {
            s += string.Format("\ncity {0} at {1},{2}: level {3}, next in {4}, population {5:0.##}, supply {6:0.##}", h.CityName.text, h.CoreHex.X, h.CoreHex.Y,
                h.CitySize.text, h.NextLevelPopulation.text.Trim(), h.CityPopulation.value, h.CityUnitSupply.value);
        }
        // Units standing on hexes named Fog are not listed.
        return s + string.Concat(hexes.Where(h => h.HexUnit != null && h.name != "Fog").Select(h => string.Format("\nunit {0} at {1},{2}: health {3}", h.HexUnit.name, h.CoreHex.X, h.CoreHex.Y, Health(h))));
    }

    private static string Cell(HexInfo hex, System.Collections.Generic.List<string> children)
    {
        // The first '+' part of the hex name is the terrain, and each later part is cut to its
        // capitals. For example, "Grass+TownCenter" starts the cell with "gTC".
        var terrain = hex.name.Split('+');
        if (terrain[0] == "Fog")
        {
            return "#";
        }
        var unit = hex.HexUnit == null ? null : hex.HexUnit.name.Split(' ');
        // The cell is built in this order: terrain, overlays, "^" for a border, "C" and the city
        // size, the unit, then "@", "*", "!" and the distance text. For example, grass with a unit
        // named "Warrior 2" at health 10 that is selected gives "gW2:10@". A unit name of more
        // than two words has its capitals lowercased.
        return (terrain[0] == "DeepOcean" ? "~" : terrain[0] == "Ocean" ? "-" : terrain[0].Substring(0, 1).ToLower())
            + string.Concat(terrain.Skip(1).Select(Initials)) + (children.Contains("Border") ? "^" : "")
            + (hex.CityName != null ? "C" + hex.CitySize.text : "")
            + (unit == null ? "" : (unit.Length > 2 ? Initials(unit[0]).ToLower() : Initials(unit[0])) + unit[1].Last() + ":" + Health(hex))
            + (children.Contains("Selected") ? "@" : "") + (children.Contains("Move") ? "*" : "") + (children.Contains("Attack") ? "!" : "")
            + (children.Contains("Distance") ? hex.GetComponentInChildren<Text>().text : "");
    }

    private static string Initials(string name)
    {
        // For example, "LumberMill" gives "LM"; a name with no capitals gives "".
        return new string(name.Where(char.IsUpper).ToArray());
    }

    private static string Health(HexInfo hex)
    {
        return hex.HexUnit.GetComponent<UnitInfo>().Health.text;
    }

    private static GameObject Root(GameObject g)
    {
        // Follows parents up to the object that has no parent.
        return g.transform.parent == null ? g : Root(g.transform.parent.gameObject);
    }
}
