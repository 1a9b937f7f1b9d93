namespace sysaRen.Mobile.Class.Expansion
{
    /// <summary>
    /// 症状：10 未见异常
    /// </summary>
    public enum EnumSymptom
    {
        未见异常 = 10
    }

    /// <summary>
    /// 提交状态，作为提交类型使用：1 主表
    /// </summary>
    public enum EnumSubmitStatus
    {
        已检 = 1
    }

    /// <summary>
    /// 检查情况：0 未检，10 正常
    /// </summary>
    public enum CheckSituation
    {
        未检 = 0,
        正常 = 10
    }

    /// <summary>
    /// 体检情况记录：miss 漏检（未检）
    /// </summary>
    public enum PE_Situation_Record
    {
        miss = 0
    }
}
