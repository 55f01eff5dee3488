/*
 * Status stored on login-provider records; Normal, value 0, is its only member.
 */
namespace QuaviNia.XTime.Site.Enum.User;

public enum LoginProviderStatus
{
    Normal
}
