/*
 * Exports twenty italic editor formats, each drawing its spans in one Cascadia face. There are
 * four families (Cascadia Code, Cascadia Code PL, Cascadia Mono, Cascadia Mono PL), and each comes
 * in regular, ExtraLight, Light, SemiBold and SemiLight. The editor's format map finds each class
 * through its MEF Export. It applies the class to any span tagged with the classification type
 * named in the ClassificationType attribute, so a classifier picks a face just by choosing one of
 * these type names. Every class follows one pattern: the type name and the Name differ only in
 * their type/format prefix, the order is After Priority.High, and UserVisible(false) hides the
 * class from users.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using System.Windows.Media;

#pragma warning disable 169, 414

namespace DradaVia.VisualAssist.Classification
{
	/// <summary>
	/// Order is placed after Priority.High, so when formats are merged for a span, this face
	/// outranks formats at default and high priority that set the same properties.
	/// </summary>
	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_italic_cascadia_code")]
	[Name("vax_format_italic_cascadia_code")]
	[UserVisible(false)]
	[Order(After = Priority.High)]
	internal sealed class ItalicCascadiaCodeFormat : ClassificationFormatDefinition
	{
		/// <summary>
		/// Unlike the italic format defined beside the bold one, which keeps the editor's font,
		/// each constructor here also sets FontTypeface, so tagged text changes face as well as
		/// style.
		/// </summary>
		internal ItalicCascadiaCodeFormat()
		{
			IsItalic = true;
			// Typeface(string) builds a face from a family name with normal weight and stretch.
			// The weight therefore lives in the family string, and the result depends on a font of
			// exactly that name being installed.
			FontTypeface = new Typeface("Cascadia Code Oblique");
		}
	}

	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_italic_cascadia_code_extralight")]
	[Name("vax_format_italic_cascadia_code_extralight")]
	[UserVisible(false)]
	[Order(After = Priority.High)]
	internal sealed class ItalicCascadiaCodeExtraLightFormat : ClassificationFormatDefinition
	{
		/// <summary>
		/// ExtraLight variant: only the type name, the Name and the family string differ from the
		/// regular block above, and each of them carries the weight suffix.
		/// </summary>
		internal ItalicCascadiaCodeExtraLightFormat()
		{
			IsItalic = true;
			FontTypeface = new Typeface("Cascadia Code ExtraLight Oblique");
		}
	}
	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_italic_cascadia_code_light")]
	[Name("vax_format_italic_cascadia_code_light")]
	[UserVisible(false)]
	[Order(After = Priority.High)]
	internal sealed class ItalicCascadiaCodeLightFormat : ClassificationFormatDefinition
	{
		internal ItalicCascadiaCodeLightFormat()
		{
			IsItalic = true;
			// The Light weight comes from the family name alone, not from a FontWeight value.
			FontTypeface = new Typeface("Cascadia Code Light Oblique");
		}
	}

	/// <summary>
	/// SemiBold is the only weight in each group that is heavier than regular; the other three
	/// variants are lighter.
	/// </summary>
	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_italic_cascadia_code_semibold")]
	[Name("vax_format_italic_cascadia_code_semibold")]
	[UserVisible(false)]
	[Order(After = Priority.High)]
	internal sealed class ItalicCascadiaCodeSemiBoldFormat : ClassificationFormatDefinition
	{
		internal ItalicCascadiaCodeSemiBoldFormat()
		{
			IsItalic = true;
			FontTypeface = new Typeface("Cascadia Code SemiBold Oblique");
		}
	}
	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_italic_cascadia_code_semilight")]
	[Name("vax_format_italic_cascadia_code_semilight")]
	[UserVisible(false)]
	[Order(After = Priority.High)]
	internal sealed class ItalicCascadiaCodeSemiLightFormat : ClassificationFormatDefinition
	{
		/// <summary>
		/// SemiLight closes the Cascadia Code group; the next group repeats the same five weights
		/// for the PL family names.
		/// </summary>
		internal ItalicCascadiaCodeSemiLightFormat()
		{
			IsItalic = true;
			FontTypeface = new Typeface("Cascadia Code SemiLight Oblique");
		}
	}

	// ====
	// CASCADIA CODE PL
	// ====

	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_italic_cascadia_code_pl")]
	[Name("vax_format_italic_cascadia_code_pl")]
	[UserVisible(false)]
	[Order(After = Priority.High)]
	internal sealed class ItalicCascadiaCodePlFormat : ClassificationFormatDefinition
	{
		/// <summary>
		/// In the PL group the family string puts "PL" after the base name and before any weight,
		/// just as the type names insert "_pl" before the weight suffix.
		/// </summary>
		internal ItalicCascadiaCodePlFormat()
		{
			IsItalic = true;
			FontTypeface = new Typeface("Cascadia Code PL Oblique");
		}
	}

	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_italic_cascadia_code_pl_extralight")]
	[Name("vax_format_italic_cascadia_code_pl_extralight")]
	[UserVisible(false)]
	[Order(After = Priority.High)]
	internal sealed class ItalicCascadiaCodePlExtraLightFormat : ClassificationFormatDefinition
	{
		/// <summary>
		/// Each constructor sets only IsItalic and FontTypeface, so color and size still come from
		/// other formats applied to the same span.
		/// </summary>
		internal ItalicCascadiaCodePlExtraLightFormat()
		{
			IsItalic = true;
			FontTypeface = new Typeface("Cascadia Code PL ExtraLight Oblique");
		}
	}
	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_italic_cascadia_code_pl_light")]
	[Name("vax_format_italic_cascadia_code_pl_light")]
	[UserVisible(false)]
	[Order(After = Priority.High)]
	internal sealed class ItalicCascadiaCodePlLightFormat : ClassificationFormatDefinition
	{
		internal ItalicCascadiaCodePlLightFormat()
		{
			IsItalic = true;
			// Light PL variant; its string differs from the Cascadia Code Light one only by the
			// inserted PL token.
			FontTypeface = new Typeface("Cascadia Code PL Light Oblique");
		}
	}

	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_italic_cascadia_code_pl_semibold")]
	[Name("vax_format_italic_cascadia_code_pl_semibold")]
	[UserVisible(false)]
	[Order(After = Priority.High)]
	internal sealed class ItalicCascadiaCodePlSemiBoldFormat : ClassificationFormatDefinition
	{
		/// <summary>
		/// SemiBold PL variant, the heaviest face in this group.
		/// </summary>
		internal ItalicCascadiaCodePlSemiBoldFormat()
		{
			IsItalic = true;
			FontTypeface = new Typeface("Cascadia Code PL SemiBold Oblique");
		}
	}
	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_italic_cascadia_code_pl_semilight")]
	[Name("vax_format_italic_cascadia_code_pl_semilight")]
	[UserVisible(false)]
	[Order(After = Priority.High)]
	internal sealed class ItalicCascadiaCodePlSemiLightFormat : ClassificationFormatDefinition
	{
		/// <summary>
		/// SemiLight PL variant, last of the Cascadia Code PL group.
		/// </summary>
		internal ItalicCascadiaCodePlSemiLightFormat()
		{
			IsItalic = true;
			FontTypeface = new Typeface("Cascadia Code PL SemiLight Oblique");
		}
	}

	// ----
	// CASCADIA MONO ----

	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_italic_cascadia_mono")]
	[Name("vax_format_italic_cascadia_mono")]
	[UserVisible(false)]
	[Order(After = Priority.High)]
	internal sealed class ItalicCascadiaMonoFormat : ClassificationFormatDefinition
	{
		/// <summary>
		/// Cascadia Mono group: the same five weights, with "mono" in place of "code" in the type
		/// and format names and "Mono" in the family string.
		/// </summary>
		internal ItalicCascadiaMonoFormat()
		{
			IsItalic = true;
			FontTypeface = new Typeface("Cascadia Mono Oblique");
		}
	}

	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_italic_cascadia_mono_extralight")]
	[Name("vax_format_italic_cascadia_mono_extralight")]
	[UserVisible(false)]
	[Order(After = Priority.High)]
	internal sealed class ItalicCascadiaMonoExtraLightFormat : ClassificationFormatDefinition
	{
		internal ItalicCascadiaMonoExtraLightFormat()
		{
			IsItalic = true;
			// A span gets this ExtraLight Mono face only when it is tagged with the matching
			// vax_type_italic_cascadia_mono_extralight type.
			FontTypeface = new Typeface("Cascadia Mono ExtraLight Oblique");
		}
	}

	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_italic_cascadia_mono_light")]
	[Name("vax_format_italic_cascadia_mono_light")]
	[UserVisible(false)]
	[Order(After = Priority.High)]
	internal sealed class ItalicCascadiaMonoLightFormat : ClassificationFormatDefinition
	{
		internal ItalicCascadiaMonoLightFormat()
		{
			IsItalic = true;
			// Light Mono variant; like every class here it has no color of its own.
			FontTypeface = new Typeface("Cascadia Mono Light Oblique");
		}
	}
	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_italic_cascadia_mono_semibold")]
	[Name("vax_format_italic_cascadia_mono_semibold")]
	[UserVisible(false)]
	[Order(After = Priority.High)]
	internal sealed class ItalicCascadiaMonoSemiBoldFormat : ClassificationFormatDefinition
	{
		internal ItalicCascadiaMonoSemiBoldFormat()
		{
			IsItalic = true;
			// SemiBold Mono variant, the one heavier weight of this group.
			FontTypeface = new Typeface("Cascadia Mono SemiBold Oblique");
		}
	}

	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_italic_cascadia_mono_semilight")]
	[Name("vax_format_italic_cascadia_mono_semilight")]
	[UserVisible(false)]
	[Order(After = Priority.High)]
	internal sealed class ItalicCascadiaMonoSemiLightFormat : ClassificationFormatDefinition
	{
		internal ItalicCascadiaMonoSemiLightFormat()
		{
			IsItalic = true;
			// SemiLight Mono variant, last of the Cascadia Mono group.
			FontTypeface = new Typeface("Cascadia Mono SemiLight Oblique");
		}
	}

	// ====
	// CASCADIA MONO PL ----

	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_italic_cascadia_mono_pl")]
	[Name("vax_format_italic_cascadia_mono_pl")]
	[UserVisible(false)]
	[Order(After = Priority.High)]
	internal sealed class ItalicCascadiaMonoPlFormat : ClassificationFormatDefinition
	{
		/// <summary>
		/// Cascadia Mono PL is the fourth and last family: "_pl" again comes before the weight in
		/// the names, and "PL" comes before it in the family string.
		/// </summary>
		internal ItalicCascadiaMonoPlFormat()
		{
			IsItalic = true;
			FontTypeface = new Typeface("Cascadia Mono PL Oblique");
		}
	}

	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_italic_cascadia_mono_pl_extralight")]
	[Name("vax_format_italic_cascadia_mono_pl_extralight")]
	[UserVisible(false)]
	[Order(After = Priority.High)]
	internal sealed class ItalicCascadiaMonoPlExtraLightFormat : ClassificationFormatDefinition
	{
		internal ItalicCascadiaMonoPlExtraLightFormat()
		{
			IsItalic = true;
			// ExtraLight Mono PL variant.
			FontTypeface = new Typeface("Cascadia Mono PL ExtraLight Oblique");
		}
	}
	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_italic_cascadia_mono_pl_light")]
	[Name("vax_format_italic_cascadia_mono_pl_light")]
	[UserVisible(false)]
	[Order(After = Priority.High)]
	internal sealed class ItalicCascadiaMonoPlLightFormat : ClassificationFormatDefinition
	{
		internal ItalicCascadiaMonoPlLightFormat()
		{
			IsItalic = true;
			// Light Mono PL variant.
			FontTypeface = new Typeface("Cascadia Mono PL Light Oblique");
		}
	}

	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_italic_cascadia_mono_pl_semibold")]
	[Name("vax_format_italic_cascadia_mono_pl_semibold")]
	[UserVisible(false)]
	[Order(After = Priority.High)]
	internal sealed class ItalicCascadiaMonoPlSemiBoldFormat : ClassificationFormatDefinition
	{
		internal ItalicCascadiaMonoPlSemiBoldFormat()
		{
			IsItalic = true;
			// SemiBold Mono PL variant.
			FontTypeface = new Typeface("Cascadia Mono PL SemiBold Oblique");
		}
	}
	[Export(typeof(EditorFormatDefinition))]
	[ClassificationType(ClassificationTypeNames = "vax_type_italic_cascadia_mono_pl_semilight")]
	[Name("vax_format_italic_cascadia_mono_pl_semilight")]
	[UserVisible(false)]
	[Order(After = Priority.High)]
	internal sealed class ItalicCascadiaMonoPlSemiLightFormat : ClassificationFormatDefinition
	{
		internal ItalicCascadiaMonoPlSemiLightFormat()
		{
			IsItalic = true;
			// SemiLight Mono PL variant, the last face in this file.
			FontTypeface = new Typeface("Cascadia Mono PL SemiLight Oblique");
		}
	}
}
