/*
 * Bundles a list of LocalTopic items with a string-to-string Names dictionary.
 */
using HMIServer.Models.LocalTopics;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace HMIServer.Dtos
{
    public class LocalTopicGroupDto
    {
        public Dictionary<string, string> Names { get; set; }
        public List<LocalTopic> LocalTopics { get; set; }
    }
}
