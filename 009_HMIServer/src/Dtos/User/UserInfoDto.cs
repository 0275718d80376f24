/*
 * Carries a user's name, password, level and description.
 */
using HMIServer.Models.User;
using System.Text.Json.Serialization;

namespace HMIServer.Dtos.User
{
    public class UserInfoDto
    {
        public string UserName { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// The converter makes Level travel as its member name text instead of a number.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public UserLevel Level { get; set; }

        public string Description { get; set; }
    }
}
