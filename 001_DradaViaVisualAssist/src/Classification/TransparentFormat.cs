/*
 * Makes spans tagged vax_type_transparent practically invisible, ordered after Priority.Default.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;

#pragma warning disable 169, 414

namespace DradaVia.VisualAssist.Classification
{
	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_transparent")]
	[Name("vax_format_transparent")]
	[UserVisible(false)]
	[Order(After = Priority.Default)]
	internal sealed class TransparentFormat : ClassificationFormatDefinition
	{
		internal TransparentFormat()
		{
			// Both opacities are set just above zero rather than to zero, so the text and its
			// background become nearly fully see-through.
			BackgroundOpacity = 0.00000001;
			ForegroundOpacity = 0.00000001;
		}
	}
}
