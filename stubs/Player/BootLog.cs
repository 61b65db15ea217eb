// Part of the Unity player stand-in: prints the boot as it happens, as a player's log would show it:
// each manager of the Managers object as it reaches Started, and MANAGERS_BECAME_READY.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Player
{
    public sealed class BootLog
    {
        private readonly HashSet<string> started = new HashSet<string>();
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
        }
    }
}
