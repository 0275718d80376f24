using System.Collections.Generic;
using System.Linq;
using SCADA.Comm;

namespace SCADA.Drive
{
    /// <summary>
    /// 一次读取的连续地址块
    /// </summary>
    public class ListenPackage
    {
        public RegArea RegArea { get; set; }

        public int StartAddress { get; set; }

        public int Count { get; set; }

        public List<RegInfo> Regs { get; } = new List<RegInfo>();
    }

    /// <summary>
    /// A read (WriteValues null) or a write of Count addresses from StartAddress in one area. A
    /// protocol keeps the frame it builds in Bytes, so a cached command is built once.
    /// </summary>
    public class BaseCmd
    {
        public RegArea RegArea { get; set; }

        public int StartAddress { get; set; }

        public int Count { get; set; }

        public int[] WriteValues { get; set; }

        public List<byte> Bytes { get; set; }
    }

    /// <summary>
    /// A device reply; Decoding fills Values (address in the area to value) or throws when the
    /// reply does not answer the command.
    /// </summary>
    public abstract class BaseMessage
    {
        protected BaseMessage(BaseProtocol protocol, RegArea regArea)
        {
            Protocol = protocol;
            RegArea = regArea;
        }

        public BaseProtocol Protocol { get; }

        public RegArea RegArea { get; }

        public Dictionary<int, int> Values { get; } = new Dictionary<int, int>();

        public abstract void Decoding(List<byte> responseMsg);
    }

    /// <summary>
    /// A polled device protocol. The listened registers are packed per area into blocks of
    /// consecutive addresses (at most OnceReadCnt, else 100, wide); each scan sends one command per
    /// block through SendCmd and puts the decoded values into the registers.
    /// </summary>
    public abstract class BaseProtocol : BaseDevice
    {
        private const int DefaultOnceReadCnt = 100;

        protected BaseProtocol(IComm comm, int address)
        {
            Comm = comm;
            DeviceAddress = address;
        }

        /// <summary>
        /// 当前扫描的地址块
        /// </summary>
        protected List<ListenPackage> ListenPackages { get; private set; }

        protected abstract BaseMessage SendCmd(BaseCmd cmd);

        public override RegArea GetRegArea(string regName)
        {
            var areaName = AreaParse(regName.ToUpper());
            return RegAreas.FirstOrDefault(t => t.AreaName == areaName);
        }

        public override bool OnBeforeScan(List<string> regNames)
        {
            base.OnBeforeScan(regNames);
            PackageIsChanged = true;
            return true;
        }

        protected override List<ListenPackage> GetRegsRange(Dictionary<string, RegInfo> regs)
        {
            ListenPackages = Packing(regs.Values);
            return ListenPackages;
        }

        private static List<ListenPackage> Packing(IEnumerable<RegInfo> regs)
        {
            var packages = new List<ListenPackage>();
            foreach (var area in regs.Where(t => t.RegArea != null).GroupBy(t => t.RegArea))
            {
                int onceReadCnt = area.Key.OnceReadCnt > 0 ? area.Key.OnceReadCnt : DefaultOnceReadCnt;
                ListenPackage package = null;
                foreach (var reg in area.OrderBy(t => t.Address))
                {
                    if (package == null || reg.Address >= package.StartAddress + onceReadCnt)
                    {
                        package = new ListenPackage { RegArea = area.Key, StartAddress = reg.Address };
                        packages.Add(package);
                    }
                    package.Count = reg.Address - package.StartAddress + 1;
                    package.Regs.Add(reg);
                }
            }
            return packages;
        }

        protected override bool OnScan()
        {
            var packages = ListenPackages ?? GetRegsRange(ListenReg.Where(t => t.Key == t.Value.RegName).ToDictionary(t => t.Key, t => t.Value));
            return ReadPackages(packages);
        }

        /// <summary>
        /// Reads every block; the first failure counts in ReadNGCnt and ends the read with false.
        /// </summary>
        private bool ReadPackages(List<ListenPackage> packages)
        {
            foreach (var package in packages)
            {
                var cmd = CmdBuffer.GetOrAdd($"{package.RegArea.AreaName}:{package.StartAddress}:{package.Count}",
                    _ => new BaseCmd { RegArea = package.RegArea, StartAddress = package.StartAddress, Count = package.Count });
                var message = SendCmd(cmd);
                if (message == null)
                {
                    ReadNGCnt = System.Math.Max(ReadNGCnt, 0) + 1;
                    return false;
                }
                foreach (var reg in package.Regs)
                {
                    if (message.Values.TryGetValue(reg.Address, out int value))
                    {
                        reg.Value = value;
                    }
                }
            }
            ReadCount += 1;
            ReadNGCnt = 0;
            return true;
        }

        /// <summary>
        /// 读取一个地址范围,如 "SR0~10"; null when the device does not answer.
        /// </summary>
        public virtual Dictionary<string, RegInfo> ReadNReg(string regNameRange)
        {
            var regs = GetRegisters(regNameRange);
            if (regs == null || regs.Count == 0)
            {
                return null;
            }
            return ReadPackages(Packing(regs.Values)) ? regs : null;
        }

        /// <summary>
        /// 从 regName 开始读取 length 个地址
        /// </summary>
        public override Dictionary<string, RegInfo> ReadNReg(string regName, int length = 1)
        {
            var regArea = GetRegArea(regName);
            if (length <= 1 || regArea == null)
            {
                return ReadNReg(regName);
            }
            var regRange = GetRegRange(regName, regArea.AddressType);
            return ReadNReg(regName + "~" + TagExtersion.IntToAddr(regRange.Min + length - 1, regArea));
        }
    }
}
