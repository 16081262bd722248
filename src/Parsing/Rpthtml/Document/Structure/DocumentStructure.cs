/*
 * Records an rpthtml template while it is parsed. It keeps a flat list of tags in document order,
 * a list of scopes attached to tags, and a de-duplicated list of field pointers that variables
 * refer to. Tags are appended through AddOpened, AddClosed and AddClosing, and each append moves
 * Position to the new tag; DeclareScope then attaches scopes to the last tag, and the Declare*
 * methods put variables into the current tag's scope. Every cross-reference (tag parent and pair,
 * scope parent and source, variable field and source) is stored as an index into these lists and
 * resolved through Container, so Clone can rebuild the structure for a new container by
 * re-pointing Container. Variable lookups walk the scope chain upward by name, and the
 * Deploy*GetterSet methods emit Razor code that finds a variable the same way at render time and
 * assigns its getter lambdas; Reset clears those getters again.
 */
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Render.Data.Model;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Requisites.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.PrintService.Exceptions.PrintForm;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Parsing.Rpthtml.RazorSyntax;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure
{
    public class DocumentStructure : IDocumentStructure
        , ICloneable
    {
        /// <summary>
        /// Suffixes appended to a parse variable's Name to form the names of its helper values; for
        /// a Name of Rows_Array the counter name is Rows_Array_Counter. The emitted Razor lambdas
        /// return locals with these exact names, so changing a suffix changes the generated code.
        /// </summary>
        public const string ParseVar_IteratorCounterPostfix = "_Counter";
        public const string ParseVar_IteratorCounterStartValueIncrementPostfix = "_CounterStartValueIncrement";
        public const string ParseVar_IteratorRowIsNotEmptyFlagsPostfix = "_RowIsNotEmptyFlags";
        public const string ParseVar_IteratorRowIsNotEmptyPostfix = "_IsNotEmpty";
        public const string ParseVar_CountOfItemsInRowPostfix = "_CountOfItemsInRow";
        public const string ParseVar_LastItemIndexPostfix = "_LastItemIndex";
        public const string ParseVar_CurrentIterationItemsPostfix = "_CurrentIterationItems";
        public const string ParseVar_CurrentIterationItems_IndexPostfix = "_CurrentIterationItems_Index";

        /// <summary>
        /// Scopes in declaration order. A scope's Order equals its index here, and every
        /// ScopeOrder, ParentOrder and ScopeOrders entry elsewhere points into this list.
        /// </summary>
        private List<ScopeInfo> _scopeStructure = new();
        /// <summary>
        /// Tags in document order; a tag's Order equals its index. Nothing here removes tags, so
        /// stored indices stay valid.
        /// </summary>
        private List<TagParseInfo> _tagStructure = new();
        /// <summary>
        /// Fields addressed by index through a variable's FieldOrder; AddField reuses an existing
        /// index for a matching field instead of appending a duplicate.
        /// </summary>
        private List<IFieldPointer> _fields = new();

        /// <summary>
        /// -1 means there is no current tag yet; every add moves it to the new tag's index.
        /// </summary>
        private int _position = -1;




        #region Interfaces


        public ITagParseInfo this[int index] => _tagStructure[index];

        public int Count => _tagStructure.Count;

        public int Position
        {
            get => _position;
            // With no tags only -1 is accepted; with tags only a valid index is accepted, so -1 is
            // then rejected. For example, with 3 tags the values 0..2 pass, while 3 or -1 throw.
            set =>
                _position = (_tagStructure.Count != 0 || value == -1) &&
                            (_tagStructure.Count <= 0 || value >= 0 && value < _tagStructure.Count)
                    ? value
                    : throw new IndexOutOfRangeException(nameof(Position));
        }

        /// <summary>
        /// Throws while Position is -1, so the Declare* and FindParentScope* methods need at least
        /// one added tag.
        /// </summary>
        public ITagParseInfo Current => _tagStructure[Position];

        /// <summary>
        /// Only template variables declared through DeclareTemplateVariables are Variable
        /// instances; parse variables live in scopes, not here. A tag bound to a variable declares
        /// its own copy (with the tag's formatters), so only the first variable of a name, the
        /// template's one, is listed.
        /// </summary>
        public IReadOnlyList<Variable> Variables =>
            _fields
                ?.Where(f => f is Variable)
                .Cast<Variable>()
                .DistinctBy(v => v.Name)
                .ToList();

        #endregion


        #region Add


        /// <summary>
        /// An opened tag stays the parent of later tags until AddClosing closes it; a closed tag is
        /// self-contained and never becomes a parent.
        /// </summary>
        public ITagParseInfo AddOpened(string name, string id = null, DocumentBlockType? blockType = null) =>
            Add(name, id, isOpened: true, blockType);

        public ITagParseInfo AddClosed(string name, string id = null) =>
            Add(name, id, isOpened: false, blockType: null);

        /// <summary>
        /// Closes the innermost tag that is still open. The name must match it, and a given block
        /// type must equal the opener's block type; an omitted block type is taken from the opener.
        /// The opener and the closing tag are then linked to each other through PairOrder.
        /// </summary>
        public ITagParseInfo AddClosing(
            string name,
            string id = null,
            DocumentBlockType? blockType = null)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));

            if (!_tagStructure.Any())
                throw new TemplateStructureException(
                    string.Format(Errors.CantFindTagPair, name));

            // Openers get IsOpened cleared when they are closed, so the last tag still marked
            // opened is the innermost unclosed one.
            var nearestOpenedTag = FindClosestOpened();

            if (nearestOpenedTag == null)
                throw new TemplateStructureException(
                    string.Format(Errors.CantFindTagPair, name));

            var opened = (TagParseInfo) nearestOpenedTag;

            if (opened.TagName != name)
                throw new TemplateStructureException(
                    string.Format(Errors.ClosingTagNameDontMatch, name));

            if (blockType.HasValue && blockType != opened.BlockType)
                throw new TemplateStructureException(
                    string.Format(Errors.ClosingTagBlockDontMatch, blockType));
            if (!blockType.HasValue) blockType = opened.BlockType;

            // The closing tag takes the opener's depth, parent and current scope, so it sits at
            // the same level as its opener.
            var closing = new TagParseInfo()
            {
                Container = this,
                TagName = name,
                TagId = id,
                Order = _tagStructure.Count,
                Depth = opened.Depth,
                IsOpened = false,
                IsClosing = true,
                BlockType = blockType,
                ScopeOrder = opened.ScopeOrder,
                PairOrder = opened.Order,
                ParentOrder = opened.ParentOrder
            };

            ((TagParseInfo) closing.Pair).PairOrder = closing.Order;
            ((TagParseInfo) closing.Pair).IsOpened = false;
            // Order was read from Count before this add, so it is the index the closing tag now
            // occupies. The opener already points to it and is no longer opened, so later searches
            // skip the opener.
            _tagStructure.Add(closing);

            _position = closing.Order;

            return closing;
        }

        
        #endregion


        #region Find current block


        /// <summary>
        /// Starts from the current tag's parent rather than the tag itself and climbs ParentOrder
        /// links to the first ancestor with a block type. For example, for a div inside body (Body)
        /// inside html (Root) it returns Body. It returns null when there is no current tag or no
        /// ancestor carries a block type.
        /// </summary>
        public DocumentBlockType? GetCurrentBlockType()
        {
            if (_position < 0) return null;

            var nearestParentOrder = (int?) _tagStructure[Position].ParentOrder;

            while (nearestParentOrder != null)
            {
                var parent = _tagStructure[nearestParentOrder.Value];

                if (parent.BlockType != null) return parent.BlockType;

                nearestParentOrder = parent.ParentOrder;
            }

            return null;
        }


        #endregion


        #region Scopes & Variables


        public void DeclareScope(ScopeType type)
        {
            if (!_tagStructure.Any()) throw new IndexOutOfRangeException();

            // The scope is attached to the last added tag, not to Current, so Position has no
            // effect here.
            var tag = _tagStructure.Last();

            // A tag that neither inherited nor declared a scope may only start a Root scope.
            if (tag.Scope == null && type != ScopeType.Root)
                throw new InvalidOperationException(
                    string.Format(Errors.DocumentScopeStructureInitializationError, type));

            // The very first scope gets Order 0, depth 0 and no parent. Later scopes become
            // children of the tag's current scope, which is either inherited from the parent tag
            // or the previous scope this tag declared, so several scopes on one tag form a chain.
            var scope = !_scopeStructure.Any()
                ? new ScopeInfo()
                {
                    Order = 0,
                    Depth = 0,
                    Type = type,
                    SourceOrder = tag.Order,
                    Container = this
                }
                : new ScopeInfo()
                {
                    Container = this,
                    Order = _scopeStructure.Count,
                    Depth = (tag.Scope?.Depth ?? -1) + 1,
                    Type = type,
                    ParentOrder = tag.ScopeOrder,
                    SourceOrder = tag.Order
                };

            // Climbs from the new scope's parent up to the nearest Root scope and rejects a second
            // RootEntity on that path. The visited list turns a looping parent chain into an
            // exception instead of an endless loop.
            if (type == ScopeType.RootEntity)
            {
                IScopeInfo parent = scope.Parent, tail = parent;
                var visited = new List<object>() {parent};
                while (tail != null)
                {
                    if (tail.Type == ScopeType.Root) break;
                    if (tail.Type == ScopeType.RootEntity)
                        throw new InvalidOperationException(
                            string.Format(Errors.DocumentScopeStructureOnlyOneRootPerTree, type));

                    tail = tail.Parent;
                    if (visited.Contains(tail, ReferenceEqualityComparer.Instance))
                        throw new InvalidOperationException(Errors.SupposedCycle);

                    visited.Add(tail);
                }
            }

            // ScopeOrder now points at the newest scope, so tags added later under this tag
            // inherit it.
            tag.ScopeOrders.Add(scope.Order);
            tag.ScopeOrder = scope.Order;

            _scopeStructure.Add(scope);
        }


        public IScopeInfo FindParentScopeBy(ScopeType scope, bool excludeScopesOfCurrent = true) =>
            FindParentScopeBy(new[] { scope }, excludeScopesOfCurrent);

        public IScopeInfo FindParentScopeBy(ScopeType[] scopes, bool excludeScopesOfCurrent = true) =>
            FindParentScopeMatching(scope => scopes.Contains(scope.Type), excludeScopesOfCurrent);

        /// <summary>
        /// With excludeScopesOfCurrent, the scopes the current tag declared itself are skipped and
        /// the search starts above the first of them. Without it, the search starts at the tag's
        /// current scope. The climb stops at the first scope matching the predicate or at the first
        /// Root scope, and returns null if the scope where it stopped does not match.
        /// </summary>
        public IScopeInfo FindParentScopeMatching(Func<IScopeInfo, bool> predicate, bool excludeScopesOfCurrent = true)
        {
            // Nothing lies above when the tag has no scope, or when its own scopes are excluded
            // and its current scope has no parent.
            if (Current.Scope == null || excludeScopesOfCurrent && Current.DeclaredScopes.NullableAny() && Current.Scope.Parent == null) return null;

            // A tag that declared a Root scope has nothing above it to search, so only its own
            // declared scopes can match, and only when they are not excluded; the last matching
            // one is returned.
            if (Current.DeclaredScopes.NullableAny(s => s.Type == ScopeType.Root))
                return excludeScopesOfCurrent ? null : Current.DeclaredScopes.LastOrDefault(predicate);

            // A tag's declared scopes form a chain, so the parent of the first one is the scope
            // just above all of them.
            var scope = excludeScopesOfCurrent && Current.DeclaredScopes.NullableAny()
                ? Current.DeclaredScopes[0].Parent
                : Current.Scope;

            IScopeInfo tail = scope;
            var visited = new List<object>() {tail};
            while (tail != null && (!predicate(tail) && tail.Type != ScopeType.Root))
            {
                tail = tail.Parent;
                if (visited.Contains(tail, ReferenceEqualityComparer.Instance))
                    throw new InvalidOperationException(Errors.SupposedCycle);

                visited.Add(tail);
            }

            return tail == null || !predicate(tail) ? null : tail;
        }


        /// <summary>
        /// The variable is recorded with the current tag as its source and the field's index in
        /// _fields. When no name is given, one is generated against every variable declared
        /// anywhere in the structure. It is then added to the current scope unless asLocal is set.
        /// The current tag must have a scope, and a name already visible in that scope chain
        /// throws.
        /// </summary>
        public IParseVariableValue DeclareValue(IFieldPointer field, string name = null, bool asLocal = false) =>
            ((ScopeInfo) Current.Scope).Declare(
                new ParseVariableValue(
                    AddField(field),
                    Current.Order,
                    container: this,
                    name,
                    visible: GetAllStructureVariables()),
                asLocal);

        /// <summary>
        /// Same steps as DeclareValue, creating an array variable whose helper names are built from
        /// the suffix constants.
        /// </summary>
        public IParseVariableArray DeclareArray(IFieldPointer field, string name = null, bool asLocal = false) =>
            ((ScopeInfo) Current.Scope).Declare(
                new ParseVariableArray(
                    AddField(field),
                    Current.Order,
                    container: this,
                    name,
                    visible: GetAllStructureVariables()),
                asLocal);

        /// <summary>
        /// Same steps as DeclareValue, creating a tabled array variable with the extra row and item
        /// helper names.
        /// </summary>
        public IParseVariableTabledArray DeclareTabledArray(IFieldPointer field, string name = null,
            bool asLocal = false) =>
            ((ScopeInfo) Current.Scope).Declare(
                new ParseVariableTabledArray(
                    AddField(field),
                    Current.Order,
                    container: this,
                    name,
                    visible: GetAllStructureVariables()),
                asLocal);

        /// <summary>
        /// Same steps as DeclareValue, creating an array item variable that carries an is-not-empty
        /// flag.
        /// </summary>
        public IParseVariableArrayItem DeclareArrayItem(IFieldPointer field, string name = null, bool asLocal = false) =>
            ((ScopeInfo) Current.Scope).Declare(
                new ParseVariableArrayItem(
                    AddField(field),
                    Current.Order,
                    container: this,
                    name,
                    visible: GetAllStructureVariables()),
                asLocal);


        /// <summary>
        /// Returns null unless the source is a variable of this structure's kind, its source tag is
        /// in this structure, and that tag can see it. The copy keeps the name, field index and
        /// source index, has no getters set, and is not added to any scope.
        /// </summary>
        public TParseVariable CloneAsLocal<TParseVariable>(TParseVariable source)
            where TParseVariable : class, IParseVariable
        {
            return source is not ParseVariable variable ||
                   !_tagStructure.Contains(source.Source) ||
                   !source.Source.VisibleVariables.Contains(source)
                ? null
                : variable.Clone(this) as TParseVariable;
        }


        /// <summary>
        /// By default the lookup starts at the current tag; fromPosition starts it at another tag's
        /// scope instead.
        /// </summary>
        public IParseVariable FindParseVariable(string name, int? fromPosition = null) =>
            FindVariableInfo(name, fromPosition)?.variable;

        public TParseVariable FindParseVariable<TParseVariable>(string name, int? fromPosition = null)
            where TParseVariable : class, IParseVariable
        {
            return FindVariableInfo(name, fromPosition)?.variable as TParseVariable;
        }


        /// <summary>
        /// Returns the scope that actually holds the variable, which can be an ancestor of the
        /// start tag's scope.
        /// </summary>
        public IScopeInfo FindParseVariableScope(string name, int? fromPosition = null) =>
            FindVariableInfo(name, fromPosition)?.scopeInfo;


        #endregion


        #region Other


        /// <summary>
        /// Unlike TryFindPair, this throws both on an empty structure and on a missing or
        /// mismatched open tag.
        /// </summary>
        public ITagParseInfo FindPair(string name)
        {
            if (!_tagStructure.Any()) throw new IndexOutOfRangeException();

            if (!TryFindPair(name, out var pair))
                throw new TemplateStructureException(string.Format(Errors.CantFindTagPair, name));

            return pair;
        }

        /// <summary>
        /// Only the innermost still-open tag is considered; if its name differs, the result is null
        /// even when an outer open tag has that name.
        /// </summary>
        public bool TryFindPair(string name, out ITagParseInfo pair)
        {
            if (!_tagStructure.Any())
            {
                pair = null;
                return false;
            }

            pair = FindClosestOpened();
            pair = pair?.TagName == name ? pair : null;

            return pair != null;
        }


        /// <summary>
        /// Template variables go only into _fields and are reached through the Variables property;
        /// an empty or null argument throws.
        /// </summary>
        public void DeclareTemplateVariables(params Variable[] variables)
        {
            if (!variables.NullableAny()) throw new ArgumentNullException(nameof(variables));

            foreach (var variable in variables)
                AddField(variable);
        }


        /// <summary>
        /// Clears the getters of variables declared by the tags strictly between the first tag that
        /// declared a RootEntity scope and its closing tag, so the structure can be rendered again.
        /// The RootEntity tag's own variables are not touched. The method needs such a tag, and
        /// that tag must already be closed, because both its index and its Pair are read.
        /// </summary>
        public void Reset()
        {
            int rootEntityIndex = _tagStructure.FindIndex(t => t.DeclaredScopes.NullableAny(s => s.Type == ScopeType.RootEntity));

            for (int i = rootEntityIndex + 1; i < _tagStructure[rootEntityIndex].Pair.Order; ++i)
            {
                var tag = _tagStructure[i];
                if (tag.DeclaredVariables.NullableAny())
                {
                    foreach (var variable in tag.DeclaredVariables)
                    {
                        variable.Reset();
                    }
                }
            }
        }


        #endregion


        #region IEnumerable


        public IEnumerator<ITagParseInfo> GetEnumerator() => _tagStructure.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _tagStructure.GetEnumerator();


        #endregion


        #region Clone Staff


        /// <summary>
        /// Fields are copied first because the cloned variables read them by index.
        /// </summary>
        public object Clone()
        {
            var fieldsClone = _fields
                .MixedClone()
                .ToList();

            var result = new DocumentStructure()
            {
                _fields = fieldsClone,
            };

            if (_tagStructure.NullableAny())
                result._tagStructure = _tagStructure.Select(t => t.Clone(result)).ToList();

            // Position is assigned after the tags are copied, because the setter checks the value
            // against the cloned tag list and would reject any index other than -1 while that list
            // is empty.
            result.Position = _position;

            // The scopes clone their variables against the new structure, so the cloned variables
            // resolve their field and source through the copy.
            if (_scopeStructure.NullableAny())
                result._scopeStructure = _scopeStructure.Select(t => t.Clone(result)).ToList();

            return result;
        }


        #endregion


        #region Inner


        #region Add

        /// <summary>
        /// Returns the nearest earlier tag that is still open, which is the parent of a tag added
        /// at toPosition.
        /// </summary>
        private TagParseInfo FindParent(int toPosition)
        {
            if (_tagStructure.Any())
                for (int i = toPosition - 1; i >= 0; i--)
                {
                    var parent = _tagStructure[i];
                    if (parent.IsOpened) return parent;
                }

            return null;
        }

        /// <summary>
        /// Enforces the block layout. A tag with no open parent may only be a Root block or a
        /// closed tag without a block type, and an opened top-level tag without a block type
        /// becomes Root. Nested tags may not open Root. AbsoluteElement must sit inside an open
        /// Body. Any other block type may appear only once in the document and must sit directly
        /// inside the open Root block.
        /// </summary>
        private TagParseInfo Add(
            string name,
            string id,
            bool isOpened,
            DocumentBlockType? blockType)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));

            var parent = FindParent(_tagStructure.Count);
            if (parent == null)
            {
                // For example, the first AddOpened("html") with no block type gets Root, while a
                // first AddOpened("body", blockType: Body) throws.
                if (isOpened && blockType == null) blockType = DocumentBlockType.Root;
                if (blockType != DocumentBlockType.Root && (isOpened || blockType != null))
                    throw new TemplateStructureException(Errors.TagWithoutParentCanBeOnlyRoot);
            }
            else
            {
                if (blockType == DocumentBlockType.Root && parent != null)
                    throw new TemplateStructureException(Errors.NestedTagCantOpenRootBlock);

                if (blockType == DocumentBlockType.AbsoluteElement)
                {
                    // The nearest open tag that carries a block type is checked, which need not be
                    // the direct parent.
                    var parentBlockType = FindClosestOpenedBlock()?.BlockType;
                    if (parentBlockType != DocumentBlockType.Body)
                        throw new TemplateStructureException(Errors.AbsoluteMustBeNestedInBody);
                }
                else if (blockType != null && blockType != DocumentBlockType.Root)
                {
                    // Closing tags copy their opener's block type, so an already closed block of
                    // this type still counts.
                    if (_tagStructure.Where(t => t.BlockType == blockType).ToArray().Length > 0)
                        throw new TemplateStructureException(string.Format(Errors.BlockOfTypeAlreadyExists, blockType));

                    var parentBlockType = FindClosestOpenedBlock()?.BlockType;
                    if (parentBlockType != DocumentBlockType.Root)
                        throw new TemplateStructureException(string.Format(Errors.BlockMustBeNestedInRoot, blockType));
                }
            }

            var last = _tagStructure.LastOrDefault();

            // Depth is 0 for the first tag, one more than the parent for a nested tag, and the
            // previous tag's depth for a top-level tag. The tag inherits the parent's current
            // scope, which is the newest scope the parent declared.
            var result = new TagParseInfo()
            {
                Container = this,
                TagName = name,
                TagId = id,
                Order = _tagStructure.Count,
                Depth = last == null
                    ? 0
                    : parent == null
                        ? last.Depth
                        : parent.Depth + 1,
                IsOpened = isOpened,
                IsClosing = false,
                ParentOrder = parent?.Order,
                BlockType = blockType,
                ScopeOrder = parent?.Scope?.Order
            };

            _tagStructure.Add(result);

            _position = result.Order;

            return result;
        }

        #endregion


        /// <summary>
        /// Climbs from the start tag's scope through parent scopes until one declares the name;
        /// unlike FindParentScopeMatching, it does not stop at Root scopes. The search is not
        /// limited by tag order, so a variable that a later tag declared into a shared scope is
        /// found as well. It returns null when the tag has no scope or no scope on the path
        /// declares the name.
        /// </summary>
        private (IParseVariable variable, IScopeInfo scopeInfo)? FindVariableInfo(string name, int? fromPosition = null)
        {
            if (fromPosition != null && (fromPosition < 0 || fromPosition >= _tagStructure.Count))
                throw new IndexOutOfRangeException(nameof(fromPosition));

            var toSearch = fromPosition != null ? _tagStructure[(int) fromPosition] : Current;
            IScopeInfo scope = toSearch.Scope, tail = scope;
            var visited = new List<object>() {tail};
            while (tail != null && !tail.IsDeclared(name))
            {
                tail = tail.Parent;
                if (visited.Contains(tail, ReferenceEqualityComparer.Instance))
                    throw new InvalidOperationException(Errors.SupposedCycle);

                visited.Add(tail);
            }


            return tail != null && tail.IsDeclared(name)
                ? (variable: tail[name], scopeInfo: tail)
                : null;
        }


        #region Helpers


        /// <summary>
        /// Scans backwards from the last tag and returns the latest tag matching the predicate, or
        /// null.
        /// </summary>
        private TagParseInfo FindClosestByCondition(Func<ITagParseInfo, bool> predicate)
        {
            for (int i = _tagStructure.Count - 1; i >= 0; i--)
            {
                var tag = _tagStructure[i];
                if (predicate(tag)) return tag;
            }

            return null;
        }

        private TagParseInfo FindClosestOpened() => FindClosestByCondition(n => n.IsOpened);

        private TagParseInfo FindClosestOpenedBlock() =>
            FindClosestByCondition(n => n.IsOpened && n.BlockType != null);


        /// <summary>
        /// Returns the index of the same instance if present, otherwise the index of a field that
        /// StrictEqual matches, and only appends the field when neither exists. Indices never shift
        /// because nothing removes fields.
        /// </summary>
        private int AddField(IFieldPointer field)
        {
            var referencedFieldIndex = _fields.FindIndex(f => f == field);
            if (referencedFieldIndex != -1) return referencedFieldIndex;

            referencedFieldIndex = _fields.FindIndex(f => f.StrictEqual(field));

            if (referencedFieldIndex == -1)
            {
                var result = _fields.Count;
                _fields.Add(field);
                return result;
            }

            return referencedFieldIndex;
        }

        /// <summary>
        /// Gathers the variables stored in every scope of every tag, regardless of visibility, so
        /// generated names are checked against the whole document. It returns null when no tag has
        /// declared a scope or no scope holds a variable.
        /// </summary>
        private IParseVariable[] GetAllStructureVariables()
        {
            var containTags = _tagStructure
                .Where(t => t.DeclaredScopes.NullableAny())
                .ToArray();

            if (!containTags.Any()) return null;

            var containScopes = containTags
                .SelectMany(t => t.DeclaredScopes)
                .Where(s => s.Declared.NullableAny())
                .ToArray();

            return !containScopes.Any()
                ? null
                : containScopes.SelectMany(s => s.Declared).ToArray();
        }

        #endregion




        #endregion




        #region Subtypes




        /// <summary>
        /// Base of all parse variables. The field and the source tag are stored as indices and
        /// resolved through Container on each access, so a clone made against another structure
        /// resolves against that structure.
        /// </summary>
        private abstract class ParseVariable : IParseVariable
        {
            protected abstract string NamePostfix { get; }


            public DocumentStructure Container { get; set; }

            public string Name { get; protected set; }

            public int FieldOrder { get; set; }
            public IFieldPointer Field => Container._fields[FieldOrder];

            public int SourceOrder { get; set; }
            public ITagParseInfo Source => Container[SourceOrder];

            /// <summary>
            /// Assigned at render time by the Razor code from DeployGetterSet, and cleared by
            /// Reset.
            /// </summary>
            public Func<object> Getter { get; set; }


            protected ParseVariable(
                int fieldIndex,
                int sourceIndex,
                DocumentStructure container,
                string name = null,
                IParseVariable[] visible = null)
            {
                Container = container;
                // The generated name is Field.BuildUniqueName over the visible variables of a
                // comparable kind, followed by "_" and the postfix. With no visible variables yet
                // (null) there is nothing to adjust, and BuildUniqueName takes null as none.
                Name = name ?? $"{Container._fields[fieldIndex].BuildUniqueName(visible == null ? null : AdjustVisibleList(visible))}_{NamePostfix}";
                FieldOrder = fieldIndex;
                SourceOrder = sourceIndex;
            }

            /// <summary>
            /// Emits Razor code that, during rendering, looks up this variable by Name from tag
            /// fromPosition and sets Getter to a lambda that returns the Razor local with the same
            /// name. fromPosition must be a tag from whose scope a lookup reaches this variable.
            /// </summary>
            public void DeployGetterSet(RazorSyntaxBuilder builder, int fromPosition) =>
                DeployGetterSet(
                    builder, 
                    getterName: nameof(Getter), 
                    varName: Name, 
                    interfaceName: nameof(IParseVariable), 
                    fromPosition);

            public virtual void Reset() => Getter = null;

            /// <summary>
            /// Each subtype creates a copy with the same field index, source index and name bound
            /// to the clone's container; getters are not copied.
            /// </summary>
            public abstract ParseVariable Clone(DocumentStructure containerClone);

            #region IEquatable


            /// <summary>
            /// Two variables are equal exactly when their names are equal, regardless of kind or
            /// field.
            /// </summary>
            public bool Equals(IParseVariable other)
            {
                return other != null && other.Name == Name;
            }

            /// <summary>
            /// Chooses which visible variables take part in BuildUniqueName when a name is
            /// generated.
            /// </summary>
            protected abstract IParseVariable[] AdjustVisibleList(IParseVariable[] visible);

            #endregion


            protected void DeployGetterSet(
                RazorSyntaxBuilder builder, string getterName, string varName, string interfaceName, int fromPosition)
            {
                // The emitted lookup always uses this variable's Name, while varName picks which
                // local the lambda returns. For Rows_Array and the counter getter, the code sets
                // CounterGetter on the variable found as "Rows_Array" to () => Rows_Array_Counter.
                var cast = $"Model.{nameof(TemplateDataModel.ParseContext)}.{nameof(DocumentParseContext.Structure)}.{nameof(DocumentStructure.FindParseVariable)}<{interfaceName}>(\"{Name}\", {fromPosition})";
                builder.AssignVar(
                    $"{cast}.{getterName}",
                    $"() => {varName}");
            }
        }

        private class ParseVariableValue : ParseVariable, IParseVariableValue
        {
            protected override string NamePostfix => "Value";

            public ParseVariableValue(
                int fieldIndex, 
                int sourceIndex, 
                DocumentStructure container, 
                string name = null,
                IParseVariable[] visible = null) : 
                base(fieldIndex, sourceIndex, container, name, visible) { }

            public override ParseVariable Clone(DocumentStructure containerClone)
            {
                return new ParseVariableValue(FieldOrder, SourceOrder, containerClone, Name);
            }

            /// <summary>
            /// Keeps every kind other than ParseVariableArray, so tabled arrays still take part,
            /// because they do not derive from ParseVariableArray.
            /// </summary>
            protected override IParseVariable[] AdjustVisibleList(IParseVariable[] visible)
            {
                return visible
                    .Where(pv => pv is not ParseVariableArray)
                    .ToArray();
            }
        }

        /// <summary>
        /// The three Deploy* methods emit the same kind of assignment as DeployGetterSet, each for
        /// one helper getter and its suffixed local name.
        /// </summary>
        private class ParseVariableArray : ParseVariable, IParseVariableArray
        {
            public string CounterName => $"{Name}{ParseVar_IteratorCounterPostfix}";

            public string CounterStartValueIncrementName => $"{Name}{ParseVar_IteratorCounterStartValueIncrementPostfix}";

            public string RowIsNotEmptyFlagsName => $"{Name}{ParseVar_IteratorRowIsNotEmptyFlagsPostfix}";


            protected override string NamePostfix => "Array";


            public ParseVariableArray(
                int fieldIndex,
                int sourceIndex,
                DocumentStructure container,
                string name = null,
                IParseVariable[] visible = null) :
                base(fieldIndex, sourceIndex, container, name, visible) { }

            public Func<int> CounterGetter { get; set; }

            public Func<int> CounterIncrementGetter { get; set; }

            public Func<List<bool>> RowIsNotEmptyFlagsGetter { get; set; }


            public void DeployCounterGetterSet(RazorSyntaxBuilder builder, int fromPosition) =>
                DeployGetterSet(builder, nameof(CounterGetter), CounterName, nameof(IParseVariableArray), fromPosition);

            public void DeployCounterIncrementGetterSet(RazorSyntaxBuilder builder, int fromPosition) =>
                DeployGetterSet(builder, nameof(CounterIncrementGetter), CounterStartValueIncrementName, nameof(IParseVariableArray), fromPosition);

            public void DeployRowIsNotEmptyGetterSet(RazorSyntaxBuilder builder, int fromPosition) =>
                DeployGetterSet(builder, nameof(RowIsNotEmptyFlagsGetter), RowIsNotEmptyFlagsName, nameof(IParseVariableArray), fromPosition);


            /// <summary>
            /// Clears the base getter as well as every helper getter, so nothing from the previous
            /// rendering stays attached.
            /// </summary>
            public override void Reset()
            {
                base.Reset();

                CounterGetter = null;
                CounterIncrementGetter = null;
                RowIsNotEmptyFlagsGetter = null;
            }

            public override ParseVariable Clone(DocumentStructure containerClone)
            {
                return new ParseVariableArray(FieldOrder, SourceOrder, containerClone, Name);
            }

            /// <summary>
            /// Only other plain arrays take part in generating the name.
            /// </summary>
            protected override IParseVariable[] AdjustVisibleList(IParseVariable[] visible)
            {
                var result = visible.OfType<ParseVariableArray>().ToArray();
                return result;
            }
        }

        /// <summary>
        /// Extends the plain array's helpers with the row size, last index and current item values,
        /// each deployed and reset the same way.
        /// </summary>
        private class ParseVariableTabledArray : ParseVariable, IParseVariableTabledArray
        {
            public string CounterName => $"{Name}{ParseVar_IteratorCounterPostfix}";

            public string CounterStartValueIncrementName => $"{Name}{ParseVar_IteratorCounterStartValueIncrementPostfix}";

            public string RowIsNotEmptyFlagsName => $"{Name}{ParseVar_IteratorRowIsNotEmptyFlagsPostfix}";

            public string CountOfItemsInRow_Name => $"{Name}{ParseVar_CountOfItemsInRowPostfix}";

            public string LastItemIndex_Name => $"{Name}{ParseVar_LastItemIndexPostfix}";

            public string CurrentIterationItems_Name => $"{Name}{ParseVar_CurrentIterationItemsPostfix}";

            public string CurrentIterationItems_Index_Name => $"{Name}{ParseVar_CurrentIterationItems_IndexPostfix}";



            protected override string NamePostfix => "TabledArray";


            public ParseVariableTabledArray(
                int fieldIndex,
                int sourceIndex,
                DocumentStructure container,
                string name = null,
                IParseVariable[] visible = null) :
                base(fieldIndex, sourceIndex, container, name, visible) { }

            public Func<int> CounterGetter { get; set; }

            public Func<int> CounterIncrementGetter { get; set; }

            public Func<List<bool>> RowIsNotEmptyFlagsGetter { get; set; }

            public Func<int> LastItemIndexGetter { get; set; }

            public Func<int> CountOfItemsInRowGetter { get; set; }

            public Func<int> CurrentIterationItemsIndexGetter { get; set; }

            public Func<object> CurrentIterationItemsGetter { get; set; }



            public void DeployCounterGetterSet(RazorSyntaxBuilder builder, int fromPosition) => 
                DeployGetterSet(builder, nameof(CounterGetter), CounterName, nameof(IParseVariableTabledArray), fromPosition);

            public void DeployCounterIncrementGetterSet(RazorSyntaxBuilder builder, int fromPosition) => 
                DeployGetterSet(builder, nameof(CounterIncrementGetter), CounterStartValueIncrementName, nameof(IParseVariableTabledArray), fromPosition);

            public void DeployRowIsNotEmptyGetterSet(RazorSyntaxBuilder builder, int fromPosition) => 
                DeployGetterSet(builder, nameof(RowIsNotEmptyFlagsGetter), RowIsNotEmptyFlagsName, nameof(IParseVariableTabledArray), fromPosition);

            public void DeployLastItemIndexGetterSet(RazorSyntaxBuilder builder, int fromPosition) => 
                DeployGetterSet(builder, nameof(LastItemIndexGetter), LastItemIndex_Name, nameof(IParseVariableTabledArray), fromPosition);

            public void DeployCountOfItemsInRowGetterSet(RazorSyntaxBuilder builder, int fromPosition) => 
                DeployGetterSet(builder, nameof(CountOfItemsInRowGetter), CountOfItemsInRow_Name, nameof(IParseVariableTabledArray), fromPosition);

            public void DeployCurrentIterationItemsIndexGetterSet(RazorSyntaxBuilder builder, int fromPosition) => 
                DeployGetterSet(builder, nameof(CurrentIterationItemsIndexGetter), CurrentIterationItems_Index_Name, nameof(IParseVariableTabledArray), fromPosition);

            public void DeployCurrentIterationItemsGetterSet(RazorSyntaxBuilder builder, int fromPosition) => 
                DeployGetterSet(builder, nameof(CurrentIterationItemsGetter), CurrentIterationItems_Name, nameof(IParseVariableTabledArray), fromPosition);


            public override void Reset()
            {
                base.Reset();

                CounterGetter = null;
                CounterIncrementGetter = null;
                RowIsNotEmptyFlagsGetter = null;
                LastItemIndexGetter = null;
                CountOfItemsInRowGetter = null;
                CurrentIterationItemsIndexGetter = null;
                CurrentIterationItemsGetter = null;
            }

            public override ParseVariable Clone(DocumentStructure containerClone)
            {
                return new ParseVariableTabledArray(FieldOrder, SourceOrder, containerClone, Name);
            }

            /// <summary>
            /// Only other tabled arrays take part in generating the name.
            /// </summary>
            protected override IParseVariable[] AdjustVisibleList(IParseVariable[] visible)
            {
                var result = visible.OfType<ParseVariableTabledArray>().ToArray();
                return result;
            }
        }

        private class ParseVariableArrayItem : ParseVariable, IParseVariableArrayItem
        {
            /// <summary>
            /// The flag local is named after the item, for example Item_Value_IsNotEmpty for a Name
            /// of Item_Value.
            /// </summary>
            public string IsNotEmptyFlagName => $"{Name}{ParseVar_IteratorRowIsNotEmptyPostfix}";

            public Func<bool> IsNotEmptyGetter { get; set; }


            protected override string NamePostfix => "Value";



            public ParseVariableArrayItem(
                int fieldIndex,
                int sourceIndex,
                DocumentStructure container,
                string name = null,
                IParseVariable[] visible = null) :
                base(fieldIndex, sourceIndex, container, name, visible) { }



            public void DeployIsNotEmptyGetterSet(RazorSyntaxBuilder builder, int fromPosition) =>
                DeployGetterSet(builder, nameof(IsNotEmptyGetter), IsNotEmptyFlagName, nameof(IParseVariableArrayItem), fromPosition);



            public override void Reset()
            {
                base.Reset();
                IsNotEmptyGetter = null;
            }

            public override ParseVariable Clone(DocumentStructure containerClone)
            {
                return new ParseVariableArrayItem(FieldOrder, SourceOrder, containerClone, Name);
            }

            /// <summary>
            /// Uses the same filter as ParseVariableValue, so values and array items are named
            /// against one pool.
            /// </summary>
            protected override IParseVariable[] AdjustVisibleList(IParseVariable[] visible)
            {
                return visible
                    .Where(pv => pv is not ParseVariableArray)
                    .ToArray();
            }
        }

        /// <summary>
        /// A node in the scope tree. The parent and the source tag are stored as indices into the
        /// owning structure, and the variables are held directly in _vars.
        /// </summary>
        private class ScopeInfo : IScopeInfo
        {
            public DocumentStructure Container { get; set; }

            /// <summary>
            /// Single throws when the name is not declared here, so IsDeclared is checked before
            /// indexing.
            /// </summary>
            public IParseVariable this[string index] => _vars.Single(v => v.Name == index);

            public int Order { get; set; }

            public int Depth { get; set; }

            public ScopeType Type { get; set; }

            public int? ParentOrder { get; set; }
            /// <summary>
            /// Null for a scope with no parent, such as the first Root scope.
            /// </summary>
            public IScopeInfo Parent => ParentOrder != null ? Container._scopeStructure[(int) ParentOrder] : null;

            public int SourceOrder { get; set; }
            public ITagParseInfo Source => Container[SourceOrder];

            /// <summary>
            /// Null rather than an empty list when the scope holds no variables.
            /// </summary>
            public IReadOnlyList<IParseVariable> Declared => _vars.Any() ? _vars : null;

            /// <summary>
            /// Climbs from this scope to the nearest Root scope (inclusive) or to the top, then
            /// lists the variables outermost first. The result is null when none of these scopes
            /// holds a variable, and a parent seen twice throws instead of looping forever.
            /// </summary>
            public IReadOnlyList<IParseVariable> Visible
            {
                get
                {
                    var scopes = new List<ScopeInfo>() {this};

                    var tail = this;
                    while (tail.Type != ScopeType.Root && tail.Parent != null)
                    {
                        if (scopes.Contains(tail.Parent, ReferenceEqualityComparer.Instance))
                            throw new InvalidOperationException(Errors.SupposedCycle);

                        scopes.Add((ScopeInfo) tail.Parent);
                        tail = (ScopeInfo) tail.Parent;
                    }

                    scopes.Reverse();

                    var visibleScopes = scopes.Where(si => si._vars.NullableAny()).ToArray();

                    return !visibleScopes.Any()
                        ? null
                        : visibleScopes.SelectMany(si => si._vars).ToList();
                }
            }


            readonly List<ParseVariable> _vars = new();



            public ScopeInfo()
            {
            }

            /// <summary>
            /// Used by Clone, because _vars is readonly and can only be set during construction.
            /// </summary>
            ScopeInfo(List<ParseVariable> vars)
            {
                _vars = vars;
            }


            public bool IsDeclared(string key) => _vars.NullableAny(v => v.Name == key);

            public bool IsVisible(string key) => Visible.NullableAny(v => v.Name == key);


            /// <summary>
            /// The variables are cloned against the new container, so they resolve fields and
            /// source tags through the copy.
            /// </summary>
            public ScopeInfo Clone(DocumentStructure containerClone) =>
                new(_vars.NullableAny()
                    ? _vars.Select(v => v.Clone(containerClone)).ToList()
                    : new List<ParseVariable>())
                {
                    Container = containerClone,
                    Order = Order,
                    Depth = Depth,
                    Type = Type,
                    ParentOrder = ParentOrder,
                    SourceOrder = SourceOrder
                };


            #region IEquatable


            /// <summary>
            /// Scopes compare by Order alone.
            /// </summary>
            public bool Equals(IScopeInfo other)
            {
                return other is ScopeInfo info && Order == info.Order;
            }


            #endregion
            
            
            public TParseVariable Declare<TParseVariable>(TParseVariable pv, bool asLocal)
                where TParseVariable : ParseVariable
            {
                // Only this scope and its ancestors up to the nearest Root are checked for a
                // clash, not sibling or child scopes.
                if (Visible.NullableAny(v => v.Name == pv.Name))
                    throw new InvalidOperationException(string.Format(Errors.VariableNameDuplicated, pv.Name));
                // A local variable is returned without being stored, so name lookups cannot find
                // it afterwards.
                if (!asLocal) _vars.Add(pv);

                return pv;
            }
        }

        /// <summary>
        /// One tag entry. Its parent, pair and scope are held as indices and resolved through
        /// Container, so a clone points into the copied lists.
        /// </summary>
        private class TagParseInfo : ITagParseInfo
        {
            public DocumentStructure Container { get; set; }

            public string TagName { get; set; }
            public string TagId { get; set; }

            public bool HasPlainText { get; set; }

            public int Order { get; set; }
            public int Depth { get; set; }
            public bool IsOpened { get; set; }
            public bool IsClosing { get; set; }

            public int? ParentOrder { get; set; }
            public ITagParseInfo Parent => ParentOrder != null ? Container._tagStructure[(int) ParentOrder] : null;

            public int? PairOrder { get; set; }
            public ITagParseInfo Pair => PairOrder != null ? Container._tagStructure[(int) PairOrder] : null;

            public DocumentBlockType? BlockType { get; set; }

            /// <summary>
            /// The newest scope this tag declared, or else the scope inherited from its parent when
            /// it was added.
            /// </summary>
            public int? ScopeOrder { get; set; }

            public IScopeInfo Scope => ScopeOrder != null ? Container._scopeStructure[(int) ScopeOrder] : null;

            public IReadOnlyList<IScopeInfo> DeclaredScopes => Scopes;

            /// <summary>
            /// Variables reachable from the tag's scope whose source is this tag. The result is
            /// null when there is no scope or no reachable variable, and it can be an empty list
            /// when reachable variables all come from other tags, as for a closing tag.
            /// </summary>
            public IReadOnlyList<IParseVariable> DeclaredVariables
            {
                get
                {
                    var inScopeVariables = Scope?.Visible;
                    return Scope != null && inScopeVariables.NullableAny() 
                        ? inScopeVariables.Where(pv => ((ParseVariable) pv).SourceOrder == Order).ToList() 
                        : null;
                }
            }

            /// <summary>
            /// The distinct fields behind the variables this tag declared, or null when it declared
            /// none.
            /// </summary>
            public IReadOnlyList<IFieldPointer> DeclaredFields
            {
                get
                {
                    var vars = DeclaredVariables;
                    return !vars.NullableAny() ? null : vars.Select(static v => v.Field).Distinct().ToList();
                }
            }


            public Dictionary<string, object> OutputAttributes { get; set; }

            /// <summary>
            /// Indices of the scopes this tag declared, in declaration order; DeclareScope appends
            /// to it.
            /// </summary>
            public List<int> ScopeOrders { get; set; } = new();

            /// <summary>
            /// Builds a new list on every access and returns null when the tag declared no scope.
            /// </summary>
            public List<ScopeInfo> Scopes =>
                !ScopeOrders.NullableAny() ? null : ScopeOrders.Select(i => Container._scopeStructure[i]).ToList();

            /// <summary>
            /// Requires a scope. Keeps only the variables whose source tag comes at or before this
            /// tag; for example tag 5 sees a variable declared by tag 3 in the same scope, but not
            /// one declared by tag 7.
            /// </summary>
            public IReadOnlyList<IParseVariable> VisibleVariables
            {
                get
                {
                    var variables = Scope.Visible;
                    return variables != null
                        ? variables.Where(v => v.Source.Order <= Order).ToList()
                        : null;
                }
            }

            public bool IsVariableVisible(string key) => VisibleVariables.NullableAny(v => v.Name == key);


            /// <summary>
            /// Every link is copied as an index and the new container is set, so the copy resolves
            /// parents, pairs and scopes in the cloned structure.
            /// </summary>
            public TagParseInfo Clone(DocumentStructure containerClone)
            {
                var result = new TagParseInfo()
                {
                        Container = containerClone,
                        TagName = TagName,
                        TagId = TagId,
                        HasPlainText = HasPlainText,
                        Order = Order,
                        Depth = Depth,
                        IsOpened = IsOpened,
                        IsClosing = IsClosing,
                        ParentOrder = ParentOrder,
                        PairOrder = PairOrder,
                        BlockType = BlockType,
                        ScopeOrder = ScopeOrder,
                        OutputAttributes = OutputAttributes.MixedClone<string, object>(),
                        ScopeOrders = ScopeOrders.MixedClone()?.ToList()
                    };
                return result;
            }


            #region IEquatable


            /// <summary>
            /// Tags compare by Order alone, and a null argument is never equal.
            /// </summary>
            public bool Equals(ITagParseInfo other) => Order == other?.Order;


            #endregion
        }


        #endregion
    }
}
