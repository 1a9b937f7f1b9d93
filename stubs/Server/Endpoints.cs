// Stands in for the back-end's HTTP API (shared/survey/server_api.md §3): every route the app's
// HttpClientExtension calls, each reply computed from the Store and the request. All replies are the
// BasicResult envelope with HTTP 200, except a missing/invalid/expired token (HTTP 401, Code 203).
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http.Json;
using Microsoft.Extensions.Options;

namespace SysaRen.Server;

public static class Endpoints
{
    static IResult Ok<T>(T? data, string message = "") => Results.Json(new Result<T> { Data = data, Message = message });
    static IResult Fail(int code, string message) => Results.Json(new Result<object> { Code = code, Message = message });
    static IResult Ended(string message) => Results.Json(new Result<object> { Code = 203, Message = message }, statusCode: 401);

    static UserRow Me(HttpContext c) => (UserRow)c.Items["user"]!;
    static string Q(HttpContext c, string key) => c.Request.Query[key].ToString().Trim();
    static string BaseUrl(HttpContext c) => $"{c.Request.Scheme}://{c.Request.Host}";
    static DateTime Now() { var n = DateTime.Now; return new DateTime(n.Year, n.Month, n.Day, n.Hour, n.Minute, n.Second); } // local time, no offset

    /// <summary>Empty = no value; otherwise it must be an int.</summary>
    static bool Int(HttpContext c, string key, out int? value)
    {
        value = null;
        var s = Q(c, key);
        if (s == "") return true;
        if (!int.TryParse(s, out var i)) return false;
        value = i;
        return true;
    }

    /// <summary>Reads the JSON body whatever its content type; null when it is missing or malformed.</summary>
    static async Task<T?> Body<T>(HttpContext c) where T : class
    {
        try
        {
            var options = c.RequestServices.GetRequiredService<IOptions<JsonOptions>>().Value.SerializerOptions;
            return await JsonSerializer.DeserializeAsync<T>(c.Request.Body, options);
        }
        catch (JsonException) { return null; }
    }

    /// <summary>Specialty codes from ?specialty= (comma-separated or repeated; "specialtys" also read).</summary>
    static List<string> Codes(HttpContext c, params string[] keys) =>
        keys.SelectMany(k => c.Request.Query[k]).SelectMany(v => (v ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            .Select(v => v.ToUpperInvariant()).Distinct().ToList();

    public static void Map(WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();
        var sec = app.Services.GetRequiredService<Security>();
        var s = store.S;
        var gate = store.Gate;

        // ---------- 3.1 login (no token) ----------
        app.MapPost("/api/account/login", async (HttpContext c) =>
        {
            var form = await Body<LoginForm>(c);
            var name = sec.Sm4Decrypt(form?.UserName);
            var password = sec.Sm4Decrypt(form?.Password);
            lock (gate)
            {
                var user = name == null ? null : s.Users.FirstOrDefault(u => string.Equals(u.UserName, name, StringComparison.OrdinalIgnoreCase));
                (int code, string message) = name == null || password == null ? (400, "登录信息无效，请重新输入！")
                    : user == null || user.Password != password ? (401, "用户名或密码错误！")
                    : !user.IsEnabled ? (403, "该账号已停用，请联系管理员！")
                    : (200, "登录成功");
                var ip = c.Connection.RemoteIpAddress;
                s.LoginLog.Add(new Sys_Log_Login
                {
                    Guid = Guid.NewGuid(),
                    IP = (ip != null && ip.IsIPv4MappedToIPv6 ? ip.MapToIPv4() : ip)?.ToString(),
                    Time = Now(),
                    Ex_Method = "账号密码",
                    Ex_Status = code == 200 ? "成功" : "失败",
                    UserGuid = user?.Guid,
                    UserName = name,
                    UserAgent = c.Request.Headers.UserAgent.ToString(),
                });
                store.Save();
                return code == 200 ? Ok(sec.CreateToken(user!), message) : Fail(code, message);
            }
        });

        // Files opened by the phone's browser or downloader, without a token.
        app.MapGet("/files/report/{peGuid:guid}/{type:int}", (Guid peGuid, int type) =>
        {
            string? file;
            lock (gate) file = s.Reports.FirstOrDefault(r => r.PEGuid == peGuid && r.ReportType == type)?.FileName;
            if (file == null) return Results.NotFound();
            var path = Path.Combine(store.ReportsDir, peGuid.ToString(), file);
            return File.Exists(path) ? Results.File(path, file.EndsWith(".png") ? "image/png" : "image/jpeg") : Results.NotFound();
        });

        app.MapGet("/download/{file}", (string file) =>
        {
            string name;
            lock (gate) name = s.Upgrade.File;
            var path = Path.Combine(store.SeedDir, "upgrade", name);
            return file == name && File.Exists(path)
                ? Results.File(path, "application/vnd.android.package-archive", name)
                : Results.NotFound();
        });

        // ---------- everything else needs a valid token ----------
        var api = app.MapGroup("/api").AddEndpointFilter(async (f, next) =>
        {
            var c = f.HttpContext;
            var header = c.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) || header.Length <= 7)
                return Ended("未登录或登录已失效，请重新登录！");
            var (id, why) = sec.ReadToken(header[7..].Trim());
            UserRow? user = null;
            if (id != null) lock (gate) user = s.Users.FirstOrDefault(u => u.Guid == id && u.IsEnabled);
            if (user == null) return Ended(why == "过期" ? "登录已过期，请重新登录！" : "登录已失效，请重新登录！");
            c.Items["user"] = user;
            return await next(f);
        });

        // ---------- 3.2 dictionaries ----------
        api.MapGet("/dict/basic", () => { lock (gate) return Ok(Store.Clone(s.Dicts)); });

        // ---------- 3.3 home counters: [待检, 检中, 检完, 总人数] ----------
        api.MapGet("/mobile/index", (HttpContext c) =>
        {
            if (!Int(c, "year", out var year) || !Int(c, "round", out var round) || !Int(c, "peType", out var peType))
                return Fail(400, "查询参数无效！");
            var school = Q(c, "school");
            lock (gate)
            {
                var scope = s.Records.Where(r => (year == null || r.Year == year) && (round == null || r.Round == round)
                    && (peType == null || r.PEType == peType) && (school == "" || r.School == school)).ToList();
                return Ok(new IndexData
                {
                    Anals = [scope.Count(r => r.Status == 1), scope.Count(r => r.Status == 2), scope.Count(r => r.Status >= 3), scope.Count],
                });
            }
        });

        // ---------- 3.4 - 3.6 personal ----------
        api.MapGet("/personal/profile", (HttpContext c) =>
        {
            var u = Me(c);
            lock (gate)
                return Ok(new Org_User
                {
                    Guid = u.Guid, UserName = u.UserName, RealName = u.RealName, IDNumber = u.IDNumber, DateOfBirth = u.DateOfBirth,
                    Gender = u.Gender, EthnicGroup = u.EthnicGroup, Region = u.Region, Address = u.Address, Phone = u.Phone,
                    Mobile = u.Mobile, Email = u.Email, Ex_Institutional = u.Ex_Institutional,
                });
        });

        api.MapGet("/personal/loginlog", (HttpContext c) =>
        {
            var u = Me(c);
            lock (gate)
                return Ok(s.LoginLog.Where(l => l.UserGuid == u.Guid).Reverse().Take(50) // newest first (the log is append-only)
                    .Select(l => new Sys_Log_Login { Guid = l.Guid, IP = l.IP, Time = l.Time, Ex_Method = l.Ex_Method, Ex_Status = l.Ex_Status })
                    .ToList());
        });

        api.MapPost("/personal/changepassword", async (HttpContext c) =>
        {
            var form = await Body<ChangePasswordForm>(c);
            var current = sec.Sm4Decrypt(form?.CurrentPassword);
            var password = sec.Sm4Decrypt(form?.Password);
            var repeat = sec.Sm4Decrypt(form?.RepeatPassword);
            if (current == null || password == null || repeat == null) return Fail(400, "密码信息无效，请重新输入！");
            if (password != repeat) return Fail(400, "新密码和重复新密码不一致！");
            if (!Regex.IsMatch(password, "^(?=.*[0-9])(?=.*[a-zA-Z]).{8,20}$")) return Fail(400, "新密码须为8至20位，且同时包含数字和字母！");
            if (password == current) return Fail(400, "新密码不能与原始密码相同！");
            var me = Me(c);
            lock (gate)
            {
                if (me.Password != current) return Fail(400, "原始密码错误！");
                me.Password = password;
                store.Save();
            }
            return Ok<string>(null, "密码修改成功");
        });

        // ---------- 3.7 registration ----------
        api.MapPost("/pe/reg/post", async (HttpContext c) =>
        {
            var f = await Body<PE_Reg>(c);
            if (f == null) return Fail(400, "登记信息格式错误！");
            var name = f.Name!.Trim();
            var idNumber = f.IDNumber!.Trim().ToUpperInvariant();
            var me = Me(c);
            lock (gate)
            {
                var category = store.Area("PE").PECategorys.FirstOrDefault(x => x.Guid == f.PECategory);
                if (category == null || !category.IsActive || category.Type != f.PEType) return Fail(400, "体检类别与体检类型不符！");
                var dup = s.Records.FirstOrDefault(r => string.Equals(r.IDNumber, idNumber, StringComparison.OrdinalIgnoreCase)
                    && r.Year == f.Year && r.Round == f.Round && r.PEType == f.PEType);
                if (dup != null) return Fail(400, $"该学生已登记{f.Year}年第{f.Round}轮体检，体检编号：{dup.Code}");

                var prefix = $"{f.Year}{f.PEType}{f.Round}";
                var seq = s.Records.Where(r => r.Code.Length == prefix.Length + 4 && r.Code.StartsWith(prefix))
                    .Select(r => int.TryParse(r.Code[prefix.Length..], out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
                var record = new Spe_PE
                {
                    Guid = Guid.NewGuid(), Code = $"{prefix}{seq:D4}", Status = 1, Year = f.Year, Round = f.Round, PEType = f.PEType,
                    PECategory = f.PECategory, IDType = f.IDType!.Trim(), IDNumber = idNumber, Name = name,
                    DateOfBirth = f.DateOfBirth!.Value.Date, Age = Exam.Age(f.DateOfBirth.Value, DateTime.Today), Gender = f.Gender,
                    EthnicGroup = string.IsNullOrEmpty(f.EthnicGroup) ? null : f.EthnicGroup, Stage = f.Stage, School = f.School!.Trim(),
                    Grade = f.Grade!.Trim(), Major = string.IsNullOrEmpty(f.Major) ? null : f.Major, Class = f.Class,
                    IsBoarding = f.Boarding == null ? null : f.Boarding == 1,
                    Medical = me.Ex_Institutional ?? s.Agency.Name, Ex_PYName = Exam.PinyinInitials(name),
                    Spe_PE_Ext = new Spe_PE_Ext { Guid = Guid.NewGuid() },
                };
                s.Records.Add(record);
                s.Registrations.Add(new Registration
                {
                    PEGuid = record.Guid, GuardianName = f.GuardianName, GuardianPhone = f.GuardianPhone, RegisteredBy = me.Guid, Time = Now(),
                });
                store.Save();
                return Ok(record.Code, "登记成功");
            }
        });

        // ---------- 3.8 one record ----------
        api.MapGet("/spe/get", (HttpContext c) =>
        {
            var codes = Codes(c, "specialty", "specialtys");
            var code = Q(c, "code");
            if (code == "") return Fail(400, "请提供体检编号！");
            lock (gate)
            {
                var unknown = codes.Where(x => store.Specialty(x) == null).ToList();
                if (unknown.Count > 0) return Fail(400, "未知的体检科目：" + string.Join("、", unknown));
                var r = s.Records.FirstOrDefault(x => string.Equals(x.Code, code, StringComparison.OrdinalIgnoreCase))
                    ?? s.Records.Where(x => string.Equals(x.IDNumber, code, StringComparison.OrdinalIgnoreCase))
                        .OrderByDescending(x => x.Year).ThenByDescending(x => x.Round).FirstOrDefault();
                return r == null ? Fail(404, "未查询到该学生的体检信息！") : Ok(store.Output(r, true));
            }
        });

        // ---------- 3.9 save specialties ----------
        api.MapPost("/spe/post", async (HttpContext c) =>
        {
            var codes = Codes(c, "specialty", "specialtys");
            if (codes.Count == 0) return Fail(400, "请指定体检科目！");
            if (!Int(c, "postType", out var postType) || postType is not (null or 1 or 2)) return Fail(400, "提交类型无效！");
            var isVerified = Q(c, "isVerified").ToLowerInvariant() is "true" or "1";
            var posted = await Body<Spe_PE>(c);
            if (posted == null || posted.Guid == Guid.Empty) return Fail(400, "请扫码获取学生信息！");
            var me = Me(c);
            lock (gate)
            {
                var specialtys = codes.Select(x => store.Specialty(x)).ToList();
                var unknown = codes.Where((x, i) => specialtys[i] == null).ToList();
                if (unknown.Count > 0) return Fail(400, "未知的体检科目：" + string.Join("、", unknown));
                var wrongType = specialtys.Where(x => postType != null && x!.Type != postType).Select(x => x!.Name).ToList();
                if (wrongType.Count > 0) return Fail(400, $"体检科目{string.Join("、", wrongType)}不属于提交类型{postType}！");
                if (specialtys.Any(x => Exam.IsExt(x!.Code)) && posted.Spe_PE_Ext == null) return Fail(400, "缺少扩展体检信息！");

                var stored = s.Records.FirstOrDefault(r => r.Guid == posted.Guid);
                if (stored == null) return Fail(404, "未查询到该学生的体检信息！");
                if (stored.Status == 100) return Fail(403, "该学生体检已主检，不能修改！");
                var required = store.Required(stored);
                var notRequired = specialtys.Where(x => !required.Any(q => q.Code == x!.Code)).Select(x => x!.Name).ToList();
                if (notRequired.Count > 0) return Fail(400, "该学生无需检查：" + string.Join("、", notRequired));
                var situations = store.Items("GEN", "检查情况").Select(i => i.Code).ToList();
                var badSituation = codes.Where(x => !situations.Contains(Exam.Situation(posted, x).ToString())).ToList();
                if (badSituation.Count > 0) return Fail(400, "检查情况无效：" + string.Join("、", badSituation));

                if (!isVerified)
                {
                    var validations = store.Area("VALIDATION").Validations;
                    var found = codes.SelectMany(x => Exam.Plausibility(posted, x, s.Checks, validations)).ToList();
                    if (found.Count > 0) return Fail(20000, string.Join("；", found) + "。");
                }
                foreach (var x in codes) Exam.Copy(stored, posted, x, me.RealName);
                stored.PEDate ??= Now();
                Exam.RecomputeStatus(stored, required);
                store.Save();
                return Ok(stored.Guid.ToString(), "保存成功");
            }
        });

        // ---------- 3.10 三围 (dictionary form): {Guid, XT_03, XT_04, XT_51}; null = not measured, kept ----------
        api.MapPost("/spe/post/sw", async (HttpContext c) =>
        {
            var body = await Body<Dictionary<string, JsonElement>>(c);
            if (body == null) return Fail(400, "三围信息格式错误！");
            var fields = new Dictionary<string, JsonElement>(body, StringComparer.OrdinalIgnoreCase);
            Guid guid = Guid.Empty;
            if (Guid.TryParse(Q(c, "peGuid"), out var qg)) guid = qg;
            foreach (var key in new[] { "Guid", "PEGuid" })
                if (fields.Remove(key, out var g) && g.ValueKind == JsonValueKind.String && Guid.TryParse(g.GetString(), out var bg)) guid = bg;
            if (guid == Guid.Empty) return Fail(400, "请扫码获取学生信息！");
            var values = new Dictionary<string, decimal?>();
            foreach (var (key, v) in fields)
            {
                var name = new[] { "XT_03", "XT_04", "XT_51" }.FirstOrDefault(n => n.Equals(key, StringComparison.OrdinalIgnoreCase));
                if (name == null) return Fail(400, $"不支持的三围字段：{key}");
                decimal? d = v.ValueKind switch
                {
                    JsonValueKind.Null => null,
                    JsonValueKind.Number => v.GetDecimal(),
                    JsonValueKind.String when v.GetString() is "" => null,
                    JsonValueKind.String when decimal.TryParse(v.GetString(), out var p) => p,
                    _ => -1,
                };
                if (d is < 0) return Fail(400, $"{name}数值无效！");
                values[name] = d;
            }
            if (values.Values.All(v => v == null)) return Fail(400, "请至少填写一项三围数据！");
            var me = Me(c);
            lock (gate)
            {
                var stored = s.Records.FirstOrDefault(r => r.Guid == guid);
                if (stored == null) return Fail(404, "未查询到该学生的体检信息！");
                if (stored.Status == 100) return Fail(403, "该学生体检已主检，不能修改！");
                var required = store.Required(stored);
                if (!required.Any(x => x.Code == "XT")) return Fail(400, "该学生无需检查：" + (store.Specialty("XT")?.Name ?? "XT"));
                foreach (var v in store.Area("VALIDATION").Validations.Where(v => values.ContainsKey(v.Field) && v.Method == 1))
                    if (values[v.Field] is decimal d && (d < v.Min || d > v.Max))
                        return Fail(400, string.IsNullOrEmpty(v.RangeMessage) ? $"{v.Field}超出范围" : v.RangeMessage);
                if (values.GetValueOrDefault("XT_03") is decimal w) stored.XT_03 = w;
                if (values.GetValueOrDefault("XT_04") is decimal h) stored.XT_04 = h;
                if (values.GetValueOrDefault("XT_51") is decimal ch) stored.XT_51 = ch;
                if (stored.XT_Situation == 0) stored.XT_Situation = 10;
                stored.XT_Doctor = me.RealName;
                stored.PEDate ??= Now();
                Exam.RecomputeStatus(stored, required);
                store.Save();
                return Ok(stored.Guid.ToString(), "保存成功");
            }
        });

        // ---------- 3.11 list ----------
        api.MapGet("/spe/list", (HttpContext c) =>
        {
            if (!Int(c, "class", out var cls) || !Int(c, "year", out var year) || !Int(c, "round", out var round) || !Int(c, "peType", out var peType))
                return Fail(400, "查询参数无效！");
            string school = Q(c, "school"), grade = Q(c, "grade"), major = Q(c, "major"), name = Q(c, "name");
            lock (gate)
                return Ok(s.Records.Where(r => (school == "" || r.School == school) && (grade == "" || r.Grade == grade)
                        && (major == "" || r.Major == major) && (cls == null || r.Class == cls) && (year == null || r.Year == year)
                        && (round == null || r.Round == round) && (peType == null || r.PEType == peType)
                        && (name == "" || r.Name.Contains(name, StringComparison.OrdinalIgnoreCase)))
                    .OrderBy(r => r.School).ThenBy(r => r.Grade).ThenBy(r => r.Class).ThenBy(r => r.Ex_PYName).ThenBy(r => r.Code)
                    .Select(r => store.Output(r, false)).ToList());
        });

        // ---------- 3.12 missed exams ----------
        api.MapGet("/spe/misseds", (HttpContext c) =>
        {
            if (!Int(c, "year", out var year) || !Int(c, "round", out var round) || !Int(c, "peType", out var peType))
                return Fail(400, "查询参数无效！");
            string school = Q(c, "school"), grade = Q(c, "grade");
            var chosen = Codes(c, "peSpecialtys");
            lock (gate)
            {
                var unknown = chosen.Where(x => store.Specialty(x) == null).ToList();
                if (unknown.Count > 0) return Fail(400, "未知的体检科目：" + string.Join("、", unknown));
                var result = new Misseds<List<Spe_PE>> { Datas = [] };
                foreach (var r in s.Records.Where(r => (school == "" || r.School == school) && (grade == "" || r.Grade == grade)
                             && (year == null || r.Year == year) && (round == null || r.Round == round) && (peType == null || r.PEType == peType))
                             .OrderBy(r => r.Grade).ThenBy(r => r.Class).ThenBy(r => r.Ex_PYName))
                {
                    var considered = store.Required(r).Where(x => chosen.Count == 0 || chosen.Contains(x.Code)).ToList();
                    if (considered.Count == 0) continue; // takes none of the chosen specialties: out of scope
                    result.Total++;
                    if (r.Status == 1) result.Wait++;
                    if (considered.All(x => Exam.Situation(r, x.Code) != 0)) result.Complete++;
                    else if (r.Status >= 2)
                    {
                        result.Missed++;
                        var o = store.Output(r, false);
                        o.Ex_PESpecialtys = considered;
                        result.Datas.Add(o);
                    }
                }
                return Ok(result);
            }
        });

        // ---------- 3.13 colour-vision plates ----------
        api.MapGet("/spe/colortest", (HttpContext c) =>
        {
            var group = Q(c, "group").ToUpperInvariant();
            (int from, int to)? range = group switch { "" => (1, 48), "A" => (1, 30), "B" => (31, 35), "C" => (36, 43), "D" => (44, 48), _ => null };
            if (range == null) return Fail(400, "色觉检查图分组无效！");
            if (!int.TryParse(Q(c, "number"), out var n) || n < range.Value.from || n > range.Value.to)
                return Fail(400, $"色觉检查图编号须在{range.Value.from}～{range.Value.to}之间！");
            var path = Path.Combine(store.SeedDir, "colortest", $"{n}.png");
            return File.Exists(path) ? Ok(Convert.ToBase64String(File.ReadAllBytes(path))) : Fail(404, "未找到该色觉检查图！");
        });

        // ---------- 3.14 / 3.15 scanned reports ----------
        api.MapPost("/spe/post/file", async (HttpContext c) =>
        {
            if (!Guid.TryParse(Q(c, "peGuid"), out var peGuid) || !int.TryParse(Q(c, "reportType"), out var type) || type is < 1 or > 3)
                return Fail(400, "报告参数无效！");
            if (!c.Request.HasFormContentType) return Fail(400, "请以表单方式上传报告文件！");
            var form = await c.Request.ReadFormAsync();
            var file = form.Files.GetFile("file") ?? form.Files.FirstOrDefault();
            if (file == null || file.Length == 0) return Fail(400, "未收到报告文件！");
            var me = Me(c);
            var ext = file.ContentType == "image/png" || file.FileName.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? ".png" : ".jpg";
            var fileName = $"{type}{ext}";
            var folder = Path.Combine(store.ReportsDir, peGuid.ToString());
            lock (gate)
            {
                var stored = s.Records.FirstOrDefault(r => r.Guid == peGuid);
                if (stored == null) return Fail(404, "未查询到该学生的体检信息！");
                if (stored.Status == 100) return Fail(403, "该学生体检已主检，不能上传报告！");
            }
            Directory.CreateDirectory(folder);
            var tmp = Path.Combine(folder, $"{fileName}.{Guid.NewGuid():N}.tmp");
            await using (var output = File.Create(tmp)) await file.CopyToAsync(output);
            lock (gate)
            {
                foreach (var old in s.Reports.Where(r => r.PEGuid == peGuid && r.ReportType == type).ToList())
                {
                    File.Delete(Path.Combine(folder, old.FileName));
                    s.Reports.Remove(old);
                }
                File.Move(tmp, Path.Combine(folder, fileName), true);
                s.Reports.Add(new Report { PEGuid = peGuid, ReportType = type, FileName = fileName, UploadTime = Now(), UploaderGuid = me.Guid });
                store.Save();
            }
            return Ok(fileName, "报告上传成功");
        });

        api.MapGet("/spe/get/file", (HttpContext c) =>
        {
            if (!Guid.TryParse(Q(c, "peGuid"), out var peGuid) || !int.TryParse(Q(c, "reportType"), out var type) || type is < 1 or > 3)
                return Fail(400, "报告参数无效！");
            lock (gate)
                if (!s.Reports.Any(r => r.PEGuid == peGuid && r.ReportType == type)) return Fail(404, "未上传报告");
            return Ok($"{BaseUrl(c)}/files/report/{peGuid}/{type}");
        });

        // ---------- 3.16 software upgrade ----------
        api.MapGet("/other/softupgrade", (HttpContext c) =>
        {
            var ver = ParseVersion(Q(c, "ver"));
            if (ver == null) return Fail(400, "缺少或无效的版本号！");
            var platform = Q(c, "platform");
            Upgrade up;
            lock (gate) up = s.Upgrade;
            var latest = ParseVersion(up.Ver);
            if ((platform != "" && !platform.Equals(up.Platform, StringComparison.OrdinalIgnoreCase)) || latest == null || latest <= ver)
                return Ok<SoftUpgrade>(null, "当前已是最新版本！");
            return Ok(new SoftUpgrade { Ver = up.Ver, Url = $"{BaseUrl(c)}/download/{Uri.EscapeDataString(up.File)}" }, up.Notes);
        });
    }

    /// <summary>"1.2" / "1.2.3" / "1.2.3-beta" → a 4-part version (missing parts 0); null when not a version.</summary>
    static Version? ParseVersion(string text)
    {
        var m = Regex.Match(text ?? "", @"^\s*v?(\d+(?:\.\d+){0,3})");
        if (!m.Success) return null;
        var parts = m.Groups[1].Value.Split('.').Select(int.Parse).Concat([0, 0, 0]).Take(4).ToArray();
        return new Version(parts[0], parts[1], parts[2], parts[3]);
    }
}
