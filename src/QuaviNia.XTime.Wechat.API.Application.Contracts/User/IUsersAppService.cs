/*
 * Contract fetching user info by openId; returning IActionResult lets the implementation choose
 * the HTTP status and body.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using QuaviNia.XTime.Wechat.API.User.App.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Wechat.API.User;

public interface IUsersAppService : IApplicationService
{
    Task<IActionResult> GetUserInfoByOpenId(GetUserInfoByOpenIdRequestDto input);
}
