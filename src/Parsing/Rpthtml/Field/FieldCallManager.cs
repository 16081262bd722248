/*
 * Turns field pointers from a parsed template into call strings at parse time and runs keyed calls
 * at render time. The constructor builds three lookups: one initializer per pointer runtime type,
 * the processors in their given order, and a key-to-index map of invokable processors. BuildCall
 * lets every processor adjust the field, has the initializer write the base call, then lets
 * matching processors append to it in turn. The invoke methods resolve a key against initializers
 * first and invokable processors second.
 */
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Initializer;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field
{
    /// <inheritdoc />
    public class FieldCallManager : IFieldCallManager
    {
        /// <summary>
        /// Keyed by the exact runtime type of a pointer; lookups use field.GetType(), so a subclass
        /// of a registered type finds no initializer.
        /// </summary>
        private readonly Dictionary<Type, IFieldInitializer> _fieldInitializers;
        private readonly IFieldProcessor[] _processors;
        /// <summary>
        /// Maps InvokationKey to a position in _processors for each processor whose Invokable is
        /// true; keys are unique because duplicates abort construction.
        /// </summary>
        private readonly Dictionary<string, int> _invokableProcessorsIndexes;

        public FieldCallManager(IEnumerable<IFieldInitializer> fieldInitializers, IEnumerable<IFieldProcessor> processors)
        {
            if (!fieldInitializers.NullableAny())
            {
                throw new ArgumentNullException(nameof(fieldInitializers));
            }

            if (!processors.NullableAny())
            {
                throw new ArgumentNullException(nameof(processors));
            }

            // словарь созданных типов-инициализаторов
            var handle = fieldInitializers
                .SelectMany(fi => fi.TargetFieldPointerTypes)
                .Select(tpt => (tpt, fieldInitializers
                    .Where(fi => fi.TargetFieldPointerTypes.Contains(tpt))
                    .ToArray()))
                .ToArray();

            // ошибка, если есть дубликаты
            var duplicates = handle.Where(li => li.Item2.Length > 1).ToArray();
            // handle holds one entry per type occurrence, so a type claimed by initializers A and
            // B appears twice, each time with both initializers, and the message names that type
            // twice.
            if (duplicates.Any())
            {
                string error = string.Join(", ", duplicates.Select(di => di.Item1));

                throw new InvalidOperationException(string.Format(Errors.DuplicatedFieldPointerInitializers, error));
            }

            _fieldInitializers = handle.ToDictionary(li => li.Item1, li => li.Item2.Single());

            // ошибка дубликаты ключей процессоров
            var invokableProcessors = processors
                .Where(p => p.InvokationKey != null)
                .GroupBy(p => p.InvokationKey)
                .Where(g => g.Count() > 1)
                .ToArray();

            // Null keys are left out of grouping, so several processors may share a null key; only
            // non-null keys have to be unique.
            if (invokableProcessors.Any())
            {
                string error = string.Join(", ", invokableProcessors.Select(g => g.First().InvokationKey));

                throw new InvalidOperationException(string.Format(Errors.DuplicatedFieldProcessorInvokationKeys, error));
            }

            _processors = processors.ToArray();

            // Dictionary.Add rejects a null key with ArgumentNullException, so every invokable
            // processor must carry a non-null InvokationKey.
            _invokableProcessorsIndexes = new Dictionary<string, int>();
            if (_processors.NullableAny(p => p.Invokable))
            {
                for (var i = 0; i < _processors.Length; i++)
                {
                    if (_processors[i].Invokable)
                    {
                        _invokableProcessorsIndexes.Add(_processors[i].InvokationKey, i);
                    }
                }
            }
        }

        /// <inheritdoc />
        public string BuildCall(HtmlTag tag, IDocumentParseContext context, IFieldPointer field, FieldCallContext type, bool awaitSupportive, params IParseVariable[] locals)
        {
            var fieldType = field.GetType();
            if (!_fieldInitializers.TryGetValue(fieldType, out var fi))
            {
                throw new InvalidOperationException(string.Format(Errors.HasNoInitializerToFieldPointer, fieldType.Name));
            }

            // применяем модификаторы для (возможного) изменения аргументов инициализации
            foreach (var fp in _processors)
            {
                // Every processor may rewrite the field before the initializer builds the base
                // call, so those changes shape the call string.
                fp.ModifyField(tag, context, field);
            }

            string callStr = fi.BuildCall(context, field, awaitSupportive, locals);

            // Processors run in the order they were supplied, each appending to the string the
            // previous one left, so registration order decides the final expression.
            foreach (var fp in _processors)
            {
                // если процессор умеет обрабатывать указанный тип вызова, пробуем обработать
                if (fp.ProcessesCall(context, field, type, locals))
                {
                    fp.BuildCall(context, field, awaitSupportive, ref callStr, locals);
                }
            }

            return callStr;
        }

        /// <inheritdoc />
        public ModelProperty GetFieldInfo(IFieldPointer field)
        {
            // A field with no modifiers gets null without any processor being asked.
            if (!field.Modifiers.NullableAny())
            {
                return null;
            }

            // The first non-null answer wins; the method processors answer only when the last
            // modifier is theirs.
            foreach (var fp in _processors)
            {
                var fieldInfo = fp.TryGetFieldInfo(field);
                if (fieldInfo != null)
                {
                    return fieldInfo;
                }
            }

            // When no processor answers, the error names the last modifier, because that one
            // decides the result type.
            throw new InvalidOperationException(string.Format(Errors.UnknownFieldModifier, field.Modifiers[field.Modifiers.Count - 1].Key));
        }

        /// <inheritdoc />
        public async Task<object> InvokeAsync(string key, TemplateDataModel model, object fieldValue, int tagOrder, params object[] args)
        {
            // On a miss FirstOrDefault returns a default KeyValuePair whose Value is null, which
            // the next check relies on; initializers are scanned linearly and win over a processor
            // with the same key.
            var initializerPair = _fieldInitializers.FirstOrDefault(fi => fi.Value.InvokationKey == key);

            if (initializerPair.Value != null)
            {
                return await initializerPair.Value.InvokeAsync(model, fieldValue, tagOrder, args);
            }

            if (_invokableProcessorsIndexes.TryGetValue(key, out var processorIndex))
            {
                return await _processors[processorIndex].InvokeAsync(model, fieldValue, tagOrder, args);
            }

            throw new InvalidOperationException(string.Format(Errors.UnknownFieldProcessorKey, key));
        }

        /// <inheritdoc />
        public async Task<List<IKeyedEntity>> InvokeCollectionAsync(string key, TemplateDataModel model, object collection, int tagOrder, params object[] args)
        {
            // Same key resolution as InvokeAsync: initializers first, then invokable processors,
            // otherwise an exception naming the key.
            var initializerPair = _fieldInitializers.FirstOrDefault(fi => fi.Value.InvokationKey == key);

            if (initializerPair.Value != null)
            {
                return await initializerPair.Value.InvokeCollectionAsync(model, collection, tagOrder, args);
            }

            if (_invokableProcessorsIndexes.TryGetValue(key, out var processorIndex))
            {
                return await _processors[processorIndex].InvokeCollectionAsync(model, collection, tagOrder, args);
            }

            throw new InvalidOperationException(string.Format(Errors.UnknownFieldProcessorKey, key));
        }

        /// <inheritdoc />
        public async Task<object> GetFieldValueAsync(IFieldPointer field, TemplateDataModel model, params IParseVariable[] locals)
        {
            var fieldType = field.GetType();

            if (!_fieldInitializers.TryGetValue(fieldType, out var fi))
            {
                throw new InvalidOperationException(string.Format(Errors.HasNoInitializerToFieldPointer, fieldType.Name));
            }

            // No processor takes part here; the value comes entirely from the initializer for the
            // pointer's runtime type.
            return await fi.GetFieldValueAsync(field, model, locals);
        }
    }
}
