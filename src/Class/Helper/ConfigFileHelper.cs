/*
 * Stores each settings object as a JSON file named after its lower-cased type name, in a config
 * folder under the app data directory, and gives one static property per settings type. Every
 * getter reads the file again through Get, except gBasicDicts, which keeps the first loaded list
 * in memory until Reset. A missing file, or one that deserializes to null, yields a new instance.
 * Setters write through Save, and Clean removes every settings file except the environment one.
 */
using sysaRen.Mobile.Class.Entity;
using static sysaRen.Mobile.Class.Entity.Struct;
using Microsoft.Maui.Storage;
namespace sysaRen.Mobile.Class.Helper
{
    public class ConfigFileHelper
    {
        /// <summary>
        /// Resolved once when the class is first used; Save creates the folder on demand, while Get
        /// and Clean treat a missing folder as empty.
        /// </summary>
        static string _configDirectory = System.IO.Path.Combine(FileSystem.AppDataDirectory, "config");
        private static List<BasicDict>? _gBasicDicts;
        public static List<BasicDict> gBasicDicts
        {
            get
            {
                if (_gBasicDicts == null)
                {
                    // Loaded only on first access, or after Reset or a null assignment; later
                    // reads return the same list object, so a caller that modifies it changes the
                    // cached data without saving it.
                    _gBasicDicts = Get<List<BasicDict>>();
                }
                return _gBasicDicts!;
            }
            set
            {
                // Written to disk before the cache is replaced; a null value writes nothing but
                // clears the cache, so the next read reloads the file.
                Save(value);
                _gBasicDicts = value;
            }
        }
        public static List<PEDevice> gPEDevices
        {
            get
            {
                return Get<List< PEDevice>>();
            }
            set
            {
                Save(value);
            }
        }
        public static QuickSetup gQuickSetup
        {
            get
            {
                return Get<QuickSetup>();
            }
            set
            {
                Save(value);
            }
        }
        public static UserSet gUserSet
        {
            get
            {
                return Get<UserSet>();
            }
            set
            {
                Save(value);
            }
        }
        public static EnvSet gEnvSet
        {
            get
            {
                return Get<EnvSet>();
            }
            set
            {
                Save(value);
            }
        }
        public static Search gSearch
        {
            get
            {
                return Get<Search>();
            }
            set
            {
                Save(value);
                // Saving search settings also sets Const.CacheIndexData to null, so that cache is
                // emptied whenever new search settings are written.
                Const.CacheIndexData = null;
            }
        }
        public static void Reset()
        {
            // Only the in-memory list is dropped; basicdict.config stays on disk, so the next
            // gBasicDicts read reloads it.
            _gBasicDicts = null;
        }
        public static void Clean()
        {
            if (!Directory.Exists(_configDirectory)) return;
            // 获取目录中的所有文件
            string[] files = Directory.GetFiles(_configDirectory);
            foreach (string file in files)
            {
                // 检查文件名是否为 envset.config，忽略大小写
                if (!Path.GetFileName(file).Equals("envset.config", StringComparison.OrdinalIgnoreCase))
                {
                    // This also deletes basicdict.config, but the gBasicDicts cache keeps
                    // returning the old list until Reset is called.
                    File.Delete(file);
                }
            }
        }
        private static T? Get<T>() where T : new()
        {
            // Get and Save both derive the file name from T, so gUserSet reads and writes
            // userset.config and gPEDevices uses pedevice.config.
            string typeName = GetTypeName<T>().ToLower();
            // 1. 构造 config 文件的完整路径
            string configFilePath = Path.Combine(_configDirectory, $"{typeName}.config");

            // 2. 检查文件是否存在
            if (!File.Exists(configFilePath))
            {
                return new T();
            }
            string jsonString = File.ReadAllText(configFilePath);
            T? obj = JsonHelper.Deserialize<T>(jsonString);
            if (obj == null)
            {
                return new T();
            }
            return obj;
        }
        private static void Save<T>(T model)
        {
            if (model == null) return;
            if (!Directory.Exists(_configDirectory))
            {
                Directory.CreateDirectory(_configDirectory);
            }
            string typeName = GetTypeName<T>().ToLower();
            // The whole file is overwritten each time with the serialized model.
            File.WriteAllText(Path.Combine(_configDirectory, $"{typeName}.config"), JsonHelper.Serialize(model));
        }
        private static string GetTypeName<T>()
        {
            // For List<BasicDict> the generic definition is List<>, so the element name BasicDict
            // is returned; a non-generic type such as QuickSetup returns its own name.
            Type type = typeof(T);

            // 检查类型是否是 List<BasicDict>
            if (type.IsGenericType && type.GetGenericTypeDefinition().IsAssignableFrom(typeof(List<>)))
            {
                // 获取 List<T> 中的泛型类型 T（如 BasicDict）
                Type[] genericArguments = type.GetGenericArguments();
                if (genericArguments.Length > 0)
                {
                    // 返回 List<T> 中的类型（BasicDict）
                    return genericArguments[0].Name;
                }
            }
            return type.Name;
        }
    }
}
