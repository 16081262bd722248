/*
 * A named parse variable bound to a field pointer and its source tag, with a settable getter
 * delegate for its value. It can deploy its getter set into a Razor syntax builder from a
 * position, and can be reset.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Parsing.Rpthtml.RazorSyntax;
using System;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var
{
   public interface IParseVariable: IEquatable<IParseVariable>
   {
      string Name { get; }

      IFieldPointer Field { get; }

      ITagParseInfo Source { get; }

      Func<object> Getter { get; set; }

      void DeployGetterSet (RazorSyntaxBuilder builder, int fromPosition);

      void Reset ();
   }
}
