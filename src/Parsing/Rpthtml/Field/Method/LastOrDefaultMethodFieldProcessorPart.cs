/*
 * Handles the Last method modifier: at render time it yields the last element of an enumerable
 * value, at parse time it appends a Skip that leaves only the final element, and its model
 * property comes from the shared collection helper in the base class.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Requisites.Models;
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Method
{
    /// <summary>
    /// Процессор использования метода LastOrDefault.
    /// </summary>
    public class LastOrDefaultMethodFieldProcessorPart : BaseMethodFieldProcessorPart
    {
        /// <inheritdoc />
        public override string MethodName => "Last";

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="requisitesManager">Менеджер свойств моделей.</param>
        public LastOrDefaultMethodFieldProcessorPart(IRequisitesManager requisitesManager)
            : base(requisitesManager)
        { }

        /// <inheritdoc />
        public override Task<object> ProcessAsync(object fieldValue, IFieldPointer field, int order, TemplateDataModel tdm, CancellationToken cancellationToken = default)
        {
            // Null, non-enumerable and empty values all give null.
            if (fieldValue != null)
            {
                if (fieldValue is IEnumerable enm)
                {
                    return Task.FromResult<object>(enm.Cast<object>().LastOrDefault());
                }
            }

            return Task.FromResult<object>(null);
        }

        /// <inheritdoc />
        public override void BuildCall(IDocumentParseContext context, IFieldPointer field, int order, bool awaitSupportive, ref string callString, params IParseVariable[] locals)
        {
            // The interpolation reads callString before += assigns it, so "items" becomes
            // "items?.Skip(Math.Max((items?.Count() ?? 0) - 1, 0))"; with 5 items it skips 4, and
            // with 0 items or null the Max clamps the skip count to 0.
            callString += $"?.Skip(Math.Max(({callString}?.Count() ?? 0) - 1, 0))";
        }

        /// <inheritdoc />
        public override ModelProperty TryGetFieldInfo(IFieldPointer field)
        {
            return TryGetCollectionMethodFieldInfo(field);
        }
    }
}
