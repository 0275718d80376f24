namespace HMIServer.Models.LocalTopics
{
    /// <summary>
    /// 本地主题
    /// </summary>
    public class LocalTopic
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
