/*
 * Colors variable names with a user-visible navy (0,0,128) format ordered between "Formal Language
 * Priority" and "MarkerPlaceholder". Three hidden tooltip formats (plain, 11l and 11d) rank before
 * Priority.Default, so formats at default priority or higher win where they overlap on a span.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using System.Windows.Media;

#pragma warning disable 169, 414

namespace DradaVia.VisualAssist.Classification
{
	// ---- Variables

	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_var")]
	[Name("VA Variable")]
	[UserVisible(true)]
	[Order(After = "Formal Language Priority", Before = "MarkerPlaceholder")]
	internal sealed class VariableFormat : ClassificationFormatDefinition
	{
		internal VariableFormat()
		{
			this.DisplayName = "VA Variable";
			// This navy is only a default; users can recolor the entry under its DisplayName.
			this.ForegroundColor = Color.FromRgb(0, 0, 128);
		}
	}

	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_var_tt")]
	[Name("VA Variable (tooltip)")]
	[UserVisible(false)]
	[Order(Before = Priority.Default)]
	internal sealed class VariableTooltipFormat : ClassificationFormatDefinition
	{
		internal VariableTooltipFormat()
		{
			this.DisplayName = "VA Variable (tooltip)";
			// Being hidden, this format has no user setting of its own, so its navy stays fixed
			// even if the visible variable color is edited.
			this.ForegroundColor = Color.FromRgb(0, 0, 128);
		}
	}


	// ---- Variables, ToolTip, 11l.

	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_var_tt_11l")]
	[Name("VA Variable (tooltip 11l)")]
	[UserVisible(false)]  // This makes them not show up in the Fonts and Colors dialog
	[Order(Before = Priority.Default)]
	internal sealed class VariableTooltip11lFormat : ClassificationFormatDefinition
	{
		internal VariableTooltip11lFormat()
		{
			this.DisplayName = "VA Variable (tooltip 11l)";
			// The 11l tooltip also keeps navy, so three of the four variable formats share
			// (0,0,128).
			this.ForegroundColor = Color.FromRgb(0, 0, 128);
		}
	}


	// ---- Variables, ToolTip, 11d.

	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_var_tt_11d")]
	[Name("VA Variable (tooltip 11d)")]
	[UserVisible(false)]
	[Order(Before = Priority.Default)]
	internal sealed class VariableTooltip11dFormat : ClassificationFormatDefinition
	{
		internal VariableTooltip11dFormat()
		{
			this.DisplayName = "VA Variable (tooltip 11d)";
			// Only the 11d tooltip leaves navy, using (189,183,107).
			this.ForegroundColor = Color.FromRgb(189, 183, 107);
		}
	}
}
