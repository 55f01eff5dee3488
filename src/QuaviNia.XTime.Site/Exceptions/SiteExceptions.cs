/*
 * ABP UserFriendlyException types whose messages wrap the given name in fixed Chinese text, so
 * clients receive them as user errors; DataNotExistsErrorException("inviter") reads
 * "inviter数据不存在", meaning the data does not exist.
 */
using Volo.Abp;

namespace QuaviNia.XTime.Site.Exceptions;

public class DataNotExistsErrorException : UserFriendlyException
{
    public DataNotExistsErrorException(string name) : base($"{name}数据不存在")
    {
    }
}

public class ParameterValueErrorException : UserFriendlyException
{
    public ParameterValueErrorException(string name) : base($"{name}参数值错误")
    {
    }
}

public class AddErrorException : UserFriendlyException
{
    public AddErrorException(string name) : base($"{name}添加失败")
    {
    }
}

public class SystemErrorException : UserFriendlyException
{
    public SystemErrorException(string message) : base($"系统错误：{message}")
    {
    }
}
