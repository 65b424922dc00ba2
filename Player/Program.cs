// The start: does the Unity player's part and no more. It builds the first scene ("Start": an object with the
// game's AutoLoader, LoadOtherScene "Home"), then runs the player loop and reads the device's input as lines:
//   wait SECONDS | tap PATH | type PATH TEXT | back | show | quit
using System;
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
                case "show":
                    Show();
                    break;
                case "quit":
                    Quit();
                    return 0;
                default:
                    Console.WriteLine("unknown input: " + line);
                    break;
            }
        }
        Quit();
        return 0;
    }

    // the first scene holds one object with the AutoLoader; its LoadOtherScene is set before it wakes, as a scene's is
    static void BuildStartScene()
    {
    }

    static void Quit()
    {
        Application.Quit();
    }

    // prints the active objects of the scene, one path a line
    static void Show()
    {
        foreach (var root in PlayerLoop.RootObjects)
            Print(root.transform, root.name);
    }

    static void Print(Transform t, string path)
    {
        if (!t.gameObject.activeSelf) return;
        Console.WriteLine(path);
        foreach (Transform child in t)
            Print(child, path + "/" + child.name);
    }
}
