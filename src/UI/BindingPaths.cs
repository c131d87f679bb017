/*
 * Finds child transforms under a HUD root by path and tolerates other layouts, where slot and
 * context nodes sit under Binding/Hotbar or Context sits beneath Binding/Slots.
 */
using UnityEngine;

namespace ZalraRo.UI
{
    internal static class BindingPaths
    {
        /// <summary>
        /// Inserts a Hotbar level: 'Binding/Slots/3' becomes 'Binding/Hotbar/Slots/3'. Paths
        /// without either segment come back unchanged.
        /// </summary>
        internal static string Revised(string path)
        {
            return path.Replace("Binding/Slots", "Binding/Hotbar/Slots")
                       .Replace("Binding/Context", "Binding/Hotbar/Context");
        }

        /// <summary>
        /// Tries the exact path, then the nested Context form, then the Hotbar form, and returns
        /// null when none of them exist.
        /// </summary>
        internal static Transform? Find(Transform root, string path)
        {
            if (root == null) return null;
            Transform? found = root.Find(path);
            if (found != null) return found;

            // "Binding/Context" may also live as a Context node under Binding/Slots.
            if (path.Contains("Binding/Context"))
            {
                Transform? nestedContext = root.Find(path.Replace("Binding/Context", "Binding/Slots/Context"));
                if (nestedContext != null) return nestedContext;
            }

            string revised = Revised(path);
            // Skipped when Revised changed nothing, since that lookup has already failed.
            return revised != path ? root.Find(revised) : null;
        }
    }
}
