/*
 * Status stored on user relationship records; Normal, value 0, is its only member.
 */
namespace QuaviNia.XTime.Site.Enum.User;

public enum UserRelationshipStatus
{
    Normal
}
