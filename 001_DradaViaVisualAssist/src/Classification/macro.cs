/*
 * Colors macro names purple (160,0,160). One format is user visible and ordered between "Formal
 * Language Priority" and "MarkerPlaceholder"; the other is a hidden tooltip format ordered before
 * Priority.Default.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using System.Windows.Media;

#pragma warning disable 169, 414

namespace DradaVia.VisualAssist.Classification
{
	// ---- Macros

	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_macro")]
	[Name("VA Macro")]
	[UserVisible(true)]
	[Order(After = "Formal Language Priority", Before = "MarkerPlaceholder")]	
	internal sealed class MacroFormat : ClassificationFormatDefinition
	{
		internal MacroFormat()
		{
			this.DisplayName = "VA Macro";
			this.ForegroundColor = Color.FromRgb(160, 0, 160);
		}
	}


	// ---- Macros - ToolTip

	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_macro_tt")]
	[Name("VA Macro (tooltip)")]
	[UserVisible(false)]
	[Order(Before = Priority.Default)]
	internal sealed class MacroTooltipFormat : ClassificationFormatDefinition
	{
		internal MacroTooltipFormat()
		{
			this.DisplayName = "VA Macro (tooltip)";
			// The tooltip format repeats the purple as its own value, so a user recoloring "VA
			// Macro" leaves tooltips purple.
			this.ForegroundColor = Color.FromRgb(160, 0, 160);
		}
	}
}
