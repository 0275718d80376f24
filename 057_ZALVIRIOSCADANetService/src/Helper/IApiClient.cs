using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Message;
using ZALVIRIO.SCADA.Common.PublishSubscribe;

namespace ZALVIRIO.SCADA.NetService.Helper
{
    /// <summary>
    /// 远程工程的数据接口
    /// </summary>
    public interface IApiClient : IDisposable
    {
        /// <summary>
        /// True when the remote answers.
        /// </summary>
        bool IsConnection();

        bool Connect();

        /// <summary>
        /// The id of the new subscription; zero or less when it failed.
        /// </summary>
        int Subscribe(SubSetting setting);

        bool UnSubscribe(int id);

        /// <summary>
        /// The changes since the last call; null when the remote did not answer.
        /// </summary>
        SubscribedMessage GetSubscribedMessage(int id);

        /// <summary>
        /// The remote's current alarms as JSON; empty when it has none.
        /// </summary>
        string ReadInitAlarms();

        /// <summary>
        /// Writes the values to the remote tags of those full names; true when every one was written.
        /// </summary>
        bool WriteValues(List<ValueMsg> values);
    }
}
