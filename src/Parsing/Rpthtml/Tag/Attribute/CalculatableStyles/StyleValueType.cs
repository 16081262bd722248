/*
 * Source of a calculated style value: a requisite or a switch.
 */
using System;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.CalculatableStyles
{
   public enum StyleValueType
   {
      Requisite,
      Switch
   }
}
