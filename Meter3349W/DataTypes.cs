namespace Meter3349W
{
    /// <summary>
    /// DisplayMsg 的消息类型：只有 Error 会弹出对话框。
    /// </summary>
    public enum MsgType
    {
        Info,
        Error
    }

    /// <summary>
    /// 扫描报告中的地址类型字节
    /// </summary>
    public enum GAP_AddrType
    {
        Public = 0,
        Static = 1,
        PrivateNonResolve = 2,
        PrivateResolve = 3
    }

    public enum DiscoverConnectStatus
    {
        Idle
    }

    /// <summary>
    /// One device found by a scan. These are properties because ScanWindow's GridView binds
    /// addrBDA and addrType.
    /// </summary>
    public class LinkSlave
    {
        public string addrBDA { get; set; }
        public GAP_AddrType addrType { get; set; }
        public byte[] slaveBDA { get; set; }
        public string bleName { get; set; }
    }

    /// <summary>
    /// 连接信息
    /// </summary>
    public class ConnectInfo
    {
        public ushort handle;
        public byte addrType;
        public string bDA;
    }

    /// <summary>
    /// One HCI event packet as ParseData hands it on.
    /// </summary>
    public class RxDataIn
    {
        public byte type;
        public ushort cmdOpcode;
        public ushort eventOpcode;
        public byte length;
        public byte[] data;
    }

    public class RxTxMgrData
    {
        public RxDataIn rxDataIn;
        public byte[] txDataOut;
    }
}
