/*
 * Admin contract for fetching one application client by ID; the nullable result covers an ID with
 * no row.
 */
using System;
using System.Threading.Tasks;
using QuaviNia.XTime.Site.Application.Admin.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Site.Application;

public interface IApplicationClientsAdminAppService : IApplicationService
{
    Task<ApplicationClientsDto?> GetAsync(Guid id);
}
