// Stands in for the back-end's exam-record logic: which fields a specialty owns, storing a post,
// the record status, the plausibility check behind the 20000 answer, and small helpers (pinyin
// initials, age).
using System.Globalization;
using System.Reflection;
using System.Text;

namespace SysaRen.Server;

public static class Exam
{
    static readonly PropertyInfo[] PeProps = typeof(Spe_PE).GetProperties();
    static readonly PropertyInfo[] ExtProps = typeof(Spe_PE_Ext).GetProperties();

    /// <summary>Specialties stored on Spe_PE_Ext (PESpecialty.Type 2).</summary>
    public static bool IsExt(string code) => code is "ZB" or "ZE";

    /// <summary>The pages with a confirm dialog; only they get the 20000 answer.</summary>
    public static readonly string[] Verifiable = ["XY", "FH", "SL", "QG"];

    /// <summary>The properties of specialty {code}: every name starting with "{code}_".</summary>
    public static IEnumerable<PropertyInfo> Fields(string code) =>
        (IsExt(code) ? ExtProps : PeProps).Where(p => p.Name.StartsWith(code + "_", StringComparison.Ordinal));

    public static int Situation(Spe_PE r, string code)
    {
        object target = IsExt(code) ? r.Spe_PE_Ext : r;
        var p = (IsExt(code) ? ExtProps : PeProps).FirstOrDefault(p => p.Name == code + "_Situation");
        return p == null ? -1 : (int)p.GetValue(target)!;
    }

    /// <summary>Copies specialty {code} from the posted record onto the stored one; the doctor is the caller.</summary>
    public static void Copy(Spe_PE stored, Spe_PE posted, string code, string doctor)
    {
        object to = IsExt(code) ? stored.Spe_PE_Ext : stored;
        object from = IsExt(code) ? posted.Spe_PE_Ext : posted;
        foreach (var p in Fields(code))
        {
            var value = p.GetValue(from);
            if (p.Name == "KQ_QC_Details" && value == null) continue; // null = leave the tooth chart as it is
            if (p.Name == code + "_Doctor") value = doctor;
            p.SetValue(to, value);
        }
        if (code == "XT") stored.XT_BMI = Bmi(stored.XT_02, stored.XT_01);
    }

    /// <summary>BMI = weight(kg) / height(m)², one decimal.</summary>
    public static decimal? Bmi(decimal? weight, decimal? height)
    {
        if (weight is not > 0 || height is not > 0) return null;
        var m = height.Value / 100m;
        return Math.Round(weight.Value / (m * m), 1);
    }

    /// <summary>1 待检 when no required specialty is examined, 3 检完 when all are, else 2 检中.
    /// A record at 8 (已审核) or above keeps its status.</summary>
    public static void RecomputeStatus(Spe_PE r, List<PESpecialty> required)
    {
        if (r.Status >= 8) return;
        var done = required.Count(s => Situation(r, s.Code) != 0);
        r.Status = done == 0 ? 1 : done == required.Count ? 3 : 2;
    }

    /// <summary>
    /// The 20000 rule, for XY, FH, SL and QG posted with situation 10: a value outside the VALIDATION
    /// range of its field, outside the usual range of a Check (Min/Max), or failing a Check's comparison
    /// with another field. Values listed in
    /// the field's VALIDATION Allow (e.g. 9 = 缺失, 999 = 取消) are not checked. Returns the findings.
    /// </summary>
    public static List<string> Plausibility(Spe_PE posted, string code, List<Check> checks, List<Validation> validations)
    {
        var found = new List<string>();
        if (!Verifiable.Contains(code) || Situation(posted, code) != 10) return found;

        bool Allowed(string field, decimal v) =>
            validations.Where(x => x.Field == field).SelectMany(x => x.Allow.Split(';', StringSplitOptions.RemoveEmptyEntries))
                .Any(a => decimal.TryParse(a, NumberStyles.Number, CultureInfo.InvariantCulture, out var d) && d == v);

        foreach (var v in validations.Where(x => x.Specialty == code && x.Method == 1))
        {
            var x = Number(posted, v.Field);
            if (x == null || Allowed(v.Field, x.Value)) continue;
            if (x < v.Min || x > v.Max)
                found.Add($"{Label(v.Item, v.Field)}{Fmt(x)}超出允许范围{Fmt(v.Min)}～{Fmt(v.Max)}");
        }
        foreach (var c in checks.Where(x => x.Specialty == code))
        {
            var x = Number(posted, c.Field);
            if (x == null || Allowed(c.Field, x.Value)) continue;
            var name = Label(c.Item, c.Field);
            if (x < c.Min || x > c.Max)
                found.Add($"{name}{Fmt(x)}不在常见范围{Fmt(c.Min)}～{Fmt(c.Max)}内");
            if (!string.IsNullOrEmpty(c.CompareField))
            {
                var other = Number(posted, c.CompareField);
                if (other != null && !Allowed(c.CompareField, other.Value)
                    && !(c.CompareOp == ">=" ? x >= other : x > other))
                    found.Add(c.CompareMessage ?? $"{name}应{(c.CompareOp == ">=" ? "不低于" : "高于")}{c.CompareField}");
            }
        }
        return found.Distinct().ToList();
    }

    static string Label(string item, string field) => string.IsNullOrEmpty(item) ? field : item;
    static string Fmt(decimal? d) => d?.ToString("0.##", CultureInfo.InvariantCulture) ?? "";

    static decimal? Number(Spe_PE r, string field)
    {
        var f = field.StartsWith("Spe_PE_Ext.") ? field["Spe_PE_Ext.".Length..] : field;
        var p = PeProps.FirstOrDefault(p => p.Name == f);
        object? target = r;
        if (p == null) { p = ExtProps.FirstOrDefault(p => p.Name == f); target = r.Spe_PE_Ext; }
        return p?.GetValue(target) switch { int i => i, decimal d => d, _ => null };
    }

    /// <summary>Age in whole years on a day.</summary>
    public static int Age(DateTime birth, DateTime on)
    {
        var age = on.Year - birth.Year;
        if (on.Date < birth.Date.AddYears(age)) age--;
        return Math.Max(age, 0);
    }

    // Chinese (zh-CN) collation sorts hanzi by pinyin; each letter starts at one of these characters.
    const string Starts = "阿八嚓哒妸发旮哈讥咔垃妈拏噢妑七呥仨他屲夕丫帀";
    const string Letters = "ABCDEFGHJKLMNOPQRSTWXYZ";
    static readonly CompareInfo? Zh = ZhCollation();

    static CompareInfo? ZhCollation()
    {
        try
        {
            var ci = CultureInfo.GetCultureInfo("zh-CN").CompareInfo;
            return ci.Compare("阿", "八") < 0 && ci.Compare("八", "帀") < 0 ? ci : null; // null in globalization-invariant mode
        }
        catch (CultureNotFoundException) { return null; }
    }

    /// <summary>Ex_PYName: the uppercase pinyin initial of each character ("张小明" → "ZXM"); Latin letters
    /// and digits are kept; anything else (or every hanzi when ICU is missing) gives '#'. Never empty.</summary>
    public static string PinyinInitials(string? name)
    {
        var sb = new StringBuilder();
        foreach (var ch in (name ?? "").Trim())
        {
            if (char.IsAsciiLetterOrDigit(ch)) { sb.Append(char.ToUpperInvariant(ch)); continue; }
            if (char.IsWhiteSpace(ch) || ch == '·') continue;
            var letter = '#';
            if (Zh != null && ch >= '\u4E00' && ch <= '\u9FFF')
                for (var i = 0; i < Starts.Length; i++)
                    if (Zh.Compare(ch.ToString(), Starts[i].ToString()) >= 0) letter = Letters[i];
            sb.Append(letter);
        }
        return sb.Length == 0 ? "#" : sb.ToString();
    }
}
