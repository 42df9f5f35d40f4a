namespace FISCA.Internal
{
    /// <summary>
    /// UDS 安裝工具: sends one service definition file to the server through the admin contract of
    /// the default data source, as UDTInstaller does for table definitions.
    /// </summary>
    internal class UDSInstaller : UDTInstaller
    {
        public UDSInstaller()
            : base("UDS", "UDSService.DDL.SetServices", "UDS 定義 (*.xml)|*.xml")
        {
        }
    }
}
