using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Common.Interfaces.Enums;
using Common.SuiteTools;

namespace Common.Config.Suite {
    /// <summary>
    /// The keyboard maps of the suite: the general map of the main window, one map a module and one
    /// a test. Loaded from KeyMaps.json in the default settings folder, else from the one that ships
    /// in the program's protected settings folder; a missing file leaves every map empty. A map
    /// whose BasedOn names another map ("General", a module id or a test id) is laid over that map
    /// once loaded.
    /// </summary>
    public class KeyMapSettings {
        public const string FileName = "KeyMaps.json";

        public KeyMap GeneralKeyMap { get; set; } = new KeyMap();
        public Dictionary<ModuleId, KeyMap> ModuleKeyMaps { get; set; } = new Dictionary<ModuleId, KeyMap>();
        public Dictionary<TestId, KeyMap> TestKeyMaps { get; set; } = new Dictionary<TestId, KeyMap>();

        public static Task<KeyMapSettings> CreateAsync() {
            var path = Path.Combine(SuiteProps.Configuration.DefaultSettingsPath, FileName);
            if (!File.Exists(path))
                path = Path.Combine(SuiteProps.Configuration.ProtectedSettingsPath, FileName);
            return Task.Run(() => Load(path));
        }

        static KeyMapSettings Load(string path) {
            var settings = new KeyMapSettings();
            JsonTools.Load(settings, path, new KeyDictConverter());
            settings.ResolveBases();
            return settings;
        }

        void ResolveBases() {
            var maps = new List<KeyMap> { GeneralKeyMap };
            maps.AddRange(ModuleKeyMaps.Values);
            maps.AddRange(TestKeyMaps.Values);
            // A base resolves its own base first; a map met again on the way (a loop) is left as it is.
            var pending = new HashSet<KeyMap>();
            foreach (var map in maps)
                Resolve(map, pending);
        }

        void Resolve(KeyMap map, HashSet<KeyMap> pending) {
            if (map?.BasedOn == null || !pending.Add(map))
                return;
            var baseMap = Find(map.BasedOn);
            Resolve(baseMap, pending);
            map.BaseOn(baseMap);
            pending.Remove(map);
        }

        KeyMap Find(string name) {
            if (name == "General")
                return GeneralKeyMap;
            if (System.Enum.TryParse(name, true, out ModuleId moduleId) && ModuleKeyMaps.TryGetValue(moduleId, out var moduleMap))
                return moduleMap;
            if (System.Enum.TryParse(name, true, out TestId testId) && TestKeyMaps.TryGetValue(testId, out var testMap))
                return testMap;
            return null;
        }
    }
}
