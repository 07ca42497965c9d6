// The start: does the engine player's part and no more. It builds the boot scene (the objects and
// components that the game's first scene holds, AppDelegate first), runs the frame loop, prints the
// log, and reads typed lines that stand in for the screen and the touches:
//   tree | click PATH | type PATH TEXT | frames N | quit
using System;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        const float FrameTime = 1f / 30f;

        public static int Main(string[] args)
        {
            BuildBootScene();
            EngineHost.RunFrames(5, FrameTime);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                string[] parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    switch (parts[0])
                    {
                        case "quit": return 0;
                        case "tree": PrintTree(); break;
                        case "frames": EngineHost.RunFrames(parts.Length > 1 ? int.Parse(parts[1]) : 1, FrameTime); break;
                        case "click": Report(NGUIHost.Click(Find(parts[1])), line); EngineHost.RunFrames(2, FrameTime); break;
                        case "type": Report(NGUIHost.Type(Find(parts[1]), parts.Length > 2 ? parts[2] : ""), line); EngineHost.RunFrames(2, FrameTime); break;
                        default: Console.WriteLine("commands: tree | click PATH | type PATH TEXT | frames N | quit"); break;
                    }
                }
                catch (Exception e) { Console.WriteLine("player: " + e.Message); }
            }
            return 0;
        }

        /// <summary>The boot scene: the AppDelegate object, as the game's first scene holds it.</summary>
        static void BuildBootScene()
        {
            Type appDelegate = Type.GetType("AppDelegate, Game");
            if (appDelegate == null)
            {
                Console.WriteLine("player: AppDelegate is not in the build yet (see README)");
                return;
            }
            new GameObject("AppDelegate").AddComponent(appDelegate);
        }

        static GameObject Find(string path)
        {
            string[] names = path.Split('/');
            GameObject go = EngineHost.RootObjects.FirstOrDefault(g => g.name == names[0] && g.activeInHierarchy);
            for (int i = 1; go != null && i < names.Length; i++)
            {
                Transform child = Enumerable.Range(0, go.transform.childCount).Select(go.transform.GetChild)
                    .FirstOrDefault(t => t.name == names[i] && t.gameObject.activeInHierarchy);
                go = child == null ? null : child.gameObject;
            }
            if (go == null) throw new ArgumentException("no active object at " + path);
            return go;
        }

        static void Report(bool handled, string line)
        {
            Console.WriteLine(handled ? "player: " + line : "player: nothing took " + line);
        }

        static void PrintTree()
        {
            foreach (GameObject root in EngineHost.RootObjects) Print(root.transform, 0);
        }

        static void Print(Transform t, int depth)
        {
            if (!t.gameObject.activeInHierarchy) return;
            var sb = new StringBuilder(new string(' ', depth * 2)).Append(t.name);
            UILabel label = t.GetComponent<UILabel>();
            if (label != null) sb.Append(" \"").Append(label.text).Append('"');
            Console.WriteLine(sb.ToString());
            for (int i = 0; i < t.childCount; i++) Print(t.GetChild(i), depth + 1);
        }
    }
}
