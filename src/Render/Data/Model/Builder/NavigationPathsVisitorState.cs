/*
 * Carries NavigationPathsVisitor's two path-building flags alongside the inherited list of result
 * strings.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;

namespace Briraria.Platform.PrintService.Render.Data.Model.Builder;

public class NavigationPathsVisitorState : DTCVisitorStateList<string>
{
    public bool SourceIncludedInPath { get; init; }
    public bool SourceMustBeNavigation { get; init; } = true;

    /// <summary>
    /// Defaults: the source must be a navigation and is left out of paths.
    /// </summary>
    public NavigationPathsVisitorState(bool sourceMustBeNavigation = true, bool sourceIncludedInPath = false)
    {
        SourceMustBeNavigation = sourceMustBeNavigation;
        SourceIncludedInPath = sourceIncludedInPath;
    }
}
