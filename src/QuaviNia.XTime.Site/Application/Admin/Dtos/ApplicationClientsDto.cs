/*
 * Carries an application client's credentials and optional platform config to admin callers;
 * SiteApplicationAutoMapperProfile fills both classes from the ApplicationClients entity and its
 * config by matching property names.
 */
using System;

namespace QuaviNia.XTime.Site.Application.Admin.Dtos;

public class ApplicationClientsDto
{
    public Guid Id { get; set; }

    public string AppId { get; set; } = default!;

    public string AppSecret { get; set; } = default!;

    public string AESKey { get; set; } = default!;

    public string CallBackToken { get; set; } = default!;

    public ApplicationClientsConfigDto? Config { get; set; }
}

public class ApplicationClientsConfigDto
{
    public string PlatformAppId { get; set; } = default!;

    public string PlatformAppSecret { get; set; } = default!;
}
