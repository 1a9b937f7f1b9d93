/*
 * Reads lookup data out of the cached ConfigFileHelper.gBasicDicts list. Each BasicDict is picked
 * by its Area code: "CON" holds settings, "PE" holds test categories and specialties, and other
 * areas are named by the caller. The entry is then searched by Type, Name or Code. The extension
 * methods turn stored codes into display names, and the builders return option lists for selection
 * controls. Missing areas, types or entries give defaults, empty lists or fallback strings instead
 * of exceptions, though the fallback differs from method to method.
 */
using sysaRen.Mobile.Class.Entity;
using static sysaRen.Mobile.Class.Entity.Struct;

namespace sysaRen.Mobile.Class.Helper
{
    /// <summary>
    /// 字典帮助类
    /// </summary>
    public static class DictHelper
    {
        public static T? GetConfig<T>(string name)
        {
            // Only the first BasicDict with Area "CON" is searched, so settings in any later CON
            // entry are never seen.
            List<BasicDict.Config>? configs= ConfigFileHelper.gBasicDicts.FirstOrDefault(w => w.Area == "CON")?.Configs;
            if (configs == null) return default;
            string? value= configs.Where(w => w.Name == name).FirstOrDefault()?.Value;
            if (value == null) return default;
            // Nullable targets convert to their underlying type: GetConfig<int?> with a stored
            // value "40" converts to int 40 and returns it as int?. A value that is not a number
            // makes Convert.ChangeType throw a FormatException.
            Type t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(value, t);
        }
        /// <summary>
        /// 获取体侧班级列表
        /// </summary>
        public static List<SelectItem> GetClass()
        {
            // Falls back to 30 classes when the setting is absent. A configured 3 yields items
            // with codes "1" to "3", and zero or a negative count yields an empty list.
            int maxClassId=GetConfig<int?>("班级数量") ?? 30;
            List<SelectItem> items = new List<SelectItem>();
            for (int i = 1; i <= maxClassId; i++)
            {
                items.Add(new SelectItem() {  Code=i.ToString(),Name=$"{i} 班" });
            }
            return items;
        }
        /// <summary>
        /// 获取班级名称
        /// </summary>
        public static string ToClassName(this int? @class)
        {
            if (@class == null) return "";
            return $"{@class} 班";
        }
        /// <summary>
        /// 获取体侧项目类别
        /// </summary>
        public static List<BasicDict.PECategory> GetPECategorys(bool onlyIsActive)
        {
            List<BasicDict.PECategory>? items = ConfigFileHelper.gBasicDicts.FirstOrDefault(w=>w.Area== "PE")?.PECategorys;
            if (items == null) return new List<BasicDict.PECategory>();
            if(onlyIsActive)
            {
                // Filtering builds a new list; without it the cached PE category list itself is
                // returned, so changes made by the caller reach the cached data.
                items=items.Where(w=>w.IsActive).ToList();
            }
            return items;
        }
        /// <summary>
        /// 获取体侧项目类别名称
        /// </summary>
        public static string? ToPECategoryName(this Guid? guid)
        {
            // Inactive categories are searched too, by passing false; the result is null when no
            // Guid matches.
            return GetPECategorys(false).Where(w => w.Guid == guid).FirstOrDefault()?.Name;
        }
        /// <summary>
        /// 获取体侧项目专项
        /// </summary>
        public static List<BasicDict.PESpecialty> GetPESpecialtys()
        {
            List<BasicDict.PESpecialty>? items = ConfigFileHelper.gBasicDicts.FirstOrDefault(w => w.Area == "PE")?.PESpecialtys;
            if (items == null) return new List<BasicDict.PESpecialty>();
            return items;
        }
        /// <summary>
        /// 获取体侧项目专项名称
        /// </summary>
        public static string? ToSpecialtysName(this string code)
        {
            string? name = GetPESpecialtys().Where(w => w.Code == code).FirstOrDefault()?.Name;
            // An unknown code, or a specialty whose name is empty, returns the code itself for
            // display.
            if (!string.IsNullOrEmpty(name)) return name;
            return code;
        }
        /// <summary>
        /// 通过专项名称获取 Code
        /// </summary>
        /// <param name="names"></param>
        /// <returns></returns>
        public static string[] ToPESpecialtyCodes(this string[] names)
        {
            if (names == null || names.Length == 0)
                return Array.Empty<string>();

            // The result follows dictionary order, not the order of names, and names without a
            // matching specialty are dropped: ["B","A","X"] against entries A→"1" and B→"2" gives
            // ["1","2"].
            return GetPESpecialtys()
                .Where(d => names.Contains(d.Name))
                .Select(d => d.Code)
                .ToArray();
        }
        /// <summary>
        /// 获取症状字典
        /// </summary>
        public static List<SelectItem> GetSymptoms(string area, string type,bool isCodeToName=false)
        {
            List<BasicDict.Dict>? dicts = ConfigFileHelper.gBasicDicts.FirstOrDefault(w => w.Area == area)?.Dicts;
            if (dicts == null) return new List<SelectItem>();
            List<SelectItem>? items = dicts.Where(w => w.Type == type).FirstOrDefault()?.Items;
            if (items == null) return new List<SelectItem>();
            if (isCodeToName)
                return items.Select(s => new SelectItem { Code = s.Name, Name = s.Name }).ToList();
            else
                return items.ToList();
        }
        /// <summary>
        /// 获取字典
        /// </summary>
        public static List<SelectItem> GetDicts(string area, string type)
        {
            List<BasicDict.Dict>? dicts = ConfigFileHelper.gBasicDicts.FirstOrDefault(w => w.Area == area)?.Dicts;
            if (dicts == null) return new List<SelectItem>();
            List<SelectItem>? items = dicts.Where(w => w.Type == type).FirstOrDefault()?.Items;
            if (items != null)
                return items.ToList();
            return new List<SelectItem>();
        }
        /// <summary>
        /// 通过 code 获取字典名称
        /// </summary>
        public static string ToDictName(this int code, List<SelectItem> selectItems)
        {
            // The code is compared as text, so 5 matches an item with Code "5" but not "05"; with
            // no match the code text itself is returned.
            return selectItems.Find(w => w.Code == code.ToString())?.Name ?? code.ToString();
        }
        /// <summary>
        /// 通过 code 获取字典名称
        /// </summary>
        public static string ToDictName(this string? code, List<SelectItem> selectItems)
        {
            // With no match the incoming code is returned unchanged, so a null code gives null.
            return selectItems.Find(w => w.Code == code)?.Name ?? code!;
        }
        /// <summary>
        /// 通过 code 获取字典名称
        /// </summary>
        public static string ToDictName(this int code,string area,string type)
        {
            return GetName(area, type, code.ToString());
        }
        /// <summary>
        /// 通过 code 获取字典名称
        /// </summary>
        public static string ToDictName(this int? code, string area, string type)
        {
            if (code == null) return "";
            // A null code returns an empty string without consulting the dictionaries.
            return GetName(area, type, code.ToString() ?? "");
        }
        /// <summary>
        /// 通过 code 获取字典名称
        /// </summary>
        public static string ToDictName(this string? code, string area, string type)
        {
            return GetName(area, type, code!);
        }
        /// <summary>
        /// 通过 code 获取字典名称
        /// </summary>
        private static string GetName(string area, string type, string code)
        {
            List<BasicDict.Dict>? dicts = ConfigFileHelper.gBasicDicts.FirstOrDefault(w => w.Area == area)?.Dicts;
            // GetName's fallbacks differ: an unknown area returns the code itself, while an
            // unknown type or code returns an empty string. So ToDictName(7, area, type) shows "7"
            // only when the whole area is missing.
            if (dicts == null) return code;
            BasicDict.Dict? dict = dicts.Where(w => w.Type == type).FirstOrDefault();
            if (dict == null) return "";
            SelectItem? item=dict.Items.FirstOrDefault(w=>w.Code== code);
            if (item == null) return "";
            return item.Name;
        }
    }
}
