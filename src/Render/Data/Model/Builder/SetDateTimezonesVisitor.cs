/*
 * Rewrites an entity's date values into the state's time zone: each non-virtual Date child of the
 * state's field is read by name and replaced in place, using only the zone's base offset, without
 * daylight-saving rules.
 */
using System;
using System.Linq;
using Briraria.Platform.PrintService.Requisites.Utils;
using Briraria.Platform.PrintService.Utils;
using Briraria.Platform.Storage;

namespace Briraria.Platform.PrintService.Render.Data.Model.Builder;

public class SetDateTimezonesVisitor : IVisitor<IKeyedEntity, SetDateTimezonesVisitorState>
{
    public SetDateTimezonesVisitorState Visit(IKeyedEntity obj, SetDateTimezonesVisitorState state)
    {
        if (state is null || obj is null)
        {
            return state;
        }

        foreach (var cc in state.Field.ChildComponents
                     .Where(cc => cc.Type == PropertyType.Date && !cc.IsVirtual))
        {
            var value = obj[cc.Name];
            switch (value)
            {
                // Only UTC DateTimes move: UTC 12:00 with a +03:00 zone becomes 15:00 Local, which
                // later visits leave alone; a zero-offset zone leaves it UTC.
                case DateTime dt:
                {
                    if (dt.Kind == DateTimeKind.Utc && state.TimeZone.BaseUtcOffset != TimeSpan.Zero)
                    {
                        obj[cc.Name] = DateTime.SpecifyKind(dt.Add(state.TimeZone.BaseUtcOffset), DateTimeKind.Local);
                    }

                    break;
                }
                case DateTimeOffset dto:
                {
                    if (dto.Offset != state.TimeZone.BaseUtcOffset)
                    {
                        obj[cc.Name] = dto.ToOffset(state.TimeZone.BaseUtcOffset);
                    }

                    break;
                }
            }
        }

        return state;
    }
}
