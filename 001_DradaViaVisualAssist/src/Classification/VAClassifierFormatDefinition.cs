/*
 * Declares the editor text formats that the extension's classification type names map to: each
 * sealed class is exported through MEF as an EditorFormatDefinition, tied to one classification
 * name string, and its constructor sets the default display name, colours or boldness. The editor
 * discovers these exports itself, and nothing in this code creates them; any span tagged with one
 * of these name strings gets the matching look. Order attributes rank the formats against each
 * other and against the editor's own formats, which decides whose look wins where spans overlap.
 * UserVisible(true) formats are offered to the user for change, while hidden ones keep the values
 * set here. Only the custom build-output format reads a runtime setting; all others use fixed
 * values.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Media;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using System.Windows.Controls;


namespace DradaVia.VisualAssist.Classification
{
    #region Format definition for namespaces (tooltip 11l)
    /// <summary>
    /// Hidden, low-priority format: Before = Priority.Default ranks it under the default language
    /// formats where both apply, and UserVisible(false) keeps it out of the user's options list, so
    /// the colour below cannot be changed there.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_type_namespace_tt_11l")]
    [Name("VA Namespace (tooltip 11l)")]
    [Order(Before = Priority.Default)]
    [UserVisible(false)]
    internal sealed class VaNamespaceTooltip11lFormat : ClassificationFormatDefinition
    {
        /// <summary>
        /// The constructor is the only place the defaults are set; DisplayName repeats the Name
        /// attribute text here.
        /// </summary>
        internal VaNamespaceTooltip11lFormat()
        {
            this.DisplayName = "VA Namespace (tooltip 11l)";
            // Color.FromRgb takes red, green and blue bytes and gives a fully opaque colour.
            this.ForegroundColor = System.Windows.Media.Color.FromRgb(33, 111, 133);
        }
    }
    #endregion

    #region Format definition for enum members (tooltip 11l)
    /// <summary>
    /// Same pattern as the namespace format above, for the enum-member name string; the colour (47,
    /// 79, 79) also appears in two later enum-member formats, each set on its own, so changing one
    /// leaves the others as they are.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_type_enum_member_tt_11l")]
    [Name("VA Enum Member (tooltip 11l)")]
    [Order(Before = Priority.Default)]
    [UserVisible(false)]
    internal sealed class VaEnumMemberTooltip11lFormat : ClassificationFormatDefinition
    {
        internal VaEnumMemberTooltip11lFormat()
        {
            this.DisplayName = "VA Enum Member (tooltip 11l)";
            this.ForegroundColor = System.Windows.Media.Color.FromRgb(47, 79, 79);
        }
    }
    #endregion

    #region Format definition for macros (tooltip 11l)
    /// <summary>
    /// The export is linked to its classification by the ClassificationType string, not by the
    /// class name, so this class serves the vax_type_macro_tt_11l name.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_type_macro_tt_11l")]
    [Name("VA Macro (tooltip 11l)")]
    [Order(Before = Priority.Default)]
    [UserVisible(false)]
    internal sealed class VaMacroFormat : ClassificationFormatDefinition
    {
        internal VaMacroFormat()
        {
            this.DisplayName = "VA Macro (tooltip 11l)";
            this.ForegroundColor = System.Windows.Media.Color.FromRgb(111, 0, 138);
        }
    }
    #endregion

    #region Format definition for namespaces (tooltip 11d)
    /// <summary>
    /// The 11d formats mirror the 11l ones with other colours; the name strings differ only in
    /// suffix, so which colour a span gets depends only on which of the two strings it is tagged
    /// with.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_type_namespace_tt_11d")]
    [Name("VA Namespace (tooltip 11d)")]
    [Order(Before = Priority.Default)]
    [UserVisible(false)]
    internal sealed class VaNamespaceTooltip11dFormat : ClassificationFormatDefinition
    {
        internal VaNamespaceTooltip11dFormat()
        {
            this.DisplayName = "VA Namespace (tooltip 11d)";
            this.ForegroundColor = System.Windows.Media.Color.FromRgb(184, 215, 163);
        }
    }
    #endregion

    #region Format definition for enum members (tooltip 11d)
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_type_enum_member_tt_11d")]
    [Name("VA Enum Member (tooltip 11d)")]
    [Order(Before = Priority.Default)]
    [UserVisible(false)]
    internal sealed class VaEnumMemberTooltip11dFormat : ClassificationFormatDefinition
    {
        internal VaEnumMemberTooltip11dFormat()
        {
            this.DisplayName = "VA Enum Member (tooltip 11d)";
            this.ForegroundColor = System.Windows.Media.Color.FromRgb(185, 119, 30);
        }
    }
    #endregion

    #region Format definition for macros (tooltip 11d)
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_type_macro_tt_11d")]
    [Name("VA Macro (tooltip 11d)")]
    [Order(Before = Priority.Default)]
    [UserVisible(false)]
    internal sealed class VaMacroTooltip11dFormat : ClassificationFormatDefinition
    {
        internal VaMacroTooltip11dFormat()
        {
            this.DisplayName = "VA Macro (tooltip 11d)";
            this.ForegroundColor = System.Windows.Media.Color.FromRgb(189, 99, 197);
        }
    }
    #endregion

    #region Format definition for namespaces
    /// <summary>
    /// User-visible format ordered after the editor's "Formal Language Priority" format and before
    /// "MarkerPlaceholder", so it ranks above ordinary language colouring but below markers;
    /// because it is listed for the user, a colour the user stores replaces the blue set below.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_type_namespace")]
    [Name("VA Namespace")]
    [Order(After = "Formal Language Priority", Before = "MarkerPlaceholder")]
    [UserVisible(true)]
    internal sealed class VaNamespaceFormat : ClassificationFormatDefinition
    {
        internal VaNamespaceFormat()
        {
            this.DisplayName = "VA Namespace";
            this.ForegroundColor = System.Windows.Media.Color.FromRgb(0, 0, 255);
        }
    }
    #endregion

    #region Format definition for namespaces (tooltip)
    /// <summary>
    /// Same blue as VaNamespaceFormat, but hidden and at low priority, so a user change to the
    /// visible namespace format does not carry over to this one.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_type_namespace_tt")]
    [Name("VA Namespace (tooltip)")]
    [Order(Before = Priority.Default)]
    [UserVisible(false)]
    internal sealed class VaNamespaceTooltipFormat : ClassificationFormatDefinition
    {
        internal VaNamespaceTooltipFormat()
        {
            this.DisplayName = "VA Namespace (tooltip)";
            this.ForegroundColor = System.Windows.Media.Color.FromRgb(0, 0, 255);
        }
    }
    #endregion

    #region Format definition for enum members
    /// <summary>
    /// Visible counterpart of the hidden enum-member formats, ranked like VaNamespaceFormat between
    /// "Formal Language Priority" and "MarkerPlaceholder".
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_type_enum_member")]
    [Name("VA Enum Member")]
    [Order(After = "Formal Language Priority", Before = "MarkerPlaceholder")]
    [UserVisible(true)]
    internal sealed class VaEnumMemberFormat : ClassificationFormatDefinition
    {
        internal VaEnumMemberFormat()
        {
            this.DisplayName = "VA Enum Member";
            this.ForegroundColor = System.Windows.Media.Color.FromRgb(47, 79, 79);
        }
    }
    #endregion

    #region Format definition for enum members (tooltip)
    /// <summary>
    /// Hidden copy of the enum-member colour; it keeps (47, 79, 79) even if the user recolours the
    /// visible format.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_type_enum_member_tt")]
    [Name("VA Enum Member (tooltip)")]
    [Order(Before = Priority.Default)]
    [UserVisible(false)]
    internal sealed class VaEnumMemberTooltipFormat : ClassificationFormatDefinition
    {
        internal VaEnumMemberTooltipFormat()
        {
            this.DisplayName = "VA Enum Member (tooltip)";
            this.ForegroundColor = System.Windows.Media.Color.FromRgb(47, 79, 79);
        }
    }
    #endregion

    #region Format definition for brace matching
    /// <summary>
    /// Ranked after Priority.High, so it sits above formats ordered at or below that level and its
    /// bold black wins over their look where they cover the same brace.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_type_brace_matching")]
    [Name("VA Brace Matching")]
    [Order(After = Priority.High)]
    [UserVisible(true)]
    internal sealed class VaBraceMatchingFormat : ClassificationFormatDefinition
    {
        internal VaBraceMatchingFormat()
        {
            this.DisplayName = "VA Brace Matching";
            // Bold is set alongside the colour, so the brace still stands out where the
            // surrounding text is already black.
            this.IsBold = true;
            this.ForegroundColor = Colors.Black;
        }
    }
    #endregion

    #region Format definition for misplaced braces
    /// <summary>
    /// Same rank as brace matching and differing only in its red colour; these attributes set no
    /// order between the two, so neither is placed above the other by this code.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_type_brace_error")]
    [Name("VA Brace Error")]
    [Order(After = Priority.High)]
    [UserVisible(true)]
    internal sealed class VaBraceErrorFormat : ClassificationFormatDefinition
    {
        internal VaBraceErrorFormat()
        {
            this.DisplayName = "VA Brace Error";
            this.IsBold = true;
            this.ForegroundColor = Colors.Red;
        }
    }
    #endregion

    #region Find Reference

    /// <summary>
    /// Sets only a background, so the text keeps the foreground coming from the language formats
    /// under it.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_type_find_ref")]
    [Name("VA Find Reference")]
    [Order(After = "Formal Language Priority", Before = "MarkerPlaceholder")]
    [UserVisible(true)]
    internal sealed class VaFindReferenceFormat : ClassificationFormatDefinition
    {
        internal VaFindReferenceFormat()
        {
            this.DisplayName = "VA Find Reference";
            this.BackgroundColor = System.Windows.Media.Color.FromRgb(224, 255, 255);            
        }
    }

    /// <summary>
    /// Same rank as the plain find-reference format; only the background colour tells the two name
    /// strings apart.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_type_find_ref_modified")]
    [Name("VA Find Reference (Modified)")]
    [Order(After = "Formal Language Priority", Before = "MarkerPlaceholder")]
    [UserVisible(true)]
    internal sealed class VaFindReferenceModifiedFormat : ClassificationFormatDefinition
    {
        internal VaFindReferenceModifiedFormat()
        {
            this.DisplayName = "VA Find Reference (Modified)";
            this.BackgroundColor = System.Windows.Media.Color.FromRgb(255, 228, 225);            
        }
    }

    /// <summary>
    /// Ordered after Priority.Default rather than after "Formal Language Priority", but still
    /// before "MarkerPlaceholder"; its background (255, 255, 183) is the same one
    /// VaBuildOutputFormat uses.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_type_find_result")]
    [Name("VA Find Result")]
    [Order(After = Priority.Default, Before = "MarkerPlaceholder")]
    [UserVisible(true)]
    internal sealed class VaFindResultFormat : ClassificationFormatDefinition
    {
        internal VaFindResultFormat()
        {
            this.DisplayName = "VA Find Result";
            this.BackgroundColor = System.Windows.Media.Color.FromRgb(255, 255, 183);            
        }
    }
    #endregion

    #region Hashtags
    /// <summary>
    /// Ranked after Priority.High like the brace formats, and both bold and green, so it shows over
    /// ordinary language colouring.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_type_hashtag")]
    [Name("VA Hashtag")]
    [Order(After = Priority.High)]
    [UserVisible(true)]
    internal sealed class VaHashtagFormat : ClassificationFormatDefinition
    {
        internal VaHashtagFormat()
        {
            this.DisplayName = "VA Hashtag";
            this.ForegroundColor = Colors.Green;
            this.IsBold = true;
        }
    }
    #endregion

    #region Build Output

    /// <summary>
    /// The only format here ordered after "MarkerPlaceholder", which ranks it above the markers; it
    /// sets black text as well as the background so the text stays readable whatever colour lies
    /// under it.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_type_build_output")]
    [Name("VA Build Output")]
    [Order(After = "MarkerPlaceholder")]
    [UserVisible(false)]
    internal sealed class VaBuildOutputFormat : ClassificationFormatDefinition
    {
        internal VaBuildOutputFormat()
        {
            this.DisplayName = "VA Build Output";
            this.BackgroundColor = System.Windows.Media.Color.FromRgb(255, 255, 183);
            this.ForegroundColor = System.Windows.Media.Color.FromRgb(0, 0, 0);
        }
    }

    /// <summary>
    /// Background only, hidden and at low priority, so the foreground comes from whatever formats
    /// rank above or below it.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_type_build_output_alt")]
    [Name("VA Build Output (alt)")]
    [Order(Before = Priority.Default)]
    [UserVisible(false)]
    internal sealed class VaBuildOutputAltFormat : ClassificationFormatDefinition
    {
        internal VaBuildOutputAltFormat()
        {
            this.DisplayName = "VA Build Output (alt)";
            this.BackgroundColor = System.Windows.Media.Color.FromRgb(80, 80, 32);
        }
    }
    
    /// <summary>
    /// Its background comes from a runtime setting instead of a constant; when the setting is -1 or
    /// cannot be read, only the display name is set and no background is given.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_type_build_output_custom")]
    [Name("VA Build Output (custom)")]
    [Order(Before = Priority.Default)]
    [UserVisible(false)]
    internal sealed class VaBuildOutputCustomFormat : ClassificationFormatDefinition
    {
        internal VaBuildOutputCustomFormat()
        {
            this.DisplayName = "VA Build Output (custom)";
            try
            {
                // Read once, when the editor builds this instance, so the colour reflects the
                // setting at that moment; any exception from getting the service or its settings
                // lands in the empty catch below and leaves the format without a background.
                int c = Interop.VaManagedService.Get().Settings.ColorBuildOutputBg;
                // -1 is taken as no colour chosen and leaves BackgroundColor unset.
                if (c != -1)
                {
                    // Bytes are taken low first: bits 0 to 7 give red, 8 to 15 green, 16 to 23
                    // blue, and higher bits are dropped. Example: c = 0x00336699 gives red 0x99 =
                    // 153, green 0x66 = 102, blue 0x33 = 51, so FromRgb(153, 102, 51).
                    this.BackgroundColor = System.Windows.Media.Color.FromRgb((byte)((c >> 0) & 0xff), (byte)((c >> 8) & 0xff), (byte)((c >> 16) & 0xff));
                }
            }
            catch (Exception)
            {
            }
        }
    }
    #endregion

    #region Dummy Format Definitions

    /// <summary>
    /// Carries no display name or colour, only bold weight, so text tagged vax_dummy1 keeps its
    /// colour from other formats; the ten that follow repeat this for vax_dummy2 through
    /// vax_dummy11.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_dummy1")]
    [Name("vax_format_dummy1")]
    [Order(After = Priority.Default)]
    [UserVisible(false)]
    internal sealed class BoldPlaceholderOne : ClassificationFormatDefinition
    {
        /// <summary>
        /// Only IsBold is set; leaving the other properties alone keeps them from overriding
        /// anything.
        /// </summary>
        internal BoldPlaceholderOne()
        {
            this.IsBold = true;
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_dummy2")]
    [Name("vax_format_dummy2")]
    [Order(After = Priority.Default)]
    [UserVisible(false)]
    internal sealed class BoldPlaceholderTwo : ClassificationFormatDefinition
    {
        internal BoldPlaceholderTwo()
        {
            this.IsBold = true;
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_dummy3")]
    [Name("vax_format_dummy3")]
    [Order(After = Priority.Default)]
    [UserVisible(false)]
    internal sealed class BoldPlaceholderThree : ClassificationFormatDefinition
    {
        internal BoldPlaceholderThree()
        {
            this.IsBold = true;
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_dummy4")]
    [Name("vax_format_dummy4")]
    [Order(After = Priority.Default)]
    [UserVisible(false)]
    internal sealed class BoldPlaceholderFour : ClassificationFormatDefinition
    {
        internal BoldPlaceholderFour()
        {
            this.IsBold = true;
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_dummy5")]
    [Name("vax_format_dummy5")]
    [Order(After = Priority.Default)]
    [UserVisible(false)]
    internal sealed class BoldPlaceholderFive : ClassificationFormatDefinition
    {
        internal BoldPlaceholderFive()
        {
            this.IsBold = true;
        }
    }

    /// <summary>
    /// Same bold-only shape; each dummy entry uses its own Name and its own classification string.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_dummy6")]
    [Name("vax_format_dummy6")]
    [Order(After = Priority.Default)]
    [UserVisible(false)]
    internal sealed class BoldPlaceholderSix : ClassificationFormatDefinition
    {
        internal BoldPlaceholderSix()
        {
            this.IsBold = true;
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_dummy7")]
    [Name("vax_format_dummy7")]
    [Order(After = Priority.Default)]
    [UserVisible(false)]
    internal sealed class BoldPlaceholderSeven : ClassificationFormatDefinition
    {
        internal BoldPlaceholderSeven()
        {
            this.IsBold = true;
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_dummy8")]
    [Name("vax_format_dummy8")]
    [Order(After = Priority.Default)]
    [UserVisible(false)]
    internal sealed class BoldPlaceholderEight : ClassificationFormatDefinition
    {
        internal BoldPlaceholderEight()
        {
            this.IsBold = true;
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_dummy9")]
    [Name("vax_format_dummy9")]
    [Order(After = Priority.Default)]
    [UserVisible(false)]
    internal sealed class BoldPlaceholderNine : ClassificationFormatDefinition
    {
        internal BoldPlaceholderNine()
        {
            this.IsBold = true;
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_dummy10")]
    [Name("vax_format_dummy10")]
    [Order(After = Priority.Default)]
    [UserVisible(false)]
    internal sealed class BoldPlaceholderTen : ClassificationFormatDefinition
    {
        internal BoldPlaceholderTen()
        {
            this.IsBold = true;
        }
    }

    /// <summary>
    /// Last of the eleven bold-only entries, ordered after Priority.Default like the rest.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "vax_dummy11")]
    [Name("vax_format_dummy11")]
    [Order(After = Priority.Default)]
    [UserVisible(false)]
    internal sealed class BoldPlaceholderEleven : ClassificationFormatDefinition
    {
        internal BoldPlaceholderEleven()
        {
            this.IsBold = true;
        }
    }
    #endregion

    #region keyword tooltip hack
    /// <summary>
    /// Hidden, low-priority format whose classification name has no vax_ prefix; the number,
    /// operator, string, text and comment formats below follow the same shape, all with the 11d
    /// suffix and fixed colours.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "keyword_tt_11d")]
    [Name("keyword (tooltip 11d)")]
    [Order(Before = Priority.Default)]
    [UserVisible(false)]
    internal sealed class KeywordTooltip11dFormat : ClassificationFormatDefinition
    {
        internal KeywordTooltip11dFormat()
        {
            this.DisplayName = "keyword (tooltip 11d)";
            // Fixed (86, 156, 214); being hidden, it does not follow the user's own keyword
            // colour.
            this.ForegroundColor = System.Windows.Media.Color.FromRgb(86, 156, 214);
        }
    }
    #endregion

    #region number tooltip hack
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "number_tt_11d")]
    [Name("number (tooltip 11d)")]
    [Order(Before = Priority.Default)]
    [UserVisible(false)]
    internal sealed class NumberTooltip11dFormat : ClassificationFormatDefinition
    {
        internal NumberTooltip11dFormat()
        {
            this.DisplayName = "number (tooltip 11d)";
            // Fixed (181, 206, 168) for spans tagged number_tt_11d.
            this.ForegroundColor = System.Windows.Media.Color.FromRgb(181, 206, 168);
        }
    }
    #endregion

    #region operator tooltip hack
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "operator_tt_11d")]
    [Name("operator (tooltip 11d)")]
    [Order(Before = Priority.Default)]
    [UserVisible(false)]
    internal sealed class OperatorTooltip11dFormat : ClassificationFormatDefinition
    {
        internal OperatorTooltip11dFormat()
        {
            this.DisplayName = "operator (tooltip 11d)";
            // Grey, with red, green and blue all at 180.
            this.ForegroundColor = System.Windows.Media.Color.FromRgb(180, 180, 180);
        }
    }
    #endregion

    #region string tooltip hack
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "string_tt_11d")]
    [Name("string (tooltip 11d)")]
    [Order(Before = Priority.Default)]
    [UserVisible(false)]
    internal sealed class StringTooltip11dFormat : ClassificationFormatDefinition
    {
        internal StringTooltip11dFormat()
        {
            this.DisplayName = "string (tooltip 11d)";
            // Fixed (214, 157, 133) for spans tagged string_tt_11d.
            this.ForegroundColor = System.Windows.Media.Color.FromRgb(214, 157, 133);
        }
    }
    #endregion

    #region identifier tooltip hack
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "text_tt_11d")]
    [Name("text (tooltip 11d)")]
    [Order(Before = Priority.Default)]
    [UserVisible(false)]
    internal sealed class TextTooltip11dFormat : ClassificationFormatDefinition
    {
        internal TextTooltip11dFormat()
        {
            this.DisplayName = "text (tooltip 11d)";
            // (220, 220, 220) is a light grey, the brightest colour in this group of 11d formats.
            this.ForegroundColor = System.Windows.Media.Color.FromRgb(220, 220, 220);
        }
    }
    #endregion

    #region comment tooltip hack
    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = "comment_tt_11d")]
    [Name("comment (tooltip 11d)")]
    [Order(Before = Priority.Default)]
    [UserVisible(false)]
    internal sealed class CommentTooltip11dFormat : ClassificationFormatDefinition
    {
        internal CommentTooltip11dFormat()
        {
            this.DisplayName = "comment (tooltip 11d)";
            // Fixed (96, 139, 78) for spans tagged comment_tt_11d; like the others here it is set
            // only in this constructor.
            this.ForegroundColor = System.Windows.Media.Color.FromRgb(96, 139, 78);
        }
    }
    #endregion

}
