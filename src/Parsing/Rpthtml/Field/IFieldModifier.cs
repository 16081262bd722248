/*
 * A cloneable, equatable modifier on a field, identified by a key and carrying untyped arguments.
 */
using System;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field
{
   public interface IFieldModifier : IEquatable<IFieldModifier>, ICloneable
   {
      string Key { get; }

      object Args { get; }
   }
}
