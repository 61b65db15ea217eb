// Stand-in for the Unity player running the built game: starts the game-server stand-in on the URL in
// Resources/AppInfo.json, loads the first scene "BootLoader" from the scene table and runs frames until
// Application.Quit. Typed lines are the touches: "NAME METHOD" sends METHOD to the active GameObject
// named NAME (as a tk2d button wired in the scene does; "NAME#2" the second so named), "drag NAME > TARGET"
// drags the touchable item NAME over TARGET and lets go ("tap NAME" taps it; a finger holds a tap some frames
// and lifts off after a touch), "type TEXT" types into the field last tapped (else
// the newest), "back" is the device's back key, "pause" and "resume" send the app to the background and
// back, "quit" quits.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            GameServer.StandInServer server = GameServer.StandInServer.Start(ServerUrl());
            // The offerwall's network credits completed offers on the game's server.
            Supersonic.OfferwallCallback = server.CreditOfferwall;
            Console.WriteLine("Havoc player. Type: NAME METHOD (touch), tap NAME, drag NAME > TARGET, type TEXT, back, pause, resume, quit.");

            var lines = new ConcurrentQueue<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Enqueue(line);
            }) { IsBackground = true, Name = "stdin" }.Start();

            EngineLoop.SceneBuilder = SceneTable.Build;
            SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("[Player] scene " + scene.name + " loaded");
            SceneManager.LoadScene("BootLoader");
            var boot = new BootLog();
            while (!EngineLoop.QuitRequested)
            {
                while (lines.TryDequeue(out string line)) Handle(line.Trim());
                EngineLoop.Step();
                boot.Frame();
            }
            EngineLoop.Shutdown();
            server.Stop();
            return 0;
        }

        private static void Handle(string line)
        {
            if (line.Length == 0) return;
            if (line == "quit")
            {
                Application.Quit();
                return;
            }
            if (line == "back")
            {
                EngineLoop.PressBack();
                return;
            }
            if (line == "pause" || line == "resume")
            {
                EngineLoop.Pause(line == "pause");
                return;
            }
            if (line.StartsWith("type "))
            {
                // The device keyboard: the text goes into the field a tap focused, else the newest on screen.
                tk2dUITextInput[] fields = UnityEngine.Object.FindObjectsOfType<tk2dUITextInput>();
                tk2dUITextInput focused = Array.Find(fields, f => f.IsFocus);
                if (fields.Length > 0) (focused ?? fields[fields.Length - 1]).Text = line.Substring(5);
                return;
            }
            if (line.StartsWith("drag ") && line.Contains(" > "))
            {
                // A finger presses NAME where it lies, moves over TARGET over some frames and lets go there.
                string[] ends = line.Substring(5).Split(" > ");
                GameObject from = EngineLoop.FindActive(ends[0].Trim()), target = EngineLoop.FindActive(ends[1].Trim());
                tk2dUIItem item = Touched(from);
                if (item == null || target == null) return;
                foreach (int step in item.SimulateDrag(tk2dUIItem.ScreenPoint(from.transform.position), tk2dUIItem.ScreenPoint(target.transform.position)))
                    EngineLoop.Step();
                Lift();
                return;
            }
            if (line.StartsWith("tap "))
            {
                // A finger taps NAME where it lies ("SCROLLER Card N", a card a scroller shows, through the scroller).
                GameObject at = EngineLoop.FindActive(line.Substring(4).Trim());
                tk2dUIItem item = Touched(at);
                if (item == null) return;
                foreach (int frame in item.SimulateTap(tk2dUIItem.ScreenPoint(at.transform.position)))
                    EngineLoop.Step();
                Lift();
                return;
            }
            int space = line.LastIndexOf(' ');
            if (space <= 0)
            {
                Console.WriteLine("Unknown command: " + line + " (NAME METHOD, tap NAME, drag NAME > TARGET, type TEXT, back, pause, resume, quit)");
                return;
            }
            EngineLoop.SendMessageToActive(line.Substring(0, space).Trim(), line.Substring(space + 1));
        }

        /// <summary>The frames a finger takes to lift off after a touch, before it can come down again (a fifth of a second).</summary>
        private static void Lift()
        {
            EngineLoop.RunUntil(() => false, 0.2);
        }

        /// <summary>
        /// The touchable item a finger on the object presses: its own, else its nearest parent's (a card that a
        /// scroller shows is touched through the scroller); an object with neither gets one, as before. None when
        /// a parent above that item, not touchable itself, has a collider on over the place (the folded hand's
        /// container covers its cards): the finger meets that cover.
        /// </summary>
        private static tk2dUIItem Touched(GameObject at)
        {
            if (at == null) return null;
            tk2dUIItem item = null;
            for (Transform t = at.transform; t != null; t = t.parent)
            {
                tk2dUIItem[] items = t.gameObject.GetComponents<tk2dUIItem>();
                if (item == null && items.Length > 0) item = items[0];
                else if (item != null && items.Length == 0 && Array.Exists(t.gameObject.GetComponents<Collider>(), c => Covers(c, at.transform.position))) return null;
            }
            return item ?? at.GetComponent<tk2dUIItem>();
        }

        /// <summary>Whether the collider is on and holds the place across the screen (its x and y).</summary>
        private static bool Covers(Collider cover, Vector3 place)
        {
            Bounds box = cover.bounds;
            return box.size != Vector3.zero && box.Contains(new Vector3(place.x, place.y, box.center.z));
        }

        /// <summary>The server URL the AppInfo asset gives for its build configuration.</summary>
        public static string ServerUrl()
        {
            JObject info = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "AppInfo.json")));
            string config = (string)info["_buildConfiguration"];
            string key = config == "Staging" ? "stagingUrl" : config == "Release" ? "liveUrl" : "devUrl";
            return (string)info[key];
        }
    }
}
