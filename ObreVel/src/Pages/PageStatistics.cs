/*
 * Declares a page deriving from PageBase that adds nothing of its own; applying its template only
 * runs the base class's OnApplyTemplate.
 */
namespace ObreVel.Pages
{
    using System.Windows;
    using System.Windows.Controls;
    using ObreVel.Utilities;

    /// <summary>
    /// PageStatistics
    /// </summary>
    public class PageStatistics : PageBase
    {
        #region Methods

        /// <summary>
        /// OnApplyTemplate
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        #endregion
    }
}
