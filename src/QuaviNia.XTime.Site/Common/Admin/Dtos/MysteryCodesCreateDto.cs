/*
 * Input and output of admin mystery-code creation: InsertAsync copies Type, UserId and
 * ExpirationDate into the new entity and returns its ID and generated Code.
 */
using System;
using System.Collections.Generic;
using QuaviNia.XTime.Site.Common.Dtos;
using QuaviNia.XTime.Site.Enum.MysteryCode;

namespace QuaviNia.XTime.Site.Common.Admin.Dtos;

public class MysteryCodesCreateDto
{
    public MysteryCodeType Type { get; set; }

    public Guid UserId { get; set; }

    public DateTime ExpirationDate { get; set; }

    public List<MysteryCodesConfigDto> Config { get; set; } = new();
}

public class MysteryCodesCreateResponseDto
{
    public Guid Id { get; set; }

    public string Code { get; set; } = default!;
}
