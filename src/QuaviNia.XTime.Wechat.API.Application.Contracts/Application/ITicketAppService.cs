/*
 * Contract returning a WeChat ticket cache item for a client named by ID rather than by
 * credentials.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using QuaviNia.XTime.Wechat.API.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Wechat.API.Application;

public interface ITicketAppService : IApplicationService
{
    Task<WechatTicketCacheItem> GetTicketAsync(Guid applicationClientId, CancellationToken cancellationToken = default);
}
