/*
 * Chooses the tooltip template for project records. It returns DisplayTooltipTemplate when the
 * record has a description and NotDisplayTooltipTemplate when it is null or empty. Any other item
 * gets the base selector's result.
 */
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICore.Project.Model;

namespace ZALVIRIO.SCADA.UICore.Project.View
{
    internal class TooltipTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(item is ProjectRecord project)) return base.SelectTemplate(item, container);
            return string.IsNullOrEmpty(project.Description) ? NotDisplayTooltipTemplate : DisplayTooltipTemplate;
        }

        public DataTemplate DisplayTooltipTemplate { get; set; }
        public DataTemplate NotDisplayTooltipTemplate { get; set; }
    }
}
