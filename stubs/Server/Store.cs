// Stands in for the back-end's database: every table in one State object, kept in memory and saved as
// JSON. On start the working copy ({state folder}/state.json) is read; when it is absent it is made
// from the committed seed (data/seed.json), which is never written. The state folder comes from the
// setting SYSAREN_SERVER_DATA (environment or configuration), default {output folder}/state.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SysaRen.Server;

public class Agency
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
}

public class State
{
    public Agency Agency { get; set; } = new();
    public List<UserRow> Users { get; set; } = [];
    public List<BasicDict> Dicts { get; set; } = [];
    /// <summary>PECategory Guid → the specialty codes a student of that category must take.</summary>
    public Dictionary<Guid, List<string>> CategorySpecialtys { get; set; } = [];
    public List<Check> Checks { get; set; } = [];
    public Upgrade Upgrade { get; set; } = new();
    public List<Spe_PE> Records { get; set; } = [];
    public List<Registration> Registrations { get; set; } = [];
    public List<Sys_Log_Login> LoginLog { get; set; } = [];
    public List<Report> Reports { get; set; } = [];
}

public class Store
{
    public static readonly JsonSerializerOptions FileJson = new(JsonSerializerDefaults.Web)
    {
        PropertyNamingPolicy = null,
        DictionaryKeyPolicy = null,
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    /// <summary>Every read and write of S happens under this lock.</summary>
    public readonly object Gate = new();
    public State S { get; }
    public string SeedDir { get; }
    public string StateDir { get; }
    public string ReportsDir => Path.Combine(StateDir, "reports");
    string StateFile => Path.Combine(StateDir, "state.json");

    public Store(IConfiguration cfg)
    {
        SeedDir = Path.Combine(AppContext.BaseDirectory, "data");
        var dir = cfg["SYSAREN_SERVER_DATA"];
        StateDir = Path.GetFullPath(string.IsNullOrWhiteSpace(dir) ? Path.Combine(AppContext.BaseDirectory, "state") : dir);
        Directory.CreateDirectory(ReportsDir);
        if (!File.Exists(StateFile))
            File.Copy(Path.Combine(SeedDir, "seed.json"), StateFile);
        S = JsonSerializer.Deserialize<State>(File.ReadAllText(StateFile), FileJson)
            ?? throw new InvalidDataException($"{StateFile} is empty");

        foreach (var r in S.Records)
        {
            if (string.IsNullOrEmpty(r.Ex_PYName)) r.Ex_PYName = Exam.PinyinInitials(r.Name);
            if (r.Spe_PE_Ext.Guid == Guid.Empty) r.Spe_PE_Ext.Guid = Guid.NewGuid();
        }
        Save();
    }

    public void Save()
    {
        var tmp = StateFile + ".tmp";
        File.WriteAllText(tmp, JsonSerializer.Serialize(S, FileJson));
        File.Move(tmp, StateFile, true);
    }

    // ---- dictionary look-ups ----
    public BasicDict Area(string area) => S.Dicts.FirstOrDefault(d => d.Area == area) ?? new BasicDict { Area = area };

    public List<SelectItem> Items(string area, string type) =>
        Area(area).Dicts.FirstOrDefault(d => d.Type == type)?.Items ?? [];

    public List<PESpecialty> Specialtys => Area("PE").PESpecialtys;

    public PESpecialty? Specialty(string code) => Specialtys.FirstOrDefault(s => s.Code == code);

    /// <summary>The specialties a record must take, in dictionary order.</summary>
    public List<PESpecialty> Required(Spe_PE r)
    {
        if (r.PECategory is not Guid g || !S.CategorySpecialtys.TryGetValue(g, out var codes)) return [];
        return Specialtys.Where(s => codes.Contains(s.Code)).ToList();
    }

    /// <summary>A copy of a record for a reply, with Ex_PESpecialtys filled and optionally Ex_PE_Last.</summary>
    public Spe_PE Output(Spe_PE r, bool withLast)
    {
        var o = Clone(r);
        o.Ex_PESpecialtys = Required(r);
        o.Ex_PE_Last = null;
        if (withLast && Last(r) is Spe_PE last) o.Ex_PE_Last = Output(last, false);
        return o;
    }

    /// <summary>The same student's previous exam: same IDNumber, earlier Year, or same Year and earlier Round.</summary>
    public Spe_PE? Last(Spe_PE r) =>
        string.IsNullOrEmpty(r.IDNumber) ? null : S.Records
            .Where(x => x.Guid != r.Guid && x.IDNumber == r.IDNumber && (x.Year < r.Year || (x.Year == r.Year && x.Round < r.Round)))
            .OrderByDescending(x => x.Year).ThenByDescending(x => x.Round).FirstOrDefault();

    public static T Clone<T>(T x) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(x, FileJson), FileJson)!;
}
