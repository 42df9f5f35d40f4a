namespace FISCA
{
    /// <summary>
    /// 服務的相關資料
    /// </summary>
    public class ServiceInfo
    {
        internal ServiceInfo(string name, object instance)
        {
            Name = name;
            Instance = instance;
        }

        /// <summary>
        /// 取得服務的名稱。
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 取得服務的執行實體。
        /// </summary>
        public object Instance { get; private set; }
    }
}
