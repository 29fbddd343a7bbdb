// The game's fixed settings: where its resources live.
namespace Config
{
    /// <summary>
    /// Settings of the application that do not change while it runs.
    /// </summary>
    public static class AppConfig
    {
        /// <summary>
        /// Naming and path conventions of the resources.
        /// </summary>
        public static class Conventions
        {
            /// <summary>
            /// Resources folder of the UI prefabs, e.g. "UI/" + "Menu/MainMenu".
            /// </summary>
            public const string UiPrefabsPath = "UI/";
        }
    }
}
