namespace JalmeRix.AutoUpdate
{
    /// <summary>
    /// 更新线程向界面投递结果的委托。
    /// </summary>
    public delegate void ExecUpdateHandler(string msg);
}
