/*
 * Exposes HTTP endpoints under api/User for listing, adding, deleting and replacing user records,
 * and for logging in. Each write endpoint loads the user list from UserService, changes it in
 * memory and saves the whole list back through SaveUserList, so records keep their list position
 * unless removed. Login checks a password against the stored entry, may write the list back, and
 * issues a token from UserService.TokenManager. AutoMapper converts between UserInfo models and
 * UserInfoDto objects. ApiExplorerSettings hides the user-management actions from API explorer
 * listings, while login stays listed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AutoMapper;
using HMIServer.Dtos.User;
using HMIServer.Helpers;
using HMIServer.Models;
using HMIServer.Models.User;
using HMIServer.Servers;
using Microsoft.AspNetCore.Mvc;

namespace HMIServer.Controllers
{
    /// <summary>
    /// User controller
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class UserController : ControllerBase
    {
        private readonly DirectoryProvider _directoryProvider;
        /// <summary>
        /// Reads and persists the user list for every endpoint here, and supplies password checks
        /// and tokens for login.
        /// </summary>
        private readonly UserService _userService;
        private readonly FileHelper _fileHelper;
        private readonly IMapper _mapper;


        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="mapper"></param>
        /// <param name="directoryProvider"></param>
        /// <param name="userService"></param>
        /// <param name="fileHelper"></param>
        public UserController(
            IMapper mapper,
            DirectoryProvider directoryProvider,
            UserService userService,
            FileHelper fileHelper)
        {
            _mapper = mapper;
            _directoryProvider = directoryProvider;
            _userService = userService;
            _fileHelper = fileHelper;
        }


        #region Users

        /// <summary>
        /// 获取用户list
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <returns></returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpGet("user-list")]
        public async Task<ActionResult<List<UserInfoDto>>> GetUserList(string userName)
        {
            // The userName argument goes straight to the service, and any filtering on it is done
            // there.
            var userList = await _userService.GetUserList(userName);
            return Ok(_mapper.Map<List<UserInfoDto>>(userList));
        }

        /// <summary>
        /// 新增用户info
        /// </summary>
        /// <param name="userInfoDto">要新增的用户</param>
        /// <returns></returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpPut("user")]
        public async Task<ActionResult<UserInfoDto>> AddUser([FromBody] UserInfoDto userInfoDto)
        {
            // Uses the same GetUserList("") call as DeleteUser, ModifyUser and Login before
            // searching for a name.
            var userInfoList = await _userService.GetUserList("");
            // Names are compared with string equality, which is case-sensitive, so "Admin" and
            // "admin" count as different users.
            var user = userInfoList.Find(o => o.UserName == userInfoDto.UserName);

            if (user != null)
            {
                return BadRequest($"用户 {userInfoDto.UserName} 已存在");
            }

            userInfoList.Add(_mapper.Map<UserInfo>(userInfoDto));
            await _userService.SaveUserList(userInfoList);
            return Ok(userInfoDto);
        }

        /// <summary>
        /// 删除user info
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpDelete("user")]
        public async Task<ActionResult<bool>> DeleteUser(string userName)
        {
            // Deleting an unknown name saves nothing but still answers Ok(true), so callers cannot
            // tell whether a record was removed.
            var userInfoList = await _userService.GetUserList("");
            var user = userInfoList.Find(o => o.UserName == userName);

            if (user != null)
            {
                userInfoList.Remove(user);
                await _userService.SaveUserList(userInfoList);
            }

            return Ok(true);
        }

        /// <summary>
        /// 修改user info
        /// </summary>
        /// <param name="userModifyDto"></param>
        /// <returns></returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpPost("user")]
        public async Task<ActionResult<bool>> ModifyUser([FromBody] UserModifyDto userModifyDto)
        {
            var userInfoList = await _userService.GetUserList("");
            var user = userInfoList.Find(o => o.UserName == userModifyDto.UserName);

            if (user != null)
            {
                // The index is taken before removal so the replacement lands in the same slot: for
                // [a, b, c], modifying b gives index 1, then [a, c], then [a, b', c].
                var index = userInfoList.IndexOf(user);
                userInfoList.Remove(user);
                // The replacement is inserted as given and is not checked against other entries'
                // names.
                userInfoList.Insert(index, userModifyDto.UserInfo);
                await _userService.SaveUserList(userInfoList);
            }

            return Ok(true);
        }

        #endregion

        /// <summary>
        /// 登录功能
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        [HttpPost("login")]
        public async Task<ActionResult<LoginDto>> Login(string userName, string password)
        {
            var userInfoList = await _userService.GetUserList("");
            var user = userInfoList.Find(o => o.UserName == userName);

            if (user == null)
            {
                return BadRequest("用户名不存在");
            }

            // Passes the stored value first and the supplied password second.
            if (!UserService.VerifyPassword(user.Password, password))
            {
                return BadRequest("密码错误");
            }

            // After a successful check, a stored password without UserService.PasswordHashPrefix
            // makes the loaded list be written back; entries already carrying the prefix cause no
            // save on login.
            if (user.Password != null && !user.Password.StartsWith(UserService.PasswordHashPrefix))
            {
                await _userService.SaveUserList(userInfoList);
            }

            // Only the token's Id is returned to the client, together with the mapped user record.
            var token = _userService.TokenManager.CreateToken(userName);
            return Ok(new LoginDto
            {
                Token = token.Id,
                User = _mapper.Map<UserInfoDto>(user)
            });
        }
    }
}
