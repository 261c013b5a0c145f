using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace OutfitSlots
{
    /// <summary>What is open right now, and the one private member reached for more than once.</summary>
    internal static class Game
    {
        // Build index of the scene the game is played in.
        private const int WorldScene = 2;

        /// <summary>
        /// This is not the same field as Dropdown's style panel.
        /// </summary>
        private static readonly AccessTools.FieldRef<CustomizationUIController, GameObject> PanelField =
            AccessTools.FieldRefAccess<CustomizationUIController, GameObject>("_customizationPanel");

        private static DataManager _data;

        /// <summary>The outfit screen of the loaded scene, if there is one.</summary>
        public static CustomizationUIController Customization;

        /// <summary>The game's own data, cached once found.</summary>
        public static DataManager Data
        {
            // The truth test on a Unity object fails for a destroyed object as well as for null,
            // so a stale cached object is looked up again.
            get { return _data ? _data : _data = MonoSingleton<DataManager>.I; }
            set { _data = value; }
        }

        public static bool InWorld => SceneManager.GetActiveScene().buildIndex == WorldScene;

        public static bool IsOpen(CustomizationUIController screen)
        {
            GameObject panel = PanelField(screen);
            // activeInHierarchy is used, so a panel under a hidden parent counts as closed.
            return panel != null && panel.activeInHierarchy;
        }

        public static bool ScreenOpen
        {
            get
            {
                CustomizationUIController screen = Customization;
                return screen != null && IsOpen(screen);
            }
        }
    }
}
