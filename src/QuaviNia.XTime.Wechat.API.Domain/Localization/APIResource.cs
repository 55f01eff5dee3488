/*
 * An empty class with no members that serves only as a type.
 */
namespace QuaviNia.XTime.Wechat.API.Localization;

public class APIResource
{
}
