// Part of the Unity player stand-in: prints the boot as it happens, as a player's log would show it:
// each manager of the Managers object as it reaches Started, MANAGERS_BECAME_READY, and each popup shown, with
// the texts it shows.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Player
{
    public sealed class BootLog
    {
        private readonly HashSet<string> started = new HashSet<string>();
        private readonly HashSet<Popup> shown = new HashSet<Popup>();
        private bool listening;

        public void Frame()
        {
            if (!listening)
            {
                listening = true;
                Messenger.AddListener("MANAGERS_BECAME_READY", () => Console.WriteLine("[Player] MANAGERS_BECAME_READY broadcast"));
            }
            foreach (PropertyInfo p in typeof(Managers).GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy))
            {
                if (p.GetCustomAttribute<ManagerAttribute>() == null || started.Contains(p.Name)) continue;
                if (p.GetValue(null) is IManager manager && manager.Status == TManagerStatus.Started)
                {
                    started.Add(p.Name);
                    Console.WriteLine("[Player] manager " + p.Name + " (" + manager.GetType().Name + ") Started");
                }
            }
            var visible = new HashSet<Popup>(Array.FindAll(UnityEngine.Object.FindObjectsOfType<Popup>(), x => x.State != Popup.TState.Hidden));
            foreach (Popup popup in visible)
                if (!shown.Contains(popup)) Console.WriteLine("[Player] popup " + popup.GetType().Name + " shown" + Texts(popup));
            shown.Clear();
            shown.UnionWith(visible);
        }

        /// <summary>The popup's active, non-empty texts as ": TEXT | TEXT", or "" when it shows none.</summary>
        private static string Texts(Popup popup)
        {
            var texts = Array.FindAll(Array.ConvertAll(popup.GetComponentsInChildren<TMPro.TextMeshPro>(), t => t.text?.Replace('\n', ' ')), t => !string.IsNullOrEmpty(t));
            return texts.Length == 0 ? string.Empty : ": " + string.Join(" | ", texts);
        }
    }
}
