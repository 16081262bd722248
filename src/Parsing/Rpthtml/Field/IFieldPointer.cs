/*
 * Points to a model field by name, with an optional property type, an array flag and an ordered
 * modifier list that AddModifier extends.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Requisites.Utils;
using System;
using System.Collections.Generic;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field
{
   public interface IFieldPointer: ICloneable
   {
      string Name { get; }

      PropertyType? Type { get; }

      bool IsArray { get; }

      IReadOnlyList<IFieldModifier> Modifiers { get; }



      void AddModifier (IFieldModifier modifier);

      /// <summary>
      /// Builds a name from the variables already declared; StrictEqual and BondEqual are two
      /// separate equality tests.
      /// </summary>
      string BuildUniqueName (IParseVariable[] declared);

      bool StrictEqual (IFieldPointer field);

      bool BondEqual (IFieldPointer field);
   }
}
