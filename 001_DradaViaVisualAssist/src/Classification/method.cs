/*
 * Colors method names with four formats. A user-visible one in dark red (136,0,0) is ordered
 * between "Formal Language Priority" and "MarkerPlaceholder". Hidden tooltip, tooltip 11l and
 * tooltip 11d formats rank before Priority.Default, and each is tied to its own classification
 * type.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using System.Windows.Media;

#pragma warning disable 169, 414

namespace DradaVia.VisualAssist.Classification
{
	// ---- Methods

	[Order(After = "Formal Language Priority", Before = "MarkerPlaceholder")]
	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_method")]
	[Name("VA Method")]
	[UserVisible(true)]
	internal sealed class MethodFormat : ClassificationFormatDefinition
	{
		internal MethodFormat()
		{
			// DisplayName is the label users see for this entry; it matches the Name attribute,
			// but the two are set separately and must be kept in step by hand.
			this.DisplayName = "VA Method";
			this.ForegroundColor = Color.FromRgb(136, 0, 0);
		}
	}

	[Order(Before = Priority.Default)]
	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_method_tt")]
	[Name("VA Method (tooltip)")]
	[UserVisible(false)]
	internal sealed class MethodTooltipFormat : ClassificationFormatDefinition
	{
		internal MethodTooltipFormat()
		{
			this.DisplayName = "VA Method (tooltip)";
			this.ForegroundColor = Color.FromRgb(136, 0, 0);
		}
	}

	[Order(Before = Priority.Default)]
	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_method_tt_11l")]
	[Name("VA Method (tooltip 11l)")]
	[UserVisible(false)]
	internal sealed class MethodTooltip11lFormat : ClassificationFormatDefinition
	{
		internal MethodTooltip11lFormat()
		{
			this.DisplayName = "VA Method (tooltip 11l)";
			// The plain tooltip and the 11l tooltip both keep the base dark red; only 11d differs.
			this.ForegroundColor = Color.FromRgb(136, 0, 0);
		}
	}

	[Order(Before = Priority.Default)]
	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_method_tt_11d")]
	[Name("VA Method (tooltip 11d)")]
	[UserVisible(false)]
	internal sealed class MethodTooltip11dFormat : ClassificationFormatDefinition
	{
		internal MethodTooltip11dFormat()
		{
			this.DisplayName = "VA Method (tooltip 11d)";
			// The 11d variant switches to orange (255,128,0); Color.FromRgb gives every color in
			// these files full opacity.
			this.ForegroundColor = Color.FromRgb(255, 128, 0);
		}
	}
}
