/*
 * Source of a switch case's style value: a requisite or a constant.
 */
using System;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.CalculatableStyles.SwitchCase
{
   public enum CaseStyleValueType
   {
      Requisite,
      Constant
   }
}
