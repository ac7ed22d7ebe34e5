/*
 * Defines the colors for class names with four formats, each bound to its own classification type.
 * One is shown to users and sits between the "Formal Language Priority" and "MarkerPlaceholder"
 * slots. The other three are hidden tooltip variants (plain, 11l and 11d), ranked before
 * Priority.Default.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using System.Windows.Media;

#pragma warning disable 169, 414

namespace DradaVia.VisualAssist.Classification
{
	// ---- Classes (Types)

	[Order(After = "Formal Language Priority", Before = "MarkerPlaceholder")]
	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_class")]
	[Name("VA Class")]
	[UserVisible(true)]
	internal sealed class ClassFormat : ClassificationFormatDefinition
	{
		internal ClassFormat()
		{
			this.DisplayName = "VA Class";
			// Because this format is user visible, this blue is only the default; a color the user
			// sets for "VA Class" replaces it.
			this.ForegroundColor = Color.FromRgb(0, 0, 255);
		}
	}

	[Order(Before = Priority.Default)]
	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_class_tt")]
	[Name("VA Class (tooltip)")]
	[UserVisible(false)]
	internal sealed class ClassTooltipFormat : ClassificationFormatDefinition
	{
		internal ClassTooltipFormat()
		{
			this.DisplayName = "VA Class (tooltip)";
			// Same blue as the visible format, but this is a separate hidden definition, so a
			// user's change to "VA Class" does not reach it.
			this.ForegroundColor = Color.FromRgb(0, 0, 255);
		}
	}

	[Order(Before = Priority.Default)]
	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_class_tt_11l")]
	[Name("VA Class (tooltip 11l)")]
	[UserVisible(false)]
	internal sealed class ClassTooltip11lFormat : ClassificationFormatDefinition
	{
		internal ClassTooltip11lFormat()
		{
			this.DisplayName = "VA Class (tooltip 11l)";
			// The 11l and 11d variants carry their own colors, (33,111,133) here and (255,215,0)
			// below, instead of the base blue.
			this.ForegroundColor = Color.FromRgb(33, 111, 133);
		}
	}

	[Order(Before = Priority.Default)]
	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_class_tt_11d")]
	[Name("VA Class (tooltip 11d)")]
	[UserVisible(false)]
	internal sealed class ClassTooltip11dFormat : ClassificationFormatDefinition
	{
		internal ClassTooltip11dFormat()
		{
			this.DisplayName = "VA Class (tooltip 11d)";
			this.ForegroundColor = Color.FromRgb(255, 215, 0);
		}
	}
}
