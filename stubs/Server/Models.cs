// Stands in for the back-end's data model: the records the app reads and writes, with the property
// names and types of the app's own models (src/Class/Model/*.cs, src/Class/Entity/Struct.cs), plus the
// server-only tables (users, login log, reports, registrations, plausibility checks, upgrade package).
using System.Text.Json.Serialization;

namespace SysaRen.Server;

/// <summary>The reply envelope (Struct.BasicResult&lt;T&gt;): Code 200 = success, 203 = session ended, 20000 = please re-check.</summary>
public class Result<T>
{
    public int Code { get; set; } = 200;
    public string Message { get; set; } = "";
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public T? Data { get; set; }
}

/// <summary>Student exam record (Spe_PE): one per student per Year/Round/PEType.</summary>
public class Spe_PE
{
    public Guid Guid { get; set; }
    public string Code { get; set; } = "";
    public int Status { get; set; } = 1;
    public int? Year { get; set; }
    public int? Round { get; set; }
    public int? PEType { get; set; }
    public Guid? PECategory { get; set; }
    public string IDType { get; set; } = "1";
    public string IDNumber { get; set; } = "";
    public string Name { get; set; } = "";
    public DateTime? DateOfBirth { get; set; }
    public int? Age { get; set; }
    public int? Gender { get; set; }
    public string? EthnicGroup { get; set; }
    public int? Stage { get; set; }
    public string School { get; set; } = "";
    public string Grade { get; set; } = "";
    public string? Major { get; set; }
    public int? Class { get; set; }
    public bool? IsBoarding { get; set; }
    public DateTime? PEDate { get; set; }
    public string Medical { get; set; } = "";
    public string Ex_PYName { get; set; } = "";

    // Specialty blocks: {P}_fields, {P}_Situation (0 未检, 2 放弃, 10 已检), {P}_Doctor, {P}_Description.
    public int? NK_01 { get; set; } public int? NK_02 { get; set; } public int? NK_03 { get; set; } public int? NK_04 { get; set; } public int NK_Situation { get; set; } public string? NK_Doctor { get; set; } public string? NK_Description { get; set; }
    public int? WK_01 { get; set; } public int? WK_02 { get; set; } public int? WK_03 { get; set; } public int? WK_04 { get; set; } public int? WK_05 { get; set; } public int? WK_06 { get; set; } public int? WK_07 { get; set; } public int? WK_08 { get; set; } public int? WK_51 { get; set; } public int WK_Situation { get; set; } public string? WK_Doctor { get; set; } public string? WK_Description { get; set; }
    public int? KQ_01 { get; set; } public int? KQ_02 { get; set; } public int? KQ_51 { get; set; } public int? KQ_52 { get; set; } public int? KQ_11_D { get; set; } public int? KQ_11_M { get; set; } public int? KQ_11_F { get; set; } public int? KQ_12_D { get; set; } public int? KQ_12_M { get; set; } public int? KQ_12_F { get; set; } public string? KQ_QC_Details { get; set; } public int KQ_Situation { get; set; } public string? KQ_Doctor { get; set; } public string? KQ_Description { get; set; }
    public int? EB_01_L { get; set; } public int? EB_01_R { get; set; } public int? EB_02 { get; set; } public int? EB_03 { get; set; } public int? EB_04 { get; set; } public int? EB_05 { get; set; } public int? EB_51 { get; set; } public int EB_Situation { get; set; } public string? EB_Doctor { get; set; } public string? EB_Description { get; set; }
    public int? JH_01 { get; set; } public int? JH_02 { get; set; } public int? JH_03_H { get; set; } public int? JH_03_V { get; set; } public int? JH_03_A { get; set; } public int? JH_04 { get; set; } public int JH_Situation { get; set; } public string? JH_Doctor { get; set; } public string? JH_Description { get; set; }
    public string? JY_SampleCode { get; set; } public string? JY_SampleDoctor { get; set; } public decimal? JY_02 { get; set; } public decimal? JY_03 { get; set; } public int? JY_51 { get; set; } public int? JY_52 { get; set; } public int JY_Situation { get; set; } public string? JY_Doctor { get; set; } public string? JY_Description { get; set; }
    public decimal? XT_01 { get; set; } public decimal? XT_02 { get; set; } public decimal? XT_03 { get; set; } public decimal? XT_04 { get; set; } public decimal? XT_51 { get; set; } public decimal? XT_BMI { get; set; } public int XT_Situation { get; set; } public string? XT_Doctor { get; set; } public string? XT_Description { get; set; }
    public int? XY_01 { get; set; } public int? XY_02 { get; set; } public int? XY_03 { get; set; } public int XY_Situation { get; set; } public string? XY_Doctor { get; set; } public string? XY_Description { get; set; }
    public string? BS_01 { get; set; } public string? BS_02 { get; set; } public string? BS_03 { get; set; } public string? BS_04 { get; set; } public string? BS_05 { get; set; } public string? BS_06 { get; set; } public string? BS_07 { get; set; } public string? BS_08 { get; set; } public string? BS_09 { get; set; } public int BS_Situation { get; set; } public string? BS_Doctor { get; set; } public string? BS_Description { get; set; }
    public int? YK_01 { get; set; } public int? YK_02 { get; set; } public int? YK_03 { get; set; } public int? YK_51 { get; set; } public int? YK_52 { get; set; } public string? YK_53 { get; set; } public int? YK_54 { get; set; } public int YK_Situation { get; set; } public string? YK_Doctor { get; set; } public string? YK_Description { get; set; }
    public int? SL_01 { get; set; } public decimal? SL_02_R { get; set; } public decimal? SL_02_L { get; set; } public decimal? SL_03_R { get; set; } public decimal? SL_03_L { get; set; } public decimal? SL_04_R { get; set; } public decimal? SL_04_L { get; set; } public int SL_Situation { get; set; } public string? SL_Doctor { get; set; } public string? SL_Description { get; set; }
    public decimal? QG_01_R { get; set; } public decimal? QG_01_L { get; set; } public decimal? QG_02_R { get; set; } public decimal? QG_02_L { get; set; } public int? QG_03_R { get; set; } public int? QG_03_L { get; set; } public decimal? QG_04_R { get; set; } public decimal? QG_04_L { get; set; } public int? QG_51 { get; set; } public decimal? QG_52_R { get; set; } public decimal? QG_52_L { get; set; } public decimal? QG_53_R { get; set; } public decimal? QG_53_L { get; set; } public int QG_Situation { get; set; } public string? QG_Doctor { get; set; } public string? QG_Description { get; set; }
    public int? FH_01 { get; set; } public int FH_Situation { get; set; } public string? FH_Doctor { get; set; } public string? FH_Description { get; set; }
    public int? XG_01 { get; set; } public string? XG_02 { get; set; } public int XG_Situation { get; set; } public string? XG_Doctor { get; set; } public string? XG_Description { get; set; }
    public int? XD_01 { get; set; } public string? XD_02 { get; set; } public int XD_Situation { get; set; } public string? XD_Doctor { get; set; } public string? XD_Description { get; set; }
    public string? JZ_01 { get; set; } public string? JZ_42 { get; set; } public int? JZ_02 { get; set; } public int? JZ_03 { get; set; } public int? JZ_04 { get; set; } public int? JZ_05 { get; set; } public int? JZ_06 { get; set; } public int? JZ_07 { get; set; } public int? JZ_08 { get; set; } public int? JZ_09 { get; set; } public int? JZ_10 { get; set; } public int? JZ_11 { get; set; } public int? JZ_21 { get; set; } public int? JZ_22 { get; set; } public string? JZ_31 { get; set; } public int? JZ_41_01 { get; set; } public int? JZ_41_02 { get; set; } public int? JZ_41_03 { get; set; } public int? JZ_41_04 { get; set; } public int? JZ_41_05 { get; set; } public int JZ_Situation { get; set; } public string? JZ_Doctor { get; set; } public string? JZ_Description { get; set; }

    public Spe_PE_Ext Spe_PE_Ext { get; set; } = new();
    /// <summary>Re-exam consent notice; stored with the record.</summary>
    public PE_Informed? Ex_PE_Informed { get; set; }
    /// <summary>Output only: the previous exam of the same student (same IDNumber, earlier Year/Round).</summary>
    public Spe_PE? Ex_PE_Last { get; set; }
    /// <summary>Output only: the specialties this student must take (from the PECategory).</summary>
    public List<PESpecialty> Ex_PESpecialtys { get; set; } = [];
}

/// <summary>Extension record (Spe_PE_Ext), 1:1 with Spe_PE: ZB 足内旋/O型腿, ZE 心理行为.</summary>
public class Spe_PE_Ext
{
    public Guid Guid { get; set; }
    public int? ZB_01_L { get; set; } public int? ZB_01_R { get; set; } public int? ZB_02 { get; set; } public int? ZB_03 { get; set; }
    public string? ZB_51 { get; set; } public int ZB_Situation { get; set; } public string? ZB_Doctor { get; set; } public string? ZB_Description { get; set; }
    public string? ZE_01 { get; set; } public string? ZE_02 { get; set; } public int? ZE_03 { get; set; }
    public int ZE_Situation { get; set; } public string? ZE_Doctor { get; set; } public string? ZE_Description { get; set; }
}

public class PE_Informed
{
    public int Result { get; set; }
    public string? Remarks { get; set; }
}

/// <summary>Registration form (PE_Reg).</summary>
public class PE_Reg
{
    public int? PEType { get; set; }
    public Guid? PECategory { get; set; }
    public int? Round { get; set; }
    public int? Year { get; set; }
    public string? Name { get; set; }
    public DateTime? DateOfBirth { get; set; }
    public int? Gender { get; set; }
    public string? IDType { get; set; }
    public string? IDNumber { get; set; }
    public string? EthnicGroup { get; set; }
    public int? Boarding { get; set; }
    public string? GuardianName { get; set; }
    public string? GuardianPhone { get; set; }
    public string? School { get; set; }
    public int? Stage { get; set; }
    public string? Grade { get; set; }
    public int? Class { get; set; }
    public string? Major { get; set; }
}

/// <summary>Server-only: what a registration stored beside the new Spe_PE.</summary>
public class Registration
{
    public Guid PEGuid { get; set; }
    public string? GuardianName { get; set; }
    public string? GuardianPhone { get; set; }
    public Guid RegisteredBy { get; set; }
    public DateTime Time { get; set; }
}

/// <summary>Login form (User.Login) and password change (User.ChangePassword): every field SM4-hex.</summary>
public class LoginForm
{
    public string? UserName { get; set; }
    public string? Password { get; set; }
}

public class ChangePasswordForm
{
    public string? CurrentPassword { get; set; }
    public string? Password { get; set; }
    public string? RepeatPassword { get; set; }
}

/// <summary>Org_User as the profile panel reads it.</summary>
public class Org_User
{
    public Guid Guid { get; set; }
    public string UserName { get; set; } = "";
    public string RealName { get; set; } = "";
    public string IDNumber { get; set; } = "";
    public DateTime? DateOfBirth { get; set; }
    public int? Gender { get; set; }
    public string? EthnicGroup { get; set; }
    public string? Region { get; set; }
    public string? Address { get; set; }
    public string? Phone { get; set; }
    public string? Mobile { get; set; }
    public string? Email { get; set; }
    public string? Ex_Institutional { get; set; }
}

/// <summary>Server-only user row: the profile plus the password.</summary>
public class UserRow : Org_User
{
    public string? Password { get; set; }
    public bool IsEnabled { get; set; } = true;
}

/// <summary>Login log row (Sys_Log_Login) with the server-only columns.</summary>
public class Sys_Log_Login
{
    public Guid Guid { get; set; }
    public string? IP { get; set; }
    public DateTime? Time { get; set; }
    public string? Ex_Method { get; set; }
    public string? Ex_Status { get; set; }
    public Guid? UserGuid { get; set; }
    public string? UserName { get; set; }
    public string? UserAgent { get; set; }
}

/// <summary>Server-only: one uploaded report (1 心电图, 2 血常规, 3 验光单) per record and type.</summary>
public class Report
{
    public Guid PEGuid { get; set; }
    public int ReportType { get; set; }
    public string FileName { get; set; } = "";
    public DateTime UploadTime { get; set; }
    public Guid UploaderGuid { get; set; }
}

/// <summary>Server-only plausibility rule for the 20000 answer (see Exam.Plausibility).</summary>
public class Check
{
    public string Specialty { get; set; } = "";
    public string Field { get; set; } = "";
    public string Item { get; set; } = "";
    public decimal? Min { get; set; }
    public decimal? Max { get; set; }
    /// <summary>This field must be greater (">") or not smaller (">=") than CompareField.</summary>
    public string? CompareField { get; set; }
    public string? CompareOp { get; set; }
    public string? CompareMessage { get; set; }
}

public class Upgrade
{
    public string Platform { get; set; } = "Android";
    public string Ver { get; set; } = "";
    public string File { get; set; } = "";
    public DateTime ReleaseTime { get; set; }
    public string Notes { get; set; } = "";
}

public class SoftUpgrade
{
    public string Ver { get; set; } = "";
    public string Url { get; set; } = "";
}

public class IndexData
{
    public long[] Anals { get; set; } = [];
}

public class Misseds<T>
{
    public int Total { get; set; }
    public int Wait { get; set; }
    public int Missed { get; set; }
    public int Complete { get; set; }
    public T? Datas { get; set; }
}

/// <summary>Struct.BasicDict: one Area of the dictionaries.</summary>
public class BasicDict
{
    public string Area { get; set; } = "";
    public List<Config> Configs { get; set; } = [];
    public List<Dict> Dicts { get; set; } = [];
    public List<PECategory> PECategorys { get; set; } = [];
    public List<PESpecialty> PESpecialtys { get; set; } = [];
    public List<Validation> Validations { get; set; } = [];
}

public class Config { public string Name { get; set; } = ""; public string Value { get; set; } = ""; }
public class Dict { public string Type { get; set; } = ""; public List<SelectItem> Items { get; set; } = []; }
public class SelectItem { public string Code { get; set; } = ""; public string Name { get; set; } = ""; }
public class PECategory { public bool IsActive { get; set; } public int Type { get; set; } public Guid Guid { get; set; } public string Name { get; set; } = ""; }
public class PESpecialty { public int Type { get; set; } public string Code { get; set; } = ""; public string Name { get; set; } = ""; }

public class Validation
{
    public int? Method { get; set; }
    public bool Required { get; set; }
    public decimal? Min { get; set; }
    public decimal? Max { get; set; }
    public int? Precision { get; set; }
    public int? MaxLength { get; set; }
    public string Specialty { get; set; } = "";
    public string Item { get; set; } = "";
    public string Field { get; set; } = "";
    public string Allow { get; set; } = "";
    public string RangeMessage { get; set; } = "";
    public string RequiredMessage { get; set; } = "";
    public string RequiredPlan { get; set; } = "";
}
