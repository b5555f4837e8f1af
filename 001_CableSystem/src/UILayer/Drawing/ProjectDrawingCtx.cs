using CS.BusinessLayer.Localization;
using CS.BusinessLayer.Model;

namespace CS.UILayer
{
    /// <summary>
    /// Drawing side of the open project: hands out the transit contexts that the specification pages draw.
    /// </summary>
    public class ProjectDrawingCtx
    {
        public ProjectDrawingCtx(Project project)
        {
            Project = project;
        }

        public Project Project { get; }

        /// <summary>
        /// A context for a specification page: its modules are labelled in the page's language.
        /// </summary>
        public TransitDrawingCtx GetTransitSpecCtx(Transit transit, Language language)
        {
            return new TransitDrawingCtx(transit) { Language = language };
        }
    }
}
