/*
 * Carries a user's mystery code; the config class has no members.
 */
namespace QuaviNia.XTime.Site.Common.Dtos;

public class MysteryCodesDto
{
    public string Code { get; set; } = default!;
}

public class MysteryCodesConfigDto
{
}
