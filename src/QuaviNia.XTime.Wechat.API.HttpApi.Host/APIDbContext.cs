/*
 * EF Core context for the site entities plus the ABP Identity tables; the host registers it as the
 * base DbContext and creates it at startup.
 */
using Microsoft.EntityFrameworkCore;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.Common;
using QuaviNia.XTime.Site.User;
using Volo.Abp.Identity;

namespace QuaviNia.XTime.Wechat.API;

public class APIDbContext : DbContext
{
    public APIDbContext(DbContextOptions<APIDbContext> options) : base(options)
    {
    }

    protected override void OnModelCreating(ModelBuilder builder)
    {
        base.OnModelCreating(builder);
        builder.ConfigureIdentity();
        // Owned type, so Config's two fields become columns of the ApplicationClients table.
        builder.Entity<ApplicationClients>().OwnsOne(s => s.Config);
        // Unique index that makes a duplicate code fail at save, backing the collision loop in
        // MysteryCodesAdminAppService.
        builder.Entity<MysteryCodes>().HasIndex(s => s.Code).IsUnique();
        builder.Entity<UserLoginProviders>();
        builder.Entity<UserRelationships>();
    }
}
