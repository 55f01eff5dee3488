using System;
using QuaviNia.XTime.Site.Enum.MysteryCode;

namespace QuaviNia.XTime.Site.Common.Dtos;

public class MysteryCodesDto
{
    public Guid Id { get; set; }

    public string Code { get; set; } = default!;

    public MysteryCodeType Type { get; set; }

    public DateTime ExpirationDate { get; set; }
}

public class MysteryCodesConfigDto
{
}
