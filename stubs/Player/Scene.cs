// Stand-in for the Unity player (not Unity's code): builds the placeholder scene the editor would hold.
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Makes the GameObject carrying WorldScript and fills its Unity-object fields with blank
    /// placeholders, by reflection over each field's type (DESIGN.md §3).
    /// </summary>
    public static class Scene
    {
        // Array fields with their scene sizes; any other array gets DefaultArraySize.
        static readonly Dictionary<string, int> ArraySizes = new Dictionary<string, int>
        {
            { "TerrainAll", 9 }, { "CockpitMeterThrust", 10 }, { "CockpitMeterDangerousAltitude", 10 },
            { "CockpitLockDots", 6 }, { "LaunchTunnelLights", 6 },
            { "TerrainTextureColor", 4 }, { "TerrainTextureNorm", 4 },
        };
        const int DefaultArraySize = 3;

        // A field whose name begins with the prefix sits under the canvas or panel of that field.
        static readonly string[,] UiParents =
        {
            { "Console", "ConsolePanel" }, { "Cockpit", "CockpitCanvas" }, { "Loading", "LoadingCanvas" },
            { "Debug", "DebugCanvas" }, { "Title", "TitleCanvas" }, { "Menu", "MenuCanvas" },
            { "Options", "OptionsCanvas" },
        };

        // What the game only switches on.
        static readonly string[] StartInactive =
        {
            "ConsolePanel", "HelpPanel", "MenuCanvas", "OptionsCanvas", "DebugCanvas",
            "DebugTerrainTextureGroup", "DebugRadarMapFullGroup", "DebugWorldEdge",
        };

        public const string HelpText =
            "CONTROLS\n" +
            "Horizontal / Vertical: steer (yaw and pitch); menus: move and change\n" +
            "Throttle Up / Throttle Down (Trigger): speed up / slow down\n" +
            "Fire: fire the weapon\n" +
            "Land/Launch: land on the ground / launch again\n" +
            "Systems: ship systems on / off (landed)\n" +
            "Airlock: open / shut the airlock (landed, systems off)\n" +
            "Submit: choose; Pause: pause menu; Cancel: back\n" +
            "F9: screenshot; ` (BackQuote): console (debug mode)";

        public static WorldScript Build()
        {
            Engine.Reset();
            // Set as current by hand here, whereas in Unity an EventSystem component makes itself
            // current when it is enabled.
            EventSystem.current = new GameObject("EventSystem").AddComponent<EventSystem>();
            var worldObject = new GameObject("World");
            var world = worldObject.AddComponent<WorldScript>();
            var byField = new Dictionary<string, GameObject>();
            var placed = new List<KeyValuePair<string, GameObject>>();
            Transform prefabs = null;

            // Fields are filled by reflection with blank placeholders, whereas the Unity player
            // fills them from the scene the editor saved.
            foreach (FieldInfo field in typeof(WorldScript).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Type type = field.FieldType;
                Type element = type.IsArray ? type.GetElementType() : type;
                if (!IsEngineObject(element) || field.Name == "TerrainMain")
                    continue;
                if (field.Name.StartsWith("Prefab") && element == typeof(Transform))
                {
                    if (prefabs == null)
                    {
                        var root = new GameObject("Prefabs");
                        root.SetActive(false);
                        prefabs = root.transform;
                    }
                    field.SetValue(world, MakePrefab(field.Name.Substring("Prefab".Length), prefabs));
                    continue;
                }
                if (type.IsArray)
                {
                    int size;
                    if (!ArraySizes.TryGetValue(field.Name, out size))
                        size = DefaultArraySize;
                    Array array = Array.CreateInstance(element, size);
                    for (int i = 0; i < size; i++)
                    {
                        object item = field.Name == "TerrainAll"
                            ? MakeTerrainTile(i)
                            : Make(field.Name + i, element, worldObject.transform);
                        array.SetValue(item, i);
                        GameObject go = ObjectOf(item);
                        if (go != null)
                            placed.Add(new KeyValuePair<string, GameObject>(field.Name, go));
                    }
                    field.SetValue(world, array);
                }
                else
                {
                    object value = Make(field.Name, element, worldObject.transform);
                    field.SetValue(world, value);
                    GameObject go = ObjectOf(value);
                    if (go != null)
                    {
                        byField[field.Name] = go;
                        placed.Add(new KeyValuePair<string, GameObject>(field.Name, go));
                    }
                }
            }

            // Parents: UI placeholders under their canvas or panel, terrain tiles under TerrainGroup.
            foreach (var pair in placed)
            {
                string parent = pair.Key == "TerrainAll" ? "TerrainGroup" : UiParentOf(pair.Key);
                GameObject parentObject;
                if (parent != null && byField.TryGetValue(parent, out parentObject))
                    pair.Value.transform.SetParent(parentObject.transform, false);
            }

            if (world.TerrainAll != null && world.TerrainAll.Length > 4)
                world.TerrainMain = world.TerrainAll[4].GetComponent<Terrain>();

            GameObject help;
            if (byField.TryGetValue("HelpPanel", out help))
                AddChild(help.transform, "HelpText", true).AddComponent<Text>().text = HelpText;
            // The launch door shows the level the game starts at until the level first changes.
            if (world.LaunchDoorLevelNum != null)
                world.LaunchDoorLevelNum.text = world.WorldLevel.ToString("d2");
            GameObject preload;
            if (byField.TryGetValue("PreloadItemsContainer", out preload))
                for (int i = 1; i <= 5; i++)
                    AddChild(preload.transform, "PreloadItem" + i, false);

            foreach (string name in StartInactive)
            {
                GameObject go;
                if (byField.TryGetValue(name, out go))
                    go.SetActive(false);
            }
            return world;
        }

        /// <summary>A type of the engine (UnityEngine, UI, TMPro), not one of the game's own behaviours.</summary>
        static bool IsEngineObject(Type type)
        {
            return typeof(UnityEngine.Object).IsAssignableFrom(type)
                && type.Assembly == typeof(UnityEngine.Object).Assembly;
        }

        static bool IsUi(Type type)
        {
            return type == typeof(Canvas) || type.Namespace == "UnityEngine.UI" || type.Namespace == "TMPro";
        }

        static string UiParentOf(string field)
        {
            for (int i = 0; i < UiParents.GetLength(0); i++)
                if (field.StartsWith(UiParents[i, 0]) && field != UiParents[i, 1])
                    return UiParents[i, 1];
            return null;
        }

        static GameObject ObjectOf(object value)
        {
            var go = value as GameObject;
            if (go != null)
                return go;
            var component = value as Component;
            return component != null ? component.gameObject : null;
        }

        static GameObject AddChild(Transform parent, string name, bool ui)
        {
            var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>A blank placeholder of the given type, named after its field.</summary>
        static object Make(string name, Type type, Transform parent)
        {
            if (type == typeof(GameObject))
            {
                var go = AddChild(parent, name, true);
                go.AddComponent<Renderer>();
                go.AddComponent<Image>();
                return go;
            }
            if (type == typeof(Material))
                return new Material(Shader.Find("Standard")) { name = name };
            if (type == typeof(Texture2D))
                return new Texture2D(16, 16) { name = name };
            if (type == typeof(Transform))
                return AddChild(parent, name, false).transform;
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                return AddChild(parent, name, IsUi(type)).AddComponent(type);
            return null;
        }

        /// <summary>Tile (i, j) of the 3 × 3 terrain around the origin; a Terrain's position is its min corner.</summary>
        static GameObject MakeTerrainTile(int index)
        {
            int i = index % 3, j = index / 3;
            var go = new GameObject("Terrain" + index);
            go.transform.position = new Vector3(-300 + 200 * i, 0, -300 + 200 * j);
            var data = new TerrainData();
            data.heightmapResolution = 33;
            data.size = new Vector3(200, 40, 200);
            go.AddComponent<Terrain>().terrainData = data;
            return go;
        }

        /// <summary>The template of PrefabX under the inactive Prefabs root; the template itself is active.</summary>
        static Transform MakePrefab(string name, Transform root)
        {
            bool menuItem = name == "MenuItem";
            GameObject go = AddChild(root, name, menuItem);
            if (menuItem)
            {
                go.AddComponent<Text>();
                go.AddComponent<MenuItemEvent>();
                return go.transform;
            }
            if (name.StartsWith("RadarMarker") || name.StartsWith("Viewscreen") || name == "DebugMarker")
                return go.transform;

            switch (name)
            {
                case "Turret":
                    AddChild(go.transform, "turret", false);
                    AddChild(go.transform, "turret_terrainblend", false);
                    break;
                case "Saucer":
                    AddChild(go.transform, "Light Ring", false);
                    AddChild(go.transform, "AudioSaucerEngine", false).AddComponent<AudioSource>();
                    break;
                case "TurretSmoke":
                case "Explosion":
                    AddChild(go.transform, "Particles", false).AddComponent<ParticleSystem>();
                    break;
            }

            string script = "Entity" + (name == "PilotCrashedShip" ? "CrashedShip" : name) + "Script";
            Type type = typeof(WorldScript).Assembly.GetType(script);
            if (type == null || !typeof(Component).IsAssignableFrom(type))
                return go.transform;
            Component behaviour = go.AddComponent(type);
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (field.FieldType == typeof(AudioSource))
                    field.SetValue(behaviour, AddChild(go.transform, field.Name, false).AddComponent<AudioSource>());
            return go.transform;
        }
    }
}
