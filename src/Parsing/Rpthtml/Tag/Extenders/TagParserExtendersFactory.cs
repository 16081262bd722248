/*
 * Collects the registered tag parser extenders and hands out the ones whose ExpandsTagParser
 * equals the calling parser type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Extenders
{
    public class TagParserExtendersFactory : ITagParserExtendersFactory
    {
        private readonly List<ITagParserExtender> _extenders;
        
        public TagParserExtendersFactory(IEnumerable<ITagParserExtender> extenders = null)
        {
            // The list is sorted by the target parser's type name, and it stays null when no
            // extenders are supplied.
            _extenders = extenders?.OrderBy(p => p.ExpandsTagParser.Name).ToList();
        }
        
        public IEnumerable<ITagParserExtender> TryGetExtenders(Type caller)
        {
            // This is exact type equality, so extenders of a base parser do not match a derived
            // caller; the result is null when the list is null.
            return _extenders?.Where(p => p.ExpandsTagParser == caller);
        }
    }
}
