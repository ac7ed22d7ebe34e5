using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;

#pragma warning disable 169, 414

namespace DradaVia.VisualAssist.Classification
{
	/// <summary>
	/// Order After Priority.High puts bold above default-priority formats, so it is not overridden
	/// by them.
	/// </summary>
	[Order(After = Priority.High)]
	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_bold")]
	[Name("vax_format_bold")]
	[UserVisible(false)]
	internal sealed class BoldFormat : ClassificationFormatDefinition
	{
		/// <summary>
		/// Only IsBold is set, leaving colour and typeface to other formats applying to the span.
		/// </summary>
		internal BoldFormat()
		{
			IsBold = true;
		}
	}

	/// <summary>
	/// The italic for stable symbols, set like bold: only IsItalic, so the font stays the editor's.
	/// </summary>
	[Order(After = Priority.High)]
	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_italic")]
	[Name("vax_format_italic")]
	[UserVisible(false)]
	internal sealed class ItalicFormat : ClassificationFormatDefinition
	{
		internal ItalicFormat()
		{
			IsItalic = true;
		}
	}
}
