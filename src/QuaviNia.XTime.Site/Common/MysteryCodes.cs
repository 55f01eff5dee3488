/*
 * Defines a code record tied to one user, with a type and an expiry time, along with its
 * Guid-keyed repository contract and EF Core implementation. Every property has a protected
 * setter, so outside code can only set values through the public constructor. The protected
 * parameterless constructor lets EF Core create instances when it loads rows.
 */
using System;
using Microsoft.EntityFrameworkCore;
using QuaviNia.XTime.Site.Enum.MysteryCode;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Site.Common;

public class MysteryCodes : Entity<Guid>
{
    protected MysteryCodes()
    {
    }

    public MysteryCodes(Guid id, string code, MysteryCodeType type, Guid userId, DateTime expirationDate) : base(id)
    {
        Code = code;
        Type = type;
        UserId = userId;
        ExpirationDate = expirationDate;
    }

    /// <summary>
    /// default! only silences the nullable warning: the value is null until the constructor or EF
    /// Core assigns it.
    /// </summary>
    public string Code { get; protected set; } = default!;

    public MysteryCodeType Type { get; protected set; }

    public Guid UserId { get; protected set; }

    public DateTime ExpirationDate { get; protected set; }
}

public interface IMysteryCodesRepository : IRepository<MysteryCodes, Guid>
{
}

public class MysteryCodesRepository : EfCoreRepository<DbContext, MysteryCodes, Guid>, IMysteryCodesRepository
{
    public MysteryCodesRepository(IDbContextProvider<DbContext> dbContextProvider) : base(dbContextProvider)
    {
    }
}
