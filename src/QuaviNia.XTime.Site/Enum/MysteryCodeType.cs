/*
 * Mystery code kind; lookups filter on User, its only member.
 */
namespace QuaviNia.XTime.Site.Enum.MysteryCode;

public enum MysteryCodeType
{
    User
}
