// The start: does the Unity player's part and no more. It builds the first scene ("Start": an object with the
// game's AutoLoader, LoadOtherScene "Home"), then runs the player loop and reads the device's input as lines:
//   wait SECONDS | tap PATH | type PATH TEXT | back | show | quit
using System;
using System.Globalization;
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
                    if (input != null) input.Type(parts.Length > 2 ? parts[2] : "");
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

    static GameObject Find(string[] parts)
    {
        if (parts.Length < 2) return null;
        var path = parts[1].StartsWith("/") ? parts[1] : "/" + parts[1];
        var go = GameObject.Find(path);
        if (go == null) Console.WriteLine("no object at " + parts[1]);
        return go;
    }

    // what is on the screen: each active widget's path, and a label's text
    static void Show()
    {
        foreach (var root in PlayerLoop.RootObjects)
            Print(root.transform, root.name);
    }

    static void Print(Transform t, string path)
    {
        if (!t.gameObject.activeSelf) return;
        var widget = t.GetComponent<UIWidget>();
        if (widget != null && widget.enabled)
        {
            var label = widget as UILabel;
            Console.WriteLine(label != null ? path + " \"" + label.text.Replace("\n", "\\n") + "\"" : path);
        }
        foreach (Transform child in t)
            Print(child, path + "/" + child.name);
    }
}
