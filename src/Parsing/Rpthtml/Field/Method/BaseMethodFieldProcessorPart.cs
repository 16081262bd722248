using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.Storage;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Method
{
    /// <summary>
    /// Базовый класс для разных частей процессоров методов полей.
    /// </summary>
    public abstract class BaseMethodFieldProcessorPart : IMethodFieldProcessorPart, IFieldModifierProcessor
    {
        /// <summary>
        /// Менеджер для работы со свойствами моделей.
        /// </summary>
        protected readonly IRequisitesManager RequisitesManager;

        /// <inheritdoc />
        public abstract string MethodName { get; }

        /// <inheritdoc />
        public abstract Task<object> ProcessAsync(object fieldValue, IFieldPointer field, int order, TemplateDataModel tdm, CancellationToken cancellationToken = default);
        /// <inheritdoc />
        public abstract void BuildCall(IDocumentParseContext context, IFieldPointer field, int order, bool awaitSupportive, ref string callString, params IParseVariable[] locals);
        /// <inheritdoc />
        public abstract ModelProperty TryGetFieldInfo(IFieldPointer field);

        /// <inheritdoc />
        public virtual bool Invokable => false;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="requisitesManager">Менеджер свойств моделей.</param>
        public BaseMethodFieldProcessorPart(IRequisitesManager requisitesManager)
        {
            RequisitesManager = requisitesManager ?? throw new ArgumentNullException(nameof(requisitesManager));
        }

        /// <inheritdoc />
        public bool CanProcess(IFieldPointer field, int order)
        {
            // The caller must pass an order that is a valid index into Modifiers, or the indexer
            // throws.
            return field.Modifiers[order].Key == MethodName;
        }

        /// <inheritdoc />
        public virtual Task<object> InvokeAsync(TemplateDataModel model, object fieldValue, int tagOrder, params object[] args)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public virtual Task<List<IKeyedEntity>> InvokeCollectionAsync(TemplateDataModel model, object collection, int tagOrder, params object[] args)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Результат метода остаётся коллекцией (Take, Skip, Where).
        /// </summary>
        private bool KeepsCollection => MethodName is "Take" or "Skip" or "Where";

        /// <summary>
        /// Попытка получить ModelProperty для вызываемого метода.
        /// </summary>
        /// <param name="field">Поле-указатель на который вызывается метод.</param>
        /// <returns>ModelProperty для полей, возвращающих тип <see cref="DataTreeComponent"/>, иначе null.</returns>
        protected ModelProperty TryGetCollectionMethodFieldInfo(IFieldPointer field)
        {
            // Modifiers must be non-empty; GetFieldInfo ensures this before it reaches any
            // processor.
            var lastModifier = field.Modifiers[field.Modifiers.Count - 1];

            // A field info is built only when this method is the last modifier, because only the
            // final modifier decides the result type.
            if (lastModifier.Key != MethodName)
            {
                return null;
            }

            if (field is DataTreeComponent dtc)
            {
                // The id gets the method name appended, so "Items" with First becomes
                // "ItemsFirst". IsArray is false for First and Last, which pick a single element;
                // Take, Skip and Where keep the source's collection.
                return new ModelProperty
                {
                    Id = dtc.PropertyInfo.Id + MethodName,
                    Type = dtc.PropertyInfo.Type,
                    ObjectId = dtc.PropertyInfo.ObjectId,
                    IsArray = KeepsCollection && dtc.IsArray
                };
            }

            if (field is Variable variable)
            {
                return new ModelProperty
                {
                    Id = variable.Name + MethodName,
                    Type = variable.Type,
                    ObjectId = variable.ObjectId,
                    IsArray = KeepsCollection && variable.IsArray
                };
            }

            // Other kinds of pointer get null, which lets the manager go on and try the next
            // processor.
            return null;
        }
    }
}
