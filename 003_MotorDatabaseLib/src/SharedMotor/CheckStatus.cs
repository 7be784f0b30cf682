namespace MotorDatabaseLib.SharedMotor
{
    /// <summary>
    /// ByteMeta 选项 (Items.Item3) 的选中状态
    /// </summary>
    public enum CheckStatus
    {
        CHECKED,
        NONE,
    }

}
