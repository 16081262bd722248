/*
 * Holds the target time zone for SetDateTimezonesVisitor, falling back to the machine's local zone
 * when none is given.
 */
using System;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Utils;

namespace Briraria.Platform.PrintService.Render.Data.Model.Builder;

public class SetDateTimezonesVisitorState : KeyedEntityVisitorStateBase
{
    public TimeZoneInfo TimeZone { get; init; }

    public SetDateTimezonesVisitorState(DataTreeComponent field, TimeZoneInfo timeZone = null) : base(field)
    {
        TimeZone = timeZone ?? TimeZoneInfo.Local;
    }
}
