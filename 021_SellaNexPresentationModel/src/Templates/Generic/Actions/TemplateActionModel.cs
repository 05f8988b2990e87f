/*
 * Generic, memberless base for template actions on a VisualModel type T.
 */
using SellaNex.Presentation.Model;

using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Presentation.Model.Templates.Generic.Actions
{
	public class TemplateActionModel<T> : AbstractModel where T : VisualModel
	{
	}
}
