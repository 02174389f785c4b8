// The console host's start: plays the main scene and passes on the user's actions, one a line on standard input
// (click <button>, choose <dropdown> <index>, wait <seconds>); after each it prints what changed on the screen.
// It ends when the app quits: the Quit button, or the end of the input.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        bool quitting = false;
        Application.quitting += () => quitting = true;
        var scene = new Scene();
        var shown = new Dictionary<string, string>();
        ShowChanges(scene, shown);

        string line;
        while (!quitting && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            Console.WriteLine("> " + line);
            if (words[0] == "click" && words.Length == 2 && scene.Buttons.TryGetValue(words[1], out var button))
            {
                if (button.interactable) button.onClick.Invoke();
            }
            else if (words[0] == "choose" && words.Length == 3 && scene.Dropdowns.TryGetValue(words[1], out var dropdown) && int.TryParse(words[2], out int index))
            {
                if (dropdown.interactable) dropdown.value = index;
            }
            else if (words[0] == "wait" && words.Length == 2 && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
            {
                scene.Wait(seconds);
            }
            else
            {
                Console.WriteLine("? click " + string.Join("|", scene.Buttons.Keys) + " | choose " + string.Join("|", scene.Dropdowns.Keys) + " <index> | wait <seconds>");
            }
            ShowChanges(scene, shown);
        }

        if (!quitting) Application.Quit();
    }

    private static void ShowChanges(Scene scene, Dictionary<string, string> shown)
    {
        foreach (var item in scene.Screen)
        {
            string now = item.Value();
            if (shown.TryGetValue(item.Key, out string before) && before == now) continue;
            shown[item.Key] = now;
            Console.WriteLine("  " + item.Key + ": " + now);
        }
    }
}
