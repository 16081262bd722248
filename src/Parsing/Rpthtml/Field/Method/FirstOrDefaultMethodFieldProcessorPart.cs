/*
 * Handles the First method modifier: at render time it yields the first element of an enumerable
 * value, at parse time it appends a one-element Take to the call string, and its model property
 * comes from the shared collection helper in the base class.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Requisites.Models;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Method
{
    /// <summary>
    /// Процессор использования метода FirstOrDefault.
    /// </summary>
    public class FirstOrDefaultMethodFieldProcessorPart : BaseMethodFieldProcessorPart
    {
        /// <inheritdoc />
        public override string MethodName => "First";

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="requisitesManager">Менеджер свойств моделей.</param>
        public FirstOrDefaultMethodFieldProcessorPart(IRequisitesManager requisitesManager)
            : base(requisitesManager)
        { }

        /// <inheritdoc />
        public override Task<object> ProcessAsync(object fieldValue, IFieldPointer field, int order, TemplateDataModel tdm, CancellationToken cancellationToken = default)
        {
            // A null value or one that is not IEnumerable gives null, and an empty sequence gives
            // null through FirstOrDefault; a string counts as IEnumerable, so "abc" gives 'a'.
            if (fieldValue != null)
            {
                if (fieldValue is IEnumerable enm)
                {
                    return Task.FromResult<object>(enm.Cast<object>().FirstOrDefault());
                }
            }

            return Task.FromResult<object>(null);
        }

        /// <inheritdoc />
        public override void BuildCall(IDocumentParseContext context, IFieldPointer field, int order, bool awaitSupportive, ref string callString, params IParseVariable[] locals)
        {
            // The appended text is null-conditional, so "items" becomes "items?.Take(1)", a
            // sequence of at most one element that stays null when items is null.
            callString += $"?.Take(1)";
        }

        /// <inheritdoc />
        public override ModelProperty TryGetFieldInfo(IFieldPointer field)
        {
            return TryGetCollectionMethodFieldInfo(field);
        }
    }
}
