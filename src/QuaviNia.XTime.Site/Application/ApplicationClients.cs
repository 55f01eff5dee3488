/*
 * Stores one application client's app ID, secret, optional AES key and callback token, plus an
 * optional config that APIDbContext maps as an owned type.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Site.Application;

public class ApplicationClients : Entity<Guid>
{
    /// <summary>
    /// Left for EF Core to materialize rows; application code uses the constructor that takes an
    /// ID.
    /// </summary>
    protected ApplicationClients()
    {
    }

    public ApplicationClients(Guid id) : base(id)
    {
    }

    public string AppId { get; set; } = default!;

    public string AppSecret { get; set; } = default!;

    public string? AESKey { get; set; }

    public string? CallBackToken { get; set; }

    public ApplicationClientsConfig? Config { get; set; }
}

public class ApplicationClientsConfig
{
    public string PlatformAppId { get; set; } = default!;

    public string PlatformAppSecret { get; set; } = default!;
}
