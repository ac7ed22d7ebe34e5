using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;

namespace DradaVia.VisualAssist.Classification
{
    /// <summary>
    /// Each field here only carries a MEF export; the editor creates the classification type from
    /// the Name attribute and never assigns the field, so the name string is the identity that
    /// formats and classifiers must match exactly.
    /// </summary>
    internal static class ClassificationTypes
    {
        #region Class Type Definitions
        /// <summary>Format ID: vax_type_italic</summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_italic")]
        // This classification is used for italic.
        internal static ClassificationTypeDefinition ItalicType;

        /// <summary>
        /// The italic variants are split by font family and weight so each can be paired with its
        /// own format definition; renaming one breaks any format or tagger that looks it up by this
        /// string.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_italic_cascadia_mono")]
        // This classification is used for the italic source code font.
        internal static ClassificationTypeDefinition ItalicCascadiaMonoType;

        /// <summary>
        /// Weight suffixes follow the same pattern across every family, so code that builds these
        /// names from a family and weight depends on the spelling staying uniform.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_italic_cascadia_mono_extralight")]
        // This classification is used for source code italic in cascadia mono extralight.
        internal static ClassificationTypeDefinition ItalicCascadiaMonoExtraLightType;

        /// <summary>
        /// Part of the Cascadia Mono weight set; keep the suffix spelled as in the sibling names.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_italic_cascadia_mono_light")]
        // This classification is used for source code italic in cascadia mono light.
        internal static ClassificationTypeDefinition ItalicCascadiaMonoLightType;

        /// <summary>
        /// Part of the Cascadia Mono weight set; the suffix is "semibold" with no separator,
        /// matching the other families.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_italic_cascadia_mono_semibold")]
        // This classification is used for source code italic in cascadia mono semibold.
        internal static ClassificationTypeDefinition ItalicCascadiaMonoSemiBoldType;

        /// <summary>
        /// Part of the Cascadia Mono weight set; "semilight" is spelled as one word here and in
        /// every other family.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_italic_cascadia_mono_semilight")]
        // This classification is used for source code italic in cascadia mono semilight.
        internal static ClassificationTypeDefinition ItalicCascadiaMonoSemiLightType;


        /// <summary>
        /// Start of the Cascadia Code set, which mirrors the Mono set weight for weight.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_italic_cascadia_code")]
        // This classification is used for the italic ligature font.
        internal static ClassificationTypeDefinition ItalicCascadiaCodeType;

        /// <summary>
        /// Extralight variant of the Cascadia Code italic set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_italic_cascadia_code_extralight")]
        // This classification is used for italic ligature extralight.
        internal static ClassificationTypeDefinition ItalicCascadiaCodeExtraLightType;

        /// <summary>
        /// Light variant of the Cascadia Code italic set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_italic_cascadia_code_light")]
        // This classification is used for italic ligature light.
        internal static ClassificationTypeDefinition ItalicCascadiaCodeLightType;

        /// <summary>
        /// Semibold variant of the Cascadia Code italic set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_italic_cascadia_code_semibold")]
        // This classification is used for italic ligature semibold.
        internal static ClassificationTypeDefinition ItalicCascadiaCodeSemiBoldType;

        /// <summary>
        /// Semilight variant of the Cascadia Code italic set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_italic_cascadia_code_semilight")]
        // This classification is used for italic ligature semilight.
        internal static ClassificationTypeDefinition ItalicCascadiaCodeSemiLightType;


        /// <summary>
        /// The "_pl" names form a third family set with the same five weights as the sets above.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_italic_cascadia_mono_pl")]
        // This classification is used for italic Cascadia Mono PL.
        internal static ClassificationTypeDefinition ItalicCascadiaMonoPlType;

        /// <summary>
        /// Extralight variant of the Cascadia Mono PL italic set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_italic_cascadia_mono_pl_extralight")]
        // This classification is used for source code italic in cascadia mono pl extralight.
        internal static ClassificationTypeDefinition ItalicCascadiaMonoPlExtraLightType;

        /// <summary>
        /// Light variant of the Cascadia Mono PL italic set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_italic_cascadia_mono_pl_light")]
        // This classification is used for source code italic in cascadia mono pl light.
        internal static ClassificationTypeDefinition ItalicCascadiaMonoPlLightType;

        /// <summary>
        /// Semibold variant of the Cascadia Mono PL italic set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_italic_cascadia_mono_pl_semibold")]
        // This classification is used for source code italic in cascadia mono pl semibold.
        internal static ClassificationTypeDefinition ItalicCascadiaMonoPlSemiBoldType;

        /// <summary>
        /// Semilight variant of the Cascadia Mono PL italic set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_italic_cascadia_mono_pl_semilight")]
        // This classification is used for source code italic in cascadia mono pl semilight.
        internal static ClassificationTypeDefinition ItalicCascadiaMonoPlSemiLightType;


        /// <summary>
        /// The last family set, Cascadia Code PL, again with the same weights.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_italic_cascadia_code_pl")]
        // This classification is used for italic Cascadia Code PL.
        internal static ClassificationTypeDefinition ItalicCascadiaCodePlType;

        /// <summary>
        /// Extralight variant of the Cascadia Code PL italic set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_italic_cascadia_code_pl_extralight")]
        // This classification is used for italic ligature extralight.
        internal static ClassificationTypeDefinition ItalicCascadiaCodePlExtraLightType;

        /// <summary>
        /// Light variant of the Cascadia Code PL italic set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_italic_cascadia_code_pl_light")]
        // This classification is used for italic ligature light.
        internal static ClassificationTypeDefinition ItalicCascadiaCodePlLightType;

        /// <summary>
        /// Semibold variant of the Cascadia Code PL italic set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_italic_cascadia_code_pl_semibold")]
        // This classification is used for italic ligature semibold.
        internal static ClassificationTypeDefinition ItalicCascadiaCodePlSemiBoldType;

        /// <summary>
        /// Semilight variant of the Cascadia Code PL italic set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_italic_cascadia_code_pl_semilight")]
        // This classification is used for italic ligature semilight.
        internal static ClassificationTypeDefinition ItalicCascadiaCodePlSemiLightType;


        /// <summary>
        /// A style-only type with no font family, unlike the italic sets above.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_bold")]
        // This classification is used for bold.
        internal static ClassificationTypeDefinition BoldType;

        /// <summary>
        /// A style-only type that carries no symbol meaning.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_transparent")]
        // This classification is used for transparent.
        internal static ClassificationTypeDefinition TransparentType;

        // Code ClassificationTypes
        /// <summary>Format ID: vax_type_class</summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_class")]
        // This classification is used for class and struct definitions.
        internal static ClassificationTypeDefinition ClassType;

        /// <summary>Format ID: vax_type_var</summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_var")]
        // This classification is used for variable definitions.
        internal static ClassificationTypeDefinition VarType;

        /// <summary>
        /// This entry has no format ID summary, unlike its neighbours, but it is exported the same
        /// way.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_macro")]
        //// This classification is used for macro definitions.
        internal static ClassificationTypeDefinition MacroType;

        /// <summary>Format ID: vax_type_method</summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_method")]
        // This classification is used for method definitions.
        internal static ClassificationTypeDefinition MethodType;

        /// <summary>Format ID: vax_type_enum_member: Enumeration Member</summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_enum_member")]
        // This classification is used for enumeration member definitions.
        internal static ClassificationTypeDefinition EnumMemberType;

        /// <summary>Format ID: vax_type_namespace</summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_namespace")]
        // This classification is used for namespace definitions.
        internal static ClassificationTypeDefinition NamespaceType;


        // Tooltip ClassificationTypes

        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_class_tt")]
        // This classification is used for tooltips and class and structs.
        internal static ClassificationTypeDefinition ClassTooltipType;

        /// <summary>
        /// Tooltip types use the "_tt" suffix so tooltip text can be styled apart from the same
        /// symbol kind in the editor.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_var_tt")]
        // This classification is used for tooltips and variable definitions.
        internal static ClassificationTypeDefinition VarTooltipType;

        /// <summary>
        /// Tooltip variant of the macro type.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_macro_tt")]
        // This classification is used for tooltips and macros.
        internal static ClassificationTypeDefinition MacroTooltipType;

        /// <summary>
        /// Tooltip variant of the method type.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_method_tt")]
        // This classification is used for tooltips and method definitions.
        internal static ClassificationTypeDefinition MethodTooltipType;

        /// <summary>
        /// Tooltip variant of the enumeration member type.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_enum_member_tt")]
        // This classification is used for tooltips and enumeration member definitions.
        internal static ClassificationTypeDefinition EnumMemberTooltipType;

        /// <summary>
        /// Tooltip variant of the namespace type.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_namespace_tt")]
        // This classification is used for tooltips and namespace definitions.
        internal static ClassificationTypeDefinition NamespaceTooltipType;


        // 11-pt Code ClassificationTypes

        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_class_tt_11l")]
        // This classification is used for class and struct definitions.
        internal static ClassificationTypeDefinition ClassTooltip11LType;

        /// <summary>
        /// The "_11l" set repeats the tooltip kinds under separate names so this size group can be
        /// styled on its own.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_var_tt_11l")]
        // This classification is used for tooltips and variable definitions.
        internal static ClassificationTypeDefinition VarTooltip11LType;

        /// <summary>
        /// Macro entry of the "_11l" set, the type that VaMacroFormat styles.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_macro_tt_11l")]
        //// This classification is used for macro definitions.
        internal static ClassificationTypeDefinition MacroTooltip11LType;

        /// <summary>
        /// Method entry of the "_11l" set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_method_tt_11l")]
        // This classification is used for tooltips and method definitions.
        internal static ClassificationTypeDefinition MethodTooltip11LType;

        /// <summary>
        /// Enumeration member entry of the "_11l" set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_enum_member_tt_11l")]
        // This classification is used for tooltips and enumeration member definitions.
        internal static ClassificationTypeDefinition EnumMemberTooltip11LType;

        /// <summary>
        /// Namespace entry of the "_11l" set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_namespace_tt_11l")]
        // This classification is used for tooltips and namespace definitions.
        internal static ClassificationTypeDefinition NamespaceTooltip11LType;



        // 11-pt Window Tag ClassificationTypes

        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_class_tt_11d")]
        // This classification is used for class and struct definitions.
        internal static ClassificationTypeDefinition ClassTooltip11DType;

        /// <summary>
        /// The "_11d" set mirrors the "_11l" kinds with its own names and adds the general token
        /// kinds below.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_var_tt_11d")]
        // This classification is used for tooltips and variable definitions.
        internal static ClassificationTypeDefinition VarTooltip11DType;

        /// <summary>
        /// Here the name is "macro_tt_11d", with no enum part, unlike the "_11l" entry.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_macro_tt_11d")]
        //// This classification is used for macro definitions.
        internal static ClassificationTypeDefinition MacroTooltip11DType;

        /// <summary>
        /// Method entry of the "_11d" set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_method_tt_11d")]
        // This classification is used for tooltips and method definitions.
        internal static ClassificationTypeDefinition MethodTooltip11DType;

        /// <summary>
        /// Enumeration member entry of the "_11d" set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_enum_member_tt_11d")]
        // This classification is used for tooltips and enumeration member definitions.
        internal static ClassificationTypeDefinition EnumMemberTooltip11DType;

        /// <summary>
        /// Namespace entry of the "_11d" set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_namespace_tt_11d")]
        // This classification is used for tooltips and namespace definitions.
        internal static ClassificationTypeDefinition NamespaceTooltip11DType;


        /// <summary>
        /// These token names have no "vax_type_" prefix; they are still exported by this add-in,
        /// and anything that looks them up needs the bare name.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("keyword_tt_11d")]
        // This classification is used for keywords in tooltips.
        internal static ClassificationTypeDefinition KeywordTooltip11DType;

        /// <summary>
        /// Number token type for the "_11d" tooltip set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("number_tt_11d")]
        // This classification is used for numbers in tooltips.
        internal static ClassificationTypeDefinition NumberTooltip11DType;

        /// <summary>
        /// Operator token type for the "_11d" tooltip set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("operator_tt_11d")]
        // This classification is used for operators in tooltips.
        internal static ClassificationTypeDefinition OperatorTooltip11DType;

        /// <summary>
        /// String token type for the "_11d" tooltip set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("string_tt_11d")]
        // This classification is used for strings in tooltips.
        internal static ClassificationTypeDefinition StringTooltip11DType;

        /// <summary>
        /// Plain text type for the "_11d" tooltip set, used for text that has no other token kind.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("text_tt_11d")]
        // This classification is used for regular text display.
        internal static ClassificationTypeDefinition TextTooltip11DType;

        /// <summary>
        /// Comment token type for the "_11d" tooltip set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("comment_tt_11d")]
        // This classification is used for comments in tooltips.
        internal static ClassificationTypeDefinition CommentTooltip11DType;


        // Editor ClassificationTypes

        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_brace_matching")]
        // This classification is used for brace matching.
        internal static ClassificationTypeDefinition BraceMatchingType;

        /// <summary>
        /// Kept apart from brace matching so mismatched braces can be styled differently.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_brace_error")]
        // This classification is used for mismatching braces.
        internal static ClassificationTypeDefinition BraceErrorType;

        /// <summary>Format ID: vax_type_find_ref</summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_find_ref")]
        // This classification is used for find refs.
        internal static ClassificationTypeDefinition FindReferenceType;

        /// <summary>
        /// A separate type from plain reference hits so modified references can be styled on their
        /// own.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_find_ref_modified")]
        // This classification is used for modified find refs.
        internal static ClassificationTypeDefinition FindReferenceModifiedType;

        /// <summary>
        /// Results of a find-in-files search.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_find_result")]
        // This classification is used for find in files.
        internal static ClassificationTypeDefinition FindResultType;

        /// <summary>
        /// Three build output types follow, each with its own name so each can be styled on its
        /// own.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_build_output")]
        // This classification is used for build output.
        internal static ClassificationTypeDefinition BuildOutputType;

        /// <summary>
        /// Alternate build output type.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_build_output_alt")]
        // This classification is used for build output alt.
        internal static ClassificationTypeDefinition BuildOutputAltType;

        /// <summary>
        /// Custom build output type.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_build_output_custom")]
        // This classification is used for build output custom.
        internal static ClassificationTypeDefinition BuildOutputCustomType;
        #endregion


        #region Misc Type Definitions

        /// <summary>
        /// The only entry in this region; it is exported the same way as the types above.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_type_hashtag")]
        // This classification is used for hashtag.
        internal static ClassificationTypeDefinition HashtagType;

        #endregion


        #region Dummy Type Definitions

        /// <summary>
        /// Numbered placeholders that are registered but not bound to any meaning here; keep the
        /// numbering unbroken.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_dummy1")]
        //// This classification is used for the Dummy category.
        internal static ClassificationTypeDefinition DummyType1;


        /// <summary>
        /// Placeholder 2 of the numbered dummy set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_dummy2")]
        //// This classification is used for the Dummy category.
        internal static ClassificationTypeDefinition DummyType2;

        /// <summary>
        /// Placeholder 3 of the numbered dummy set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_dummy3")]
        //// This classification is used for the Dummy category.
        internal static ClassificationTypeDefinition DummyType3;


        /// <summary>
        /// Placeholder 4 of the numbered dummy set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_dummy4")]
        //// This classification is used for the Dummy category.
        internal static ClassificationTypeDefinition DummyType4;

        /// <summary>
        /// Placeholder 5 of the numbered dummy set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_dummy5")]
        //// This classification is used for the Dummy category.
        internal static ClassificationTypeDefinition DummyType5;


        /// <summary>
        /// Placeholder 6 of the numbered dummy set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_dummy6")]
        //// This classification is used for the Dummy category.
        internal static ClassificationTypeDefinition DummyType6;

        /// <summary>
        /// Placeholder 7 of the numbered dummy set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_dummy7")]
        //// This classification is used for the Dummy category.
        internal static ClassificationTypeDefinition DummyType7;


        /// <summary>
        /// Placeholder 8 of the numbered dummy set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_dummy8")]
        //// This classification is used for the Dummy category.
        internal static ClassificationTypeDefinition DummyType8;


        /// <summary>
        /// Placeholder 9 of the numbered dummy set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_dummy9")]
        //// This classification is used for the Dummy category.
        internal static ClassificationTypeDefinition DummyType9;


        /// <summary>
        /// Placeholder 10 of the numbered dummy set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_dummy10")]
        //// This classification is used for the Dummy category.
        internal static ClassificationTypeDefinition DummyType10;

        /// <summary>
        /// Placeholder 11 of the numbered dummy set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_dummy11")]
        //// This classification is used for the Dummy category.
        internal static ClassificationTypeDefinition DummyType11;

        /// <summary>
        /// Placeholder 12 of the numbered dummy set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_dummy12")]
        //// This classification is used for the Dummy category.
        internal static ClassificationTypeDefinition DummyType12;


        /// <summary>
        /// Placeholder 13 of the numbered dummy set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_dummy13")]
        //// This classification is used for the Dummy category.
        internal static ClassificationTypeDefinition DummyType13;

        /// <summary>
        /// Placeholder 14 of the numbered dummy set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_dummy14")]
        //// This classification is used for the Dummy category.
        internal static ClassificationTypeDefinition DummyType14;


        /// <summary>
        /// Placeholder 15 of the numbered dummy set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_dummy15")]
        //// This classification is used for the Dummy category.
        internal static ClassificationTypeDefinition DummyType15;

        /// <summary>
        /// Placeholder 16 of the numbered dummy set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_dummy16")]
        //// This classification is used for the Dummy category.
        internal static ClassificationTypeDefinition DummyType16;

        /// <summary>
        /// Placeholder 17, the last of the numbered dummy set.
        /// </summary>
        [Export(typeof(ClassificationTypeDefinition))]
        [Name("vax_dummy17")]
        //// This classification is used for the Dummy category.
        internal static ClassificationTypeDefinition DummyType17;

        #endregion
    }
}
