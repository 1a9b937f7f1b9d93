using System.ComponentModel.DataAnnotations;
using sysaRen.Mobile.Class.Entity;
using static sysaRen.Mobile.Class.Entity.Struct.BasicDict;
using sysaRen.Mobile.Class.Helper;

namespace sysaRen.Mobile.Class.Model;

/// <summary>
/// 学生体检
/// </summary>
public class Spe_PE : _Base
{
    /// <summary>
    /// 心
    /// </summary>
    [Display(Name = "心")]
    public int? NK_01 { get; set; }
    /// <summary>
    /// 肺
    /// </summary>
    [Display(Name = "肺")]
    public int? NK_02 { get; set; }
    /// <summary>
    /// 肝
    /// </summary>
    [Display(Name = "肝")]
    public int? NK_03 { get; set; }
    /// <summary>
    /// 脾
    /// </summary>
    [Display(Name = "脾")]
    public int? NK_04 { get; set; }
    /// <summary>
    /// 检查情况
    /// </summary>
    [Display(Name = "检查情况")]
    public int NK_Situation { get; set; }
    /// <summary>
    /// 体检医生
    /// </summary>
    [Display(Name = "体检医生")]
    [StringLength(20, ErrorMessage = "体检医生长度不能超过{1}位")]
    public string NK_Doctor { get; set; } = null!;
    /// <summary>
    /// 其他说明
    /// </summary>
    [Display(Name = "其他说明")]
    [StringLength(200, ErrorMessage = "其他说明长度不能超过{1}位")]
    public string NK_Description { get; set; } = null!;
    /// <summary>
    /// 头部
    /// </summary>
    [Display(Name = "头部")]
    public int? WK_01 { get; set; }
    /// <summary>
    /// 颈部
    /// </summary>
    [Display(Name = "颈部")]
    public int? WK_02 { get; set; }
    /// <summary>
    /// 胸部
    /// </summary>
    [Display(Name = "胸部")]
    public int? WK_03 { get; set; }
    /// <summary>
    /// 脊柱
    /// </summary>
    [Display(Name = "脊柱")]
    public int? WK_04 { get; set; }
    /// <summary>
    /// 四肢
    /// </summary>
    [Display(Name = "四肢")]
    public int? WK_05 { get; set; }
    /// <summary>
    /// 皮肤
    /// </summary>
    [Display(Name = "皮肤")]
    public int? WK_06 { get; set; }
    /// <summary>
    /// 淋巴结
    /// </summary>
    [Display(Name = "淋巴结")]
    public int? WK_07 { get; set; }
    /// <summary>
    /// 外生殖器
    /// </summary>
    [Display(Name = "外生殖器")]
    public int? WK_08 { get; set; }
    /// <summary>
    /// 甲状腺
    /// </summary>
    [Display(Name = "甲状腺")]
    public int? WK_51 { get; set; }
    /// <summary>
    /// 检查情况
    /// </summary>
    [Display(Name = "检查情况")]
    public int WK_Situation { get; set; }
    /// <summary>
    /// 体检医生
    /// </summary>
    [Display(Name = "体检医生")]
    [StringLength(20, ErrorMessage = "体检医生长度不能超过{1}位")]
    public string WK_Doctor { get; set; } = null!;
    /// <summary>
    /// 其他说明
    /// </summary>
    [Display(Name = "其他说明")]
    [StringLength(200, ErrorMessage = "其他说明长度不能超过{1}位")]
    public string WK_Description { get; set; } = null!;
    /// <summary>
    /// 牙齿
    /// </summary>
    [Display(Name = "牙齿")]
    public int? KQ_01 { get; set; }
    /// <summary>
    /// 牙周
    /// </summary>
    [Display(Name = "牙周")]
    public int? KQ_02 { get; set; }
    /// <summary>
    /// 齿列
    /// </summary>
    [Display(Name = "齿列")]
    public int? KQ_51 { get; set; }
    /// <summary>
    /// 氟斑牙
    /// </summary>
    [Display(Name = "氟斑牙")]
    public int? KQ_52 { get; set; }
    /// <summary>
    /// 乳龋
    /// </summary>
    [Display(Name = "乳龋")]
    public int? KQ_11_D { get; set; }
    /// <summary>
    /// 乳失
    /// </summary>
    [Display(Name = "乳失")]
    public int? KQ_11_M { get; set; }
    /// <summary>
    /// 乳补
    /// </summary>
    [Display(Name = "乳补")]
    public int? KQ_11_F { get; set; }
    /// <summary>
    /// 恒龋
    /// </summary>
    [Display(Name = "恒龋")]
    public int? KQ_12_D { get; set; }
    /// <summary>
    /// 恒失
    /// </summary>
    [Display(Name = "恒失")]
    public int? KQ_12_M { get; set; }
    /// <summary>
    /// 恒补
    /// </summary>
    [Display(Name = "恒补")]
    public int? KQ_12_F { get; set; }
    /// <summary>
    /// 【数据备份】兔牙_缺失
    /// </summary>
    public string? KQ_QC_Details { get; set; } = null!;
    /// <summary>
    /// 检查情况
    /// </summary>
    [Display(Name = "检查情况")]
    public int KQ_Situation { get; set; }
    /// <summary>
    /// 体检医生
    /// </summary>
    [Display(Name = "体检医生")]
    [StringLength(20, ErrorMessage = "体检医生长度不能超过{1}位")]
    public string KQ_Doctor { get; set; } = null!;
    /// <summary>
    /// 其他说明
    /// </summary>
    [Display(Name = "其他说明")]
    [StringLength(200, ErrorMessage = "其他说明长度不能超过{1}位")]
    public string KQ_Description { get; set; } = null!;
    /// <summary>
    /// 左耳听力
    /// </summary>
    [Display(Name = "左耳听力")]
    public int? EB_01_L { get; set; }
    /// <summary>
    /// 右耳听力
    /// </summary>
    [Display(Name = "右耳听力")]
    public int? EB_01_R { get; set; }
    /// <summary>
    /// 外耳道与鼓膜
    /// </summary>
    [Display(Name = "外耳道与鼓膜")]
    public int? EB_02 { get; set; }
    /// <summary>
    /// 外鼻
    /// </summary>
    [Display(Name = "外鼻")]
    public int? EB_03 { get; set; }
    /// <summary>
    /// 嗅觉
    /// </summary>
    [Display(Name = "嗅觉")]
    public int? EB_04 { get; set; }
    /// <summary>
    /// 扁桃体
    /// </summary>
    [Display(Name = "扁桃体")]
    public int? EB_05 { get; set; }
    /// <summary>
    /// 唇腭
    /// </summary>
    [Display(Name = "唇腭")]
    public int? EB_51 { get; set; }
    /// <summary>
    /// 检查情况
    /// </summary>
    [Display(Name = "检查情况")]
    public int EB_Situation { get; set; }
    /// <summary>
    /// 体检医生
    /// </summary>
    [Display(Name = "体检医生")]
    [StringLength(20, ErrorMessage = "体检医生长度不能超过{1}位")]
    public string EB_Doctor { get; set; } = null!;
    /// <summary>
    /// 其他说明
    /// </summary>
    [Display(Name = "其他说明")]
    [StringLength(200, ErrorMessage = "其他说明长度不能超过{1}位")]
    public string EB_Description { get; set; } = null!;
    /// <summary>
    /// 皮试情况
    /// </summary>
    [Display(Name = "皮试情况")]
    public int? JH_01 { get; set; }
    /// <summary>
    /// 结果判定
    /// </summary>
    [Display(Name = "结果判定")]
    public int? JH_02 { get; set; }
    /// <summary>
    /// 硬结横径
    /// </summary>
    [Display(Name = "硬结横径")]
    public int? JH_03_H { get; set; }
    /// <summary>
    /// 硬结纵径
    /// </summary>
    [Display(Name = "硬结纵径")]
    public int? JH_03_V { get; set; }
    /// <summary>
    /// 平均直径
    /// </summary>
    [Display(Name = "平均直径")]
    public int? JH_03_A { get; set; }
    /// <summary>
    /// 局部可见
    /// </summary>
    [Display(Name = "局部可见")]
    public int? JH_04 { get; set; }
    /// <summary>
    /// 检查情况
    /// </summary>
    [Display(Name = "检查情况")]
    public int JH_Situation { get; set; }
    /// <summary>
    /// 体检医生
    /// </summary>
    [Display(Name = "体检医生")]
    [StringLength(20, ErrorMessage = "体检医生长度不能超过{1}位")]
    public string JH_Doctor { get; set; } = null!;
    /// <summary>
    /// 其他说明
    /// </summary>
    [Display(Name = "其他说明")]
    [StringLength(200, ErrorMessage = "其他说明长度不能超过{1}位")]
    public string JH_Description { get; set; } = null!;
    /// <summary>
    /// 采样编号
    /// </summary>
    [Display(Name = "采样编号")]
    [StringLength(20, ErrorMessage = "采样编号长度不能超过{1}位")]
    public string JY_SampleCode { get; set; } = null!;
    /// <summary>
    /// 采样医生
    /// </summary>
    [Display(Name = "采样医生")]
    [StringLength(20, ErrorMessage = "采样医生长度不能超过{1}位")]
    public string JY_SampleDoctor { get; set; } = null!;
    /// <summary>
    /// 丙氨酸氨基转移酶
    /// </summary>
    [Display(Name = "丙氨酸氨基转移酶")]
    public decimal? JY_02 { get; set; }
    /// <summary>
    /// 胆红素
    /// </summary>
    [Display(Name = "胆红素")]
    public decimal? JY_03 { get; set; }
    /// <summary>
    /// 血红蛋白
    /// </summary>
    [Display(Name = "血红蛋白")]
    public int? JY_51 { get; set; }
    /// <summary>
    /// 乙肝表面抗原
    /// </summary>
    [Display(Name = "乙肝表面抗原")]
    public int? JY_52 { get; set; }
    /// <summary>
    /// 检查情况
    /// </summary>
    [Display(Name = "检查情况")]
    public int JY_Situation { get; set; }
    /// <summary>
    /// 检验医生
    /// </summary>
    [Display(Name = "检验医生")]
    [StringLength(20, ErrorMessage = "检验医生长度不能超过{1}位")]
    public string JY_Doctor { get; set; } = null!;
    /// <summary>
    /// 其他说明
    /// </summary>
    [Display(Name = "其他说明")]
    [StringLength(200, ErrorMessage = "其他说明长度不能超过{1}位")]
    public string JY_Description { get; set; } = null!;
    /// <summary>
    /// 身高
    /// </summary>
    [Display(Name = "身高")]
    public decimal? XT_01 { get; set; }
    /// <summary>
    /// 体重
    /// </summary>
    [Display(Name = "体重")]
    public decimal? XT_02 { get; set; }
    /// <summary>
    /// 腰围
    /// </summary>
    [Display(Name = "腰围")]
    public decimal? XT_03 { get; set; }
    /// <summary>
    /// 臀围
    /// </summary>
    [Display(Name = "臀围")]
    public decimal? XT_04 { get; set; }
    /// <summary>
    /// 胸围
    /// </summary>
    [Display(Name = "胸围")]
    public decimal? XT_51 { get; set; }
    /// <summary>
    /// BMI
    /// </summary>
    [Display(Name = "BMI")]
    public decimal? XT_BMI { get; set; }
    /// <summary>
    /// 检查情况
    /// </summary>
    [Display(Name = "检查情况")]
    public int XT_Situation { get; set; }
    /// <summary>
    /// 体检医生
    /// </summary>
    [Display(Name = "体检医生")]
    [StringLength(20, ErrorMessage = "体检医生长度不能超过{1}位")]
    public string XT_Doctor { get; set; } = null!;
    /// <summary>
    /// 其他说明
    /// </summary>
    [Display(Name = "其他说明")]
    [StringLength(200, ErrorMessage = "其他说明长度不能超过{1}位")]
    public string XT_Description { get; set; } = null!;
    /// <summary>
    /// 收缩压
    /// </summary>
    [Display(Name = "收缩压")]
    public int? XY_01 { get; set; }
    /// <summary>
    /// 舒张压
    /// </summary>
    [Display(Name = "舒张压")]
    public int? XY_02 { get; set; }
    /// <summary>
    /// 脉搏
    /// </summary>
    [Display(Name = "脉搏")]
    public int? XY_03 { get; set; }
    /// <summary>
    /// 检查情况
    /// </summary>
    [Display(Name = "检查情况")]
    public int XY_Situation { get; set; }
    /// <summary>
    /// 体检医生
    /// </summary>
    [Display(Name = "体检医生")]
    [StringLength(20, ErrorMessage = "体检医生长度不能超过{1}位")]
    public string XY_Doctor { get; set; } = null!;
    /// <summary>
    /// 其他说明
    /// </summary>
    [Display(Name = "其他说明")]
    [StringLength(200, ErrorMessage = "其他说明长度不能超过{1}位")]
    public string XY_Description { get; set; } = null!;
    /// <summary>
    /// 疾病史
    /// </summary>
    [Display(Name = "疾病史")]
    [StringLength(200, ErrorMessage = "疾病史长度不能超过{1}位")]
    public string BS_01 { get; set; } = null!;
    /// <summary>
    /// 近期不适症状
    /// </summary>
    [Display(Name = "近期不适症状")]
    [StringLength(200, ErrorMessage = "近期不适症状长度不能超过{1}位")]
    public string BS_02 { get; set; } = null!;
    /// <summary>
    /// 手术史
    /// </summary>
    [Display(Name = "手术史")]
    [StringLength(200, ErrorMessage = "手术史长度不能超过{1}位")]
    public string BS_03 { get; set; } = null!;
    /// <summary>
    /// 外伤史
    /// </summary>
    [Display(Name = "外伤史")]
    [StringLength(200, ErrorMessage = "外伤史长度不能超过{1}位")]
    public string BS_04 { get; set; } = null!;
    /// <summary>
    /// 过敏史
    /// </summary>
    [Display(Name = "过敏史")]
    [StringLength(200, ErrorMessage = "过敏史长度不能超过{1}位")]
    public string BS_05 { get; set; } = null!;
    /// <summary>
    /// 传染病史
    /// </summary>
    [Display(Name = "传染病史")]
    [StringLength(200, ErrorMessage = "传染病史长度不能超过{1}位")]
    public string BS_06 { get; set; } = null!;
    /// <summary>
    /// 地方病
    /// </summary>
    [Display(Name = "地方病")]
    [StringLength(200, ErrorMessage = "地方病长度不能超过{1}位")]
    public string BS_07 { get; set; } = null!;
    /// <summary>
    /// 残疾
    /// </summary>
    [Display(Name = "残疾")]
    [StringLength(200, ErrorMessage = "残疾长度不能超过{1}位")]
    public string BS_08 { get; set; } = null!;
    /// <summary>
    /// 其他
    /// </summary>
    [Display(Name = "其他")]
    [StringLength(200, ErrorMessage = "其他长度不能超过{1}位")]
    public string BS_09 { get; set; } = null!;
    /// <summary>
    /// 检查情况
    /// </summary>
    [Display(Name = "检查情况")]
    public int BS_Situation { get; set; }
    /// <summary>
    /// 问诊医生
    /// </summary>
    [Display(Name = "问诊医生")]
    [StringLength(20, ErrorMessage = "问诊医生长度不能超过{1}位")]
    public string BS_Doctor { get; set; } = null!;
    /// <summary>
    /// 其他说明
    /// </summary>
    [Display(Name = "其他说明")]
    [StringLength(200, ErrorMessage = "其他说明长度不能超过{1}位")]
    public string BS_Description { get; set; } = null!;
    /// <summary>
    /// 眼外观
    /// </summary>
    [Display(Name = "眼外观")]
    public int? YK_01 { get; set; }
    /// <summary>
    /// 眼位
    /// </summary>
    [Display(Name = "眼位")]
    public int? YK_02 { get; set; }
    /// <summary>
    /// 色觉
    /// </summary>
    [Display(Name = "色觉")]
    public int? YK_03 { get; set; }
    /// <summary>
    /// 沙眼
    /// </summary>
    [Display(Name = "沙眼")]
    public int? YK_51 { get; set; }
    /// <summary>
    /// 结膜炎
    /// </summary>
    [Display(Name = "结膜炎")]
    public int? YK_52 { get; set; }
    /// <summary>
    /// 其他
    /// </summary>
    [Display(Name = "其他")]
    [StringLength(200, ErrorMessage = "其他长度不能超过{1}位")]
    public string YK_53 { get; set; } = null!;
    /// <summary>
    /// 异常视觉行为
    /// </summary>
    [Display(Name = "异常视觉行为")]
    public int? YK_54 { get; set; }
    /// <summary>
    /// 检查情况
    /// </summary>
    [Display(Name = "检查情况")]
    public int YK_Situation { get; set; }
    /// <summary>
    /// 体检医生
    /// </summary>
    [Display(Name = "体检医生")]
    [StringLength(20, ErrorMessage = "体检医生长度不能超过{1}位")]
    public string YK_Doctor { get; set; } = null!;
    /// <summary>
    /// 其他说明
    /// </summary>
    [Display(Name = "其他说明")]
    [StringLength(200, ErrorMessage = "其他说明长度不能超过{1}位")]
    public string YK_Description { get; set; } = null!;
    /// <summary>
    /// 戴镜类型
    /// </summary>
    [Display(Name = "戴镜类型")]
    public int? SL_01 { get; set; }
    /// <summary>
    /// 夜戴角膜塑形镜-右眼
    /// </summary>
    [Display(Name = "夜戴角膜塑形镜-右眼")]
    public decimal? SL_02_R { get; set; }
    /// <summary>
    /// 夜戴角膜塑形镜-左眼
    /// </summary>
    [Display(Name = "夜戴角膜塑形镜-左眼")]
    public decimal? SL_02_L { get; set; }
    /// <summary>
    /// 裸眼视力-右眼
    /// </summary>
    [Display(Name = "裸眼视力-右眼")]
    public decimal? SL_03_R { get; set; }
    /// <summary>
    /// 裸眼视力-左眼
    /// </summary>
    [Display(Name = "裸眼视力-左眼")]
    public decimal? SL_03_L { get; set; }
    /// <summary>
    /// 戴镜视力-右眼
    /// </summary>
    [Display(Name = "戴镜视力-右眼")]
    public decimal? SL_04_R { get; set; }
    /// <summary>
    /// 戴镜视力-左眼
    /// </summary>
    [Display(Name = "戴镜视力-左眼")]
    public decimal? SL_04_L { get; set; }
    /// <summary>
    /// 检查情况
    /// </summary>
    [Display(Name = "检查情况")]
    public int SL_Situation { get; set; }
    /// <summary>
    /// 体检医生
    /// </summary>
    [Display(Name = "体检医生")]
    [StringLength(20, ErrorMessage = "体检医生长度不能超过{1}位")]
    public string SL_Doctor { get; set; } = null!;
    /// <summary>
    /// 其他说明
    /// </summary>
    [Display(Name = "其他说明")]
    [StringLength(200, ErrorMessage = "其他说明长度不能超过{1}位")]
    public string SL_Description { get; set; } = null!;
    /// <summary>
    /// 右眼球镜
    /// </summary>
    [Display(Name = "右眼球镜")]
    public decimal? QG_01_R { get; set; }
    /// <summary>
    /// 左眼球镜
    /// </summary>
    [Display(Name = "左眼球镜")]
    public decimal? QG_01_L { get; set; }
    /// <summary>
    /// 右眼柱镜
    /// </summary>
    [Display(Name = "右眼柱镜")]
    public decimal? QG_02_R { get; set; }
    /// <summary>
    /// 左眼柱镜
    /// </summary>
    [Display(Name = "左眼柱镜")]
    public decimal? QG_02_L { get; set; }
    /// <summary>
    /// 右眼轴位
    /// </summary>
    [Display(Name = "右眼轴位")]
    public int? QG_03_R { get; set; }
    /// <summary>
    /// 左眼轴位
    /// </summary>
    [Display(Name = "左眼轴位")]
    public int? QG_03_L { get; set; }
    /// <summary>
    /// 右眼等效球镜
    /// </summary>
    [Display(Name = "右眼等效球镜")]
    public decimal? QG_04_R { get; set; }
    /// <summary>
    /// 左眼等效球镜
    /// </summary>
    [Display(Name = "左眼等效球镜")]
    public decimal? QG_04_L { get; set; }
    /// <summary>
    /// 瞳距
    /// </summary>
    [Display(Name = "瞳距")]
    public int? QG_51 { get; set; }
    /// <summary>
    /// 调节幅度__右眼
    /// </summary>
    public decimal? QG_52_R { get; set; }
    /// <summary>
    /// 调节幅度__左眼
    /// </summary>
    public decimal? QG_52_L { get; set; }
    /// <summary>
    /// 调节滞后__右眼
    /// </summary>
    public decimal? QG_53_R { get; set; }
    /// <summary>
    /// 调节滞后__左眼
    /// </summary>
    public decimal? QG_53_L { get; set; }
    /// <summary>
    /// 检查情况
    /// </summary>
    [Display(Name = "检查情况")]
    public int QG_Situation { get; set; }
    /// <summary>
    /// 体检医生
    /// </summary>
    [Display(Name = "体检医生")]
    [StringLength(20, ErrorMessage = "体检医生长度不能超过{1}位")]
    public string QG_Doctor { get; set; } = null!;
    /// <summary>
    /// 其他说明
    /// </summary>
    [Display(Name = "其他说明")]
    [StringLength(200, ErrorMessage = "其他说明长度不能超过{1}位")]
    public string QG_Description { get; set; } = null!;
    /// <summary>
    /// 肺活量
    /// </summary>
    [Display(Name = "肺活量")]
    public int? FH_01 { get; set; }
    /// <summary>
    /// 检查情况
    /// </summary>
    [Display(Name = "检查情况")]
    public int FH_Situation { get; set; }
    /// <summary>
    /// 体检医生
    /// </summary>
    [Display(Name = "体检医生")]
    [StringLength(20, ErrorMessage = "体检医生长度不能超过{1}位")]
    public string FH_Doctor { get; set; } = null!;
    /// <summary>
    /// 其他说明
    /// </summary>
    [Display(Name = "其他说明")]
    [StringLength(200, ErrorMessage = "其他说明长度不能超过{1}位")]
    public string FH_Description { get; set; } = null!;
    /// <summary>
    /// 诊断结果
    /// </summary>
    [Display(Name = "诊断结果")]
    public int? XG_01 { get; set; }
    /// <summary>
    /// 检查描述
    /// </summary>
    [Display(Name = "检查描述")]
    [StringLength(500, ErrorMessage = "检查描述长度不能超过{1}位")]
    public string XG_02 { get; set; } = null!;
    /// <summary>
    /// 检查情况
    /// </summary>
    [Display(Name = "检查情况")]
    public int XG_Situation { get; set; }
    /// <summary>
    /// 体检医生
    /// </summary>
    [Display(Name = "体检医生")]
    [StringLength(20, ErrorMessage = "体检医生长度不能超过{1}位")]
    public string XG_Doctor { get; set; } = null!;
    /// <summary>
    /// 其他说明
    /// </summary>
    [Display(Name = "其他说明")]
    [StringLength(200, ErrorMessage = "其他说明长度不能超过{1}位")]
    public string XG_Description { get; set; } = null!;
    /// <summary>
    /// 诊断结果
    /// </summary>
    [Display(Name = "诊断结果")]
    public int? XD_01 { get; set; }
    /// <summary>
    /// 诊断提示
    /// </summary>
    [Display(Name = "诊断提示")]
    [StringLength(500, ErrorMessage = "诊断提示长度不能超过{1}位")]
    public string XD_02 { get; set; } = null!;
    /// <summary>
    /// 检查情况
    /// </summary>
    [Display(Name = "检查情况")]
    public int XD_Situation { get; set; }
    /// <summary>
    /// 体检医生
    /// </summary>
    [Display(Name = "体检医生")]
    [StringLength(20, ErrorMessage = "体检医生长度不能超过{1}位")]
    public string XD_Doctor { get; set; } = null!;
    /// <summary>
    /// 其他说明
    /// </summary>
    [Display(Name = "其他说明")]
    [StringLength(200, ErrorMessage = "其他说明长度不能超过{1}位")]
    public string XD_Description { get; set; } = null!;
    /// <summary>
    /// 一般检查
    /// </summary>
    [Display(Name = "一般检查")]
    public string JZ_01 { get; set; } = null!;
    /// <summary>
    /// 前屈试验
    /// </summary>
    [Display(Name = "前屈试验")]
    public string JZ_42 { get; set; } = null!;
    /// <summary>
    /// 胸段
    /// </summary>
    [Display(Name = "胸段")]
    public int? JZ_02 { get; set; }
    /// <summary>
    /// 躯干旋转角度
    /// </summary>
    [Display(Name = "躯干旋转角度")]
    public int? JZ_03 { get; set; }
    /// <summary>
    /// 腰胸段
    /// </summary>
    [Display(Name = "腰胸段")]
    public int? JZ_04 { get; set; }
    /// <summary>
    /// 躯干旋转角度（ATR）
    /// </summary>
    [Display(Name = "躯干旋转角度（ATR）")]
    public int? JZ_05 { get; set; }
    /// <summary>
    /// 胸段
    /// </summary>
    [Display(Name = "胸段")]
    public int? JZ_06 { get; set; }
    /// <summary>
    /// 躯干旋转角度（ATR）
    /// </summary>
    [Display(Name = "躯干旋转角度（ATR）")]
    public int? JZ_07 { get; set; }
    /// <summary>
    /// 是否进行脊柱运动试验
    /// </summary>
    [Display(Name = "是否进行脊柱运动试验")]
    public int? JZ_08 { get; set; }
    /// <summary>
    /// 胸段（ATR）
    /// </summary>
    [Display(Name = "胸段（ATR）")]
    public int? JZ_09 { get; set; }
    /// <summary>
    /// 腰胸段（ATR）
    /// </summary>
    [Display(Name = "腰胸段（ATR）")]
    public int? JZ_10 { get; set; }
    /// <summary>
    /// 腰段（ATR）
    /// </summary>
    [Display(Name = "腰段（ATR）")]
    public int? JZ_11 { get; set; }
    /// <summary>
    /// 一般检查
    /// </summary>
    [Display(Name = "一般检查")]
    public int? JZ_21 { get; set; }
    /// <summary>
    /// 俯卧试验
    /// </summary>
    [Display(Name = "俯卧试验")]
    public int? JZ_22 { get; set; }
    /// <summary>
    /// 脊柱病史
    /// </summary>
    [Display(Name = "脊柱病史")]
    public string JZ_31 { get; set; } = null!;
    /// <summary>
    /// 是否正常
    /// </summary>
    [Display(Name = "是否正常")]
    public int? JZ_41_01 { get; set; }
    /// <summary>
    /// 姿态不良
    /// </summary>
    [Display(Name = "姿态不良")]
    public int? JZ_41_02 { get; set; }
    /// <summary>
    /// 脊柱侧弯
    /// </summary>
    [Display(Name = "脊柱侧弯")]
    public int? JZ_41_03 { get; set; }
    /// <summary>
    /// 脊柱前凸异常
    /// </summary>
    [Display(Name = "脊柱前凸异常")]
    public int? JZ_41_04 { get; set; }
    /// <summary>
    /// 脊柱后凸异常
    /// </summary>
    [Display(Name = "脊柱后凸异常")]
    public int? JZ_41_05 { get; set; }
    /// <summary>
    /// 检查情况
    /// </summary>
    [Display(Name = "检查情况")]
    public int JZ_Situation { get; set; }
    /// <summary>
    /// 体检医生
    /// </summary>
    [Display(Name = "体检医生")]
    [StringLength(20, ErrorMessage = "体检医生长度不能超过{1}位")]
    public string JZ_Doctor { get; set; } = null!;
    /// <summary>
    /// 其他说明
    /// </summary>
    [Display(Name = "其他说明")]
    [StringLength(200, ErrorMessage = "其他说明长度不能超过{1}位")]
    public string JZ_Description { get; set; } = null!;
    /// <summary>
    /// 体检类型
    /// </summary>
    [Display(Name = "体检类型")]
    public int? PEType { get; set; }
    /// <summary>
    /// 体检类别
    /// </summary>
    [Display(Name = "体检类别")]
    public Guid? PECategory { get; set; }
    /// <summary>
    /// 体检轮次
    /// </summary>
    [Display(Name = "体检轮次")]
    public int? Round { get; set; }
    /// <summary>
    /// 出生日期
    /// </summary>
    [Display(Name = "出生日期")]
    public DateTime? DateOfBirth { get; set; }
    /// <summary>
    /// 年龄
    /// </summary>
    [Display(Name = "年龄")]
    public int? Age { get; set; }
    /// <summary>
    /// 性别
    /// </summary>
    [Display(Name = "性别")]
    public int? Gender { get; set; }
    /// <summary>
    /// 民族
    /// </summary>
    [Display(Name = "民族")]
    public string EthnicGroup { get; set; } = null!;
    /// <summary>
    /// 学段
    /// </summary>
    [Display(Name = "学段")]
    public int? Stage { get; set; }
    /// <summary>
    /// 专业
    /// </summary>
    [Display(Name = "专业")]
    public string Major { get; set; } = null!;
    /// <summary>
    /// 班级
    /// </summary>
    [Display(Name = "班级")]
    public int? Class { get; set; }
    /// <summary>
    /// 寄宿
    /// </summary>
    [Display(Name = "寄宿")]
    public bool? IsBoarding { get; set; }
    /// <summary>
    /// 体检时间
    /// </summary>
    [Display(Name = "体检时间")]
    public DateTime? PEDate { get; set; }

    /// <summary>
    /// 【扩展】体检情况
    /// </summary>
    public int? Ex_Situation { get; set; }

    /// <summary>
    /// 【扩展】 年级/专业/班级
    /// </summary>
    public string Ex_GradeMajorClass
    {
        // Computed fresh on every read and never cached, so it always reflects the current Grade,
        // Major and Class. Reading it in a render loop repeats the dictionary lookup each time.
        get
        {
            // Grade holds a dictionary code, not a display name. The lookup under "GEN" / "年级"
            // turns that code into the label shown first. Grade defaults to an empty string, so a
            // record with no grade set still goes through this lookup.
            var gradeName = DictHelper.ToDictName(Grade, "GEN", "年级");

            // The label is built left to right as grade, then optional major, then class. Segments
            // are joined with " / ", with a space on each side.
            var result = gradeName;
            // Major is declared non-nullable but initialised with null!, so it can really be null.
            // IsNullOrEmpty covers both null and "" and drops the whole major segment with its
            // separator. Example: grade "X", Major null, Class 3 gives "X / 3班" rather than "X /
            // / 3班".
            if (!string.IsNullOrEmpty(Major))
            {
                // A Major holding only whitespace passes the check above and is still appended.
                // That would give a segment that looks blank between two separators.
                result = $"{result} / {Major}";
            }
            // The class segment, like the major segment, is appended only when set. Example:
            // grade "X", Major "机电", Class 3 gives "X / 机电 / 3班". The same with Class null
            // gives "X / 机电".
            if (Class.HasValue)
            {
                result = $"{result} / {Class}班";
            }
            // The result is never null, since interpolation always produces a string. Callers can
            // bind it directly without a null check.
            return result;
        }
    }

    /// <summary>
    /// 最近一次体检，包含各项明细
    /// </summary>
    public Spe_PE? Ex_PE_Last { get; set; }
    /// <summary>
    /// 【扩展_复查】知情信息
    /// </summary>
    public PE_Informed? Ex_PE_Informed { get; set; }
    /// <summary>
    /// 【扩展】筛查附加
    /// </summary>
    public Spe_PE_Ext Spe_PE_Ext { get; set; } = new();

    /// <summary>
    /// 体检状态
    /// </summary>
    [Display(Name = "体检状态")]
    public int Status { get; set; } = 1;
    /// <summary>
    /// 体检年度
    /// </summary>
    [Display(Name = "体检年度")]
    public int? Year { get; set; } = DateTime.Now.Year;
    /// <summary>
    /// 体检编号
    /// </summary>
    [Display(Name = "体检编号")]
    public string Code { get; set; } = "";
    /// <summary>
    /// 证件类型
    /// </summary>
    [Display(Name = "证件类型")]
    public string IDType { get; set; } = "1";
    /// <summary>
    /// 证件号码
    /// </summary>
    [Display(Name = "证件号码")]
    public string IDNumber { get; set; } = "";
    /// <summary>
    /// 学生姓名
    /// </summary>
    [Display(Name = "学生姓名")]
    public string Name { get; set; } = "";
    /// <summary>
    /// 所属学校
    /// </summary>
    [Display(Name = "所属学校")]
    public string School { get; set; } = "";
    /// <summary>
    /// 年级字典
    /// </summary>
    [Display(Name = "年级")]
    public string Grade { get; set; } = "";
    /// <summary>
    /// 体检机构
    /// </summary>
    [Display(Name = "体检机构")]
    public string Medical { get; set; } = "";
    /// <summary>
    /// 【扩展】体检编号拆分
    /// </summary>
    public string Ex_PYName { get; set; } = "";

    /// <summary>
    /// 岗位列表
    /// </summary>
    public List<PESpecialty> Ex_PESpecialtys { get; set; } = [];
}
