/*
 * Handles the Length method modifier: at render time it counts the elements of an enumerable
 * value, at parse time it appends a null-conditional Count() call, and it reports an Int model
 * property only when it is the last modifier. Invokable is false, so FieldCallManager never
 * registers it under a key and both invoke methods throw NotSupportedException.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Requisites.Utils;
using Briraria.Platform.Storage;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Method
{
    /// <summary>
    /// Процессор использования метода Length (Count()).
    /// </summary>
    public class LengthMethodFieldProcessorPart : IMethodFieldProcessorPart, IFieldModifierProcessor
    {
        /// <inheritdoc />
        public string MethodName => "Length";

        /// <inheritdoc />
        public bool Invokable => false;

        /// <inheritdoc />
        public bool CanProcess(IFieldPointer field, int order)
        {
            // Matches on the key alone; the modifier's arguments are not looked at.
            return field.Modifiers[order].Key == MethodName;
        }

        /// <inheritdoc />
        public Task<object> ProcessAsync(object fieldValue, IFieldPointer field, int order, TemplateDataModel tdm, CancellationToken cancellationToken = default)
        {
            if (fieldValue != null)
            {
                if (fieldValue is IEnumerable enm)
                {
                    // Counting walks the whole sequence; a string is IEnumerable, so "abc" gives
                    // 3, while null or non-enumerable values give null.
                    return Task.FromResult<object>(enm.Cast<object>().Count());
                }
            }

            return Task.FromResult<object>(null);
        }

        /// <inheritdoc />
        public void BuildCall(IDocumentParseContext context, IFieldPointer field, int order, bool awaitSupportive, ref string callString, params IParseVariable[] locals)
        {
            // "items" becomes "items?.Count()", which yields null instead of throwing when items
            // is null.
            callString += "?.Count()";
        }

        /// <inheritdoc />
        public ModelProperty TryGetFieldInfo(IFieldPointer field)
        {
            // Only the last modifier decides the result type, so Length answers only when it is last.
            if (field.Modifiers[^1].Key != MethodName)
            {
                return null;
            }

            // The Id is a new random name from Path.GetRandomFileName on each call, so repeated
            // calls for one field give different Ids; Int with IsArray false describes a single
            // count.
            return new ModelProperty
            {
                Id = Path.GetRandomFileName(),
                Type = PropertyType.Int,
                IsArray = false
            };
        }

        /// <inheritdoc />
        public Task<object> InvokeAsync(TemplateDataModel model, object fieldValue, int tagOrder, params object[] args)
        {
            throw new System.NotSupportedException();
        }

        /// <inheritdoc />
        public Task<List<IKeyedEntity>> InvokeCollectionAsync(TemplateDataModel model, object fieldValue, int tagOrder, params object[] args)
        {
            throw new System.NotSupportedException();
        }
    }
}
