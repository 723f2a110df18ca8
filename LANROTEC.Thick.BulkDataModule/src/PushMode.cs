namespace LANROTEC.Thick.BulkDataModule
{
    /// <summary>
    /// Chooses between a one-time fetch and a fetch followed by pushed updates.
    /// </summary>
    public enum PushMode
    {
        /// <summary>
        /// 获取并推送
        /// </summary>
        GetAndPush = 0,
        /// <summary>
        /// 获取一次
        /// </summary>
        Get = 1,
    }
}
