/*
 * Response shape of the sample endpoint, holding a single integer value.
 */
namespace QuaviNia.XTime.Wechat.API.Samples;

public class SampleDto
{
    public int Value { get; set; }
}
