namespace sysaRen.Mobile.Class.Enum
{
    /// <summary>
    /// 提交类型：1 主表
    /// </summary>
    public enum PostTypeEum
    {
        更新登记 = 1
    }
}
