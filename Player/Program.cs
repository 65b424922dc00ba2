// The start: does the Unity player's part and no more. It builds the first scene ("Start": an object with the
// game's AutoLoader, LoadOtherScene "Home"), then runs the player loop and reads the device's input as lines:
//   wait SECONDS | tap PATH | type PATH TEXT | back | show | quit
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

static class Program
{
    static int Main()
    {
        Application.AddLevel("Start", BuildStartScene);
        BuildStartScene();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            var parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            switch (parts[0])
            {
                case "wait":
                    PlayerLoop.Run(parts.Length > 1 ? float.Parse(parts[1], CultureInfo.InvariantCulture) : 1f);
                    break;
                case "tap":
                    var target = Find(parts);
                    if (target != null && !UICamera.Tap(target)) Console.WriteLine("tap: " + parts[1] + " takes no touch now");
                    PlayerLoop.Frame();
                    break;
                case "type":
                    var field = Find(parts);
                    var input = field != null ? field.GetComponent<UIInput>() : null;
                    if (input != null)
                    {
                        input.text = "";
                        input.Type(parts.Length > 2 ? parts[2] : "");
                    }
                    else if (field != null) Console.WriteLine("type: no text field at " + parts[1]);
                    PlayerLoop.Frame();
                    break;
                case "back":
                    Input.PressKey(KeyCode.Escape);
                    PlayerLoop.Frame();
                    break;
                case "show":
                    Show();
                    break;
                case "quit":
                    Application.Quit();
                    return 0;
                default:
                    Console.WriteLine("unknown input: " + line);
                    break;
            }
        }
        Application.Quit();
        return 0;
    }

    // the first scene holds one object with the AutoLoader; its LoadOtherScene is set before it wakes, as a scene's is
    static void BuildStartScene()
    {
        var go = new GameObject("AutoLoader");
        go.SetActive(false);
        go.AddComponent<AutoLoader>().LoadOtherScene = "Home";
        go.SetActive(true);
    }

    // a path as `show` prints it: names from a root object down, NAME#N for the N-th active one of that name
    static GameObject Find(string[] parts)
    {
        if (parts.Length < 2) return null;
        Transform found = null;
        var candidates = PlayerLoop.RootObjects.Select(r => r.transform);
        foreach (var part in parts[1].Trim('/').Split('/'))
        {
            int hash = part.LastIndexOf('#'), n;
            var name = hash > 0 && int.TryParse(part.Substring(hash + 1), out n) ? part.Substring(0, hash) : part;
            n = name == part ? 1 : int.Parse(part.Substring(hash + 1));
            found = candidates.Where(t => t.name == name && t.gameObject.activeSelf).Skip(n - 1).FirstOrDefault();
            if (found == null) break;
            candidates = found.Cast<Transform>();
        }
        if (found == null) Console.WriteLine("no object at " + parts[1]);
        return found != null ? found.gameObject : null;
    }

    // what is on the screen: each active widget's path, and a label's text
    static void Show()
    {
        PrintAll(PlayerLoop.RootObjects.Select(r => r.transform), "");
    }

    static void PrintAll(IEnumerable<Transform> objects, string parent)
    {
        var seen = new Dictionary<string, int>();
        foreach (var t in objects)
        {
            if (!t.gameObject.activeSelf) continue;
            int n;
            seen[t.name] = n = seen.TryGetValue(t.name, out n) ? n + 1 : 1;
            var path = parent + (n > 1 ? t.name + "#" + n : t.name);
            var widget = t.GetComponent<UIWidget>();
            if (widget != null && widget.enabled)
            {
                var label = widget as UILabel;
                Console.WriteLine(label != null ? path + " \"" + label.text.Replace("\n", "\\n") + "\"" : path);
            }
            PrintAll(t.Cast<Transform>(), path + "/");
        }
    }
}
