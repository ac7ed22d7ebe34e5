/*
 * Supplies extra editor classification tags for identifiers by re-reading the classification tags
 * other taggers produce for the same buffer and asking VAMEF_ColorAttribute how each identifier
 * span should look. SyntaxColorTagger owns a tag aggregator for its buffer, which it recreates
 * when the content type changes. It subscribes to the VaManagedService settings and reclassify
 * events and answers both by raising TagsChanged over the whole snapshot. GetTags filters the
 * aggregated tags down to name-like or "User Types" classifications and maps each span to bold,
 * italic and color tags. Shader buffers get extra keyword, semantic and call-site rules. Disposing
 * the last reference releases the buffer, aggregator and event subscriptions.
 */
namespace DradaVia.VisualAssist.Classification
{
	using Microsoft.VisualStudio.Editor;
	using Microsoft.VisualStudio.Text;
	using Microsoft.VisualStudio.Text.Classification;
	using Microsoft.VisualStudio.Text.Tagging;
	using Microsoft.VisualStudio.Utilities;
	using Microsoft.VisualStudio.TextManager.Interop;
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// One instance serves one text buffer. It holds a reference count, and only the Dispose call
	/// that brings the count to zero releases the shared state.
	/// </summary>
	internal sealed class SyntaxColorTagger : ITagger<VaClassificationTag>, IDisposable
	{
		/// <summary>
		/// The aggregator factory arrives after construction, so no aggregator exists until this
		/// runs. The updating flag stays raised while the aggregator is being created, and
		/// GetUpdating reports it.
		/// </summary>
		public void SetAggregatorFactory(IBufferTagAggregatorFactoryService bufferTagAggregatorFactoryService)
		{
			SetUpdating(true);
			m_BufferTagAggregatorFactoryService = bufferTagAggregatorFactoryService;
			CreateTagAggregator();
			SetUpdating(false);
		}

		/// <summary>
		/// These are prebuilt tags, one per classification type, that GetTags hands out repeatedly
		/// instead of allocating a tag per span.
		/// </summary>
		private VaClassificationTag m_Var = null;
		private VaClassificationTag m_Class = null;
		private VaClassificationTag m_Keyword = null;
		private VaClassificationTag m_Method = null;
		private VaClassificationTag m_Macro = null;
		private VaClassificationTag m_EnumMember = null;
		private VaClassificationTag m_Namespace = null;
		private VaClassificationTag m_Bold = null;
		private VaClassificationTag m_Italic = null;
		private IBufferTagAggregatorFactoryService m_BufferTagAggregatorFactoryService;
		/// <summary>
		/// This stays null while the buffer's content type is unsupported. In that case GetTags
		/// yields nothing.
		/// </summary>
		private ITagAggregator<IClassificationTag> m_ClassificationTagAggregator = null;
		private ITextBuffer m_ViewTextBuffer = null;
		private IVsTextBuffer m_VsTextBuffer = null;
		/// <summary>
		/// A value of zero or less turns the size limit off. Otherwise snapshots longer than this
		/// are not classified at all.
		/// </summary>
		private int m_MaxClassifyLength = 0;
		/// <summary>
		/// This guards against reentry: it is set while GetTags is enumerating aggregated tags, so
		/// a nested GetTags call yields nothing.
		/// </summary>
		private bool m_InternalActivity = false;
		private bool m_IsShaderBuffer = false;
		/// <summary>
		/// The registry is held weakly, so the italic tag can be rebuilt after a settings change
		/// without this tagger keeping the registry alive.
		/// </summary>
		private WeakReference m_WeakRefIClassificationTypeRegistryService;
		private bool m_Updating = false;
		/// <summary>
		/// This is the classification type name currently backing m_Italic. It is compared against
		/// a freshly computed name so the tag is rebuilt only when the name changes.
		/// </summary>
		private string m_VaItalicStyle = "vax_type_italic";

		/// <summary>
		/// The aggregator must be rebuilt because support depends on the content type. Destroying
		/// it first lets CreateTagAggregator's null check pass. If the new type is unsupported, the
		/// field stays null.
		/// </summary>
		private void OnBufferContentTypeChanged(object sender, ContentTypeChangedEventArgs e)
		{
			DestroyTagAggregator();
			CreateTagAggregator();
		}

		private void CreateTagAggregator()
		{
			if (m_ClassificationTagAggregator == null
				&& m_ViewTextBuffer != null
				&& ContentTypeHelper.IsSupportedContentType(m_ViewTextBuffer.ContentType))
			{
				m_ClassificationTagAggregator = m_BufferTagAggregatorFactoryService.CreateTagAggregator<IClassificationTag>(m_ViewTextBuffer);
			}
		}

		/// <summary>
		/// The aggregator is disposed, not just dropped, so it releases its own subscriptions to
		/// the buffer.
		/// </summary>
		private void DestroyTagAggregator()
		{
			if (m_ClassificationTagAggregator != null)
			{
				m_ClassificationTagAggregator.Dispose();
				m_ClassificationTagAggregator = null;
			}
		}

		/// <summary>
		/// Only Dispose reaches this, once the reference count hits zero. After it runs,
		/// OnReclassify and OnVaSettingsChanged find a null buffer and do not raise TagsChanged.
		/// </summary>
		private void CleanUp()
		{
			m_Var = null;
			m_Class = null;
			m_Keyword = null;
			m_Method = null;
			m_Macro = null;
			m_EnumMember = null;
			m_Namespace = null;
			m_Bold = null;
			m_Italic = null;

			if (m_ViewTextBuffer != null)
			{
				m_ViewTextBuffer.ContentTypeChanged -= OnBufferContentTypeChanged;
				// This removes the entry stored under this class's type in the buffer's property
				// bag, so a later lookup on the buffer will not find this disposed instance.
				m_ViewTextBuffer.Properties.RemoveProperty(typeof(SyntaxColorTagger));
				m_ViewTextBuffer = null;
			}
			m_VsTextBuffer = null;

			DestroyTagAggregator();
			m_BufferTagAggregatorFactoryService = null;
			DradaVia.VisualAssist.Interop.VaManagedService.Get().Settings.OnSettingsChanged -= OnVaSettingsChanged;
			DradaVia.VisualAssist.Interop.VaManagedService.Get().OnReclassify -= OnReclassify;
		}

		public bool GetUpdating()
		{
			return m_Updating;
		}

		private void SetUpdating(bool value)
		{
			m_Updating = value;
		}

		/// <summary>
		/// The count starts at zero in the constructor, and Dispose decrements it. Callers adjust
		/// it through SetRefCount as they share the instance.
		/// </summary>
		private int m_RefCount = 0;

		public int GetRefCount()
		{
			return m_RefCount;
		}

		public void SetRefCount(int value)
		{
			m_RefCount = value;
		}

		public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

		/// <summary>
		/// The tags and event hookups are created before any aggregator exists.
		/// SetAggregatorFactory has to be called before GetTags can return anything.
		/// </summary>
		public SyntaxColorTagger(
			ITextBuffer viewTextBuffer,
			IClassificationTypeRegistryService classificationTypeRegistryService,
			IVsEditorAdaptersFactoryService vsEditorAdaptersFactory,
			int maxClassifyLength)
		{
			m_Var = new VaClassificationTag(classificationTypeRegistryService.GetClassificationType("vax_type_var"), -1, -1);
			m_Class = new VaClassificationTag(classificationTypeRegistryService.GetClassificationType("vax_type_class"), -1, -1);
			m_Keyword = new VaClassificationTag(classificationTypeRegistryService.GetClassificationType("keyword"), -1, -1);
			m_Method = new VaClassificationTag(classificationTypeRegistryService.GetClassificationType("vax_type_method"), -1, -1);
			m_Macro = new VaClassificationTag(classificationTypeRegistryService.GetClassificationType("vax_type_macro"), -1, -1);
			m_EnumMember = new VaClassificationTag(classificationTypeRegistryService.GetClassificationType("vax_type_enum_member"), -1, -1);
			m_Namespace = new VaClassificationTag(classificationTypeRegistryService.GetClassificationType("vax_type_namespace"), -1, -1);
			m_Bold = new VaClassificationTag(classificationTypeRegistryService.GetClassificationType("vax_type_bold"), -1, -1);
			// The italic tag starts with the default style name. OnVaSettingsChanged may later
			// swap it for a font-specific one.
			m_Italic = new VaClassificationTag(classificationTypeRegistryService.GetClassificationType(m_VaItalicStyle), -1, -1);

			m_ViewTextBuffer = viewTextBuffer;
			m_ViewTextBuffer.ContentTypeChanged += OnBufferContentTypeChanged;
			m_VsTextBuffer = vsEditorAdaptersFactory.GetBufferAdapter(viewTextBuffer);

			m_MaxClassifyLength = maxClassifyLength;
			// The shader flag is computed once, at construction. A later content type change does
			// not update it.
			m_IsShaderBuffer = ShaderContentTypeMapper.IsShaderBuffer(m_VsTextBuffer);
			SetRefCount(0);

			DradaVia.VisualAssist.Interop.VaManagedService.Get().Settings.OnSettingsChanged += OnVaSettingsChanged;
			DradaVia.VisualAssist.Interop.VaManagedService.Get().OnReclassify += OnReclassify;
			m_WeakRefIClassificationTypeRegistryService = new WeakReference(classificationTypeRegistryService);
		}

		/// <summary>
		/// The event is raised for some buffer, and only the one whose adapter matches this
		/// tagger's buffer is reclassified.
		/// </summary>
		private void OnReclassify(object sender, DradaVia.VisualAssist.Interop.ReclassifyEventArgs e)
		{
			if (m_ViewTextBuffer != null
				&& e.VsTextBuffer == m_VsTextBuffer)
			{
				ReClassifyBuffer(m_ViewTextBuffer.CurrentSnapshot);
			}
		}

		/// <summary>
		/// This picks an italic classification name matching the editor's current font face,
		/// rebuilds m_Italic if that name changed, and always asks for a full reclassify while a
		/// buffer is attached.
		/// </summary>
		private void OnVaSettingsChanged(object sender, EventArgs e)
		{
			string newVaItalicStyle = "vax_type_italic";

			try
			{
				Microsoft.VisualStudio.Shell.Interop.IVsFontAndColorStorage fontColorStorage =
				  (Microsoft.VisualStudio.Shell.Interop.IVsFontAndColorStorage)Microsoft.VisualStudio.Shell.Package.
			GetGlobalService(typeof(Microsoft.VisualStudio.Shell.Interop.SVsFontAndColorStorage));
				if (fontColorStorage != null)
				{
					// The category is opened read-only, with defaults loaded. CloseCategory runs
					// only when OpenCategory returned zero (success).
					Guid FontCategoryGUID = DefGuidList.guidTextEditorFontCategory;
					// https://docs.microsoft.com/en-us/dotnet/api/microsoft.visualstudio.shell.interop.ivsfontandcolorstorage.opencategory
					if (0 == fontColorStorage.OpenCategory(ref FontCategoryGUID, (uint)(Microsoft.VisualStudio.Shell.Interop.__FCSTORAGEFLAGS.FCSF_READONLY | Microsoft.VisualStudio.Shell.Interop.__FCSTORAGEFLAGS.FCSF_LOADDEFAULTS)))
					{
						Microsoft.VisualStudio.Shell.Interop.LOGFONTW[] logfont = null;
						// GetFont fills the first element of this one-element array. The LOGFONTW
						// argument is passed as null.
						Microsoft.VisualStudio.Shell.Interop.FontInfo[] fontInfo = new Microsoft.VisualStudio.Shell.Interop.FontInfo[1];
						if (0 == fontColorStorage.GetFont(logfont, fontInfo))
						{
							// Each face in this fixed list maps to its own italic classification
							// name. Any other face, or any failure or exception along the way,
							// keeps the default name.
							if (fontInfo[0].bstrFaceName == "Cascadia Mono")
							{
								newVaItalicStyle = "vax_type_italic_cascadia_mono";
							}
							else if (fontInfo[0].bstrFaceName == "Cascadia Mono ExtraLight")
							{
								newVaItalicStyle = "vax_type_italic_cascadia_mono_extralight";
							}
							else if (fontInfo[0].bstrFaceName == "Cascadia Mono Light")
							{
								newVaItalicStyle = "vax_type_italic_cascadia_mono_light";
							}
							else if (fontInfo[0].bstrFaceName == "Cascadia Mono SemiBold")
							{
								newVaItalicStyle = "vax_type_italic_cascadia_mono_semibold";
							}
							else if (fontInfo[0].bstrFaceName == "Cascadia Mono SemiLight")
							{
								newVaItalicStyle = "vax_type_italic_cascadia_mono_semilight";
							}
							else if (fontInfo[0].bstrFaceName == "Cascadia Code")
							{
								newVaItalicStyle = "vax_type_italic_cascadia_code";
							}
							else if (fontInfo[0].bstrFaceName == "Cascadia Code ExtraLight")
							{
								newVaItalicStyle = "vax_type_italic_cascadia_code_extralight";
							}
							else if (fontInfo[0].bstrFaceName == "Cascadia Code Light")
							{
								newVaItalicStyle = "vax_type_italic_cascadia_code_light";
							}
							else if (fontInfo[0].bstrFaceName == "Cascadia Code SemiBold")
							{
								newVaItalicStyle = "vax_type_italic_cascadia_code_semibold";
							}
							else if (fontInfo[0].bstrFaceName == "Cascadia Code SemiLight")
							{
								newVaItalicStyle = "vax_type_italic_cascadia_code_semilight";
							}
							else if (fontInfo[0].bstrFaceName == "Cascadia Mono PL")
							{
								newVaItalicStyle = "vax_type_italic_cascadia_mono_pl";
							}
							else if (fontInfo[0].bstrFaceName == "Cascadia Mono PL ExtraLight")
							{
								newVaItalicStyle = "vax_type_italic_cascadia_mono_pl_extralight";
							}
							else if (fontInfo[0].bstrFaceName == "Cascadia Mono PL Light")
							{
								newVaItalicStyle = "vax_type_italic_cascadia_mono_pl_light";
							}
							else if (fontInfo[0].bstrFaceName == "Cascadia Mono PL SemiBold")
							{
								newVaItalicStyle = "vax_type_italic_cascadia_mono_pl_semibold";
							}
							else if (fontInfo[0].bstrFaceName == "Cascadia Mono PL SemiLight")
							{
								newVaItalicStyle = "vax_type_italic_cascadia_mono_pl_semilight";
							}
							else if (fontInfo[0].bstrFaceName == "Cascadia Code PL")
							{
								newVaItalicStyle = "vax_type_italic_cascadia_code_pl";
							}
							else if (fontInfo[0].bstrFaceName == "Cascadia Code PL ExtraLight")
							{
								newVaItalicStyle = "vax_type_italic_cascadia_code_pl_extralight";
							}
							else if (fontInfo[0].bstrFaceName == "Cascadia Code PL Light")
							{
								newVaItalicStyle = "vax_type_italic_cascadia_code_pl_light";
							}
							else if (fontInfo[0].bstrFaceName == "Cascadia Code PL SemiBold")
							{
								newVaItalicStyle = "vax_type_italic_cascadia_code_pl_semibold";
							}
							else if (fontInfo[0].bstrFaceName == "Cascadia Code PL SemiLight")
							{
								newVaItalicStyle = "vax_type_italic_cascadia_code_pl_semilight";
							}
						}
						fontColorStorage.CloseCategory();
					}
				}
			}
			catch (Exception)
			{
			}

			// If the weak reference has already been collected, the style name is left unchanged.
			// A later settings change will then retry the switch.
			if (m_VaItalicStyle != newVaItalicStyle)
			{
				IClassificationTypeRegistryService classificationTypeRegistryService = m_WeakRefIClassificationTypeRegistryService.Target as IClassificationTypeRegistryService;
				if (classificationTypeRegistryService != null)
				{
					m_VaItalicStyle = newVaItalicStyle;
					m_Italic = new VaClassificationTag(classificationTypeRegistryService.GetClassificationType(m_VaItalicStyle), -1, -1);
				}
			}

			if (m_ViewTextBuffer != null)
			{
				ReClassifyBuffer(m_ViewTextBuffer.CurrentSnapshot);
			}
		}

		/// <summary>
		/// Raising TagsChanged over the full span, from 0 to the snapshot length, makes the editor
		/// request tags again for the whole buffer.
		/// </summary>
		private void ReClassifyBuffer(ITextSnapshot currentSnapshot)
		{
			SnapshotSpan entireSpan = new SnapshotSpan(currentSnapshot, 0, currentSnapshot.Length);
			// Copying the handler first means a subscriber removed between the null check and the
			// call cannot cause a null invocation.
			EventHandler<SnapshotSpanEventArgs> tagsChanged = TagsChanged;
			if (tagsChanged != null)
			{
				tagsChanged(this, new SnapshotSpanEventArgs(entireSpan));
			}
		}

		/// <summary>
		/// Only spans[0] is checked for emptiness and used to get the snapshot, but the aggregator
		/// is queried with every span. Each early exit yields an empty sequence.
		/// </summary>
		public IEnumerable<ITagSpan<VaClassificationTag>> GetTags(NormalizedSnapshotSpanCollection spans)
		{
			if (spans.Count == 0)
				yield break;

			SnapshotSpan entireSpan = spans[0];

			if (entireSpan.IsEmpty)
				yield break;

			if (m_ClassificationTagAggregator == null)
				yield break;

			// All three settings must be on, or no tags are produced.
			DradaVia.VisualAssist.Interop.VaSettings settings = DradaVia.VisualAssist.Interop.VaManagedService.Get().Settings;
			if (!settings.VaEnabled
				|| !settings.ActiveSyntaxColoring
				|| !settings.ColorSourceWindows)
				yield break;

			ITextSnapshot currentSnapshot = entireSpan.Snapshot;

			if (m_MaxClassifyLength > 0 && currentSnapshot.Length > m_MaxClassifyLength)
				yield break;

			if (m_InternalActivity)
				yield break;

			try
			{
				// The flag is cleared in finally when the enumeration finishes or its enumerator
				// is disposed.
				m_InternalActivity = true;

				foreach (IMappingTagSpan<IClassificationTag> tag in m_ClassificationTagAggregator.GetTags(spans))
				{
					string classificationString = tag.Tag.ClassificationType.Classification;

					// A tag counts as a name when any of the following hold: the buffer is a
					// shader buffer, the classification contains "identifier", or it contains both
					// "name" and one of the listed kinds. For example, "local name" qualifies,
					// while "string" does not.
					bool isName = m_IsShaderBuffer
						|| (classificationString.IndexOf("identifier", StringComparison.InvariantCultureIgnoreCase) >= 0)
						|| (classificationString.IndexOf("name", StringComparison.InvariantCultureIgnoreCase) >= 0
							&&
							(
								(classificationString.IndexOf("enum member name", StringComparison.InvariantCultureIgnoreCase) >= 0)
								|| (classificationString.IndexOf("event name", StringComparison.InvariantCultureIgnoreCase) >= 0)
								|| (classificationString.IndexOf("field name", StringComparison.InvariantCultureIgnoreCase) >= 0)
								|| (classificationString.IndexOf("local name", StringComparison.InvariantCultureIgnoreCase) >= 0)
								|| (classificationString.IndexOf("method name", StringComparison.InvariantCultureIgnoreCase) >= 0)
								|| (classificationString.IndexOf("parameter name", StringComparison.InvariantCultureIgnoreCase) >= 0)
								|| (classificationString.IndexOf("constant name", StringComparison.InvariantCultureIgnoreCase) >= 0)
								|| (classificationString.IndexOf("namespace name", StringComparison.InvariantCultureIgnoreCase) >= 0)
								|| (classificationString.IndexOf("property name", StringComparison.InvariantCultureIgnoreCase) >= 0)
							));

					// This applies only outside shader buffers, to a classification beginning with
					// "User Types". Such spans get bold and italic tags only, with no color tag.
					bool userTypes = !m_IsShaderBuffer
						&& !isName
						&& classificationString.IndexOf("User Types") == 0;

					if (!isName && !userTypes)
						continue;

					// These cache one line's text across the spans of a single tag, so consecutive
					// spans on the same line read the text only once.
					bool preprocessorLine = false;
					ITextSnapshotLine lastLine = null;
					string lineText = string.Empty;

					// A mapping span can map to several pieces of the current snapshot, and each
					// piece is classified on its own.
					foreach (SnapshotSpan snapshotSpan in tag.Span.GetSpans(currentSnapshot))
					{
						int textStart = snapshotSpan.Start.Position;
						Microsoft.VisualStudio.Text.ITextSnapshotLine textSnapshotLine = currentSnapshot.GetLineFromPosition(textStart);
						int startLinePosition = textSnapshotLine.Start.Position;
						int textOffset = textStart - startLinePosition;

						// Spans that start further into their line than MaxLineClassifyLength are
						// skipped. With a limit of 200, a span at offset 201 gets no tags.
						if (textOffset > settings.MaxLineClassifyLength)
							continue;

						if (lastLine != textSnapshotLine)
						{
							lineText = textSnapshotLine.GetTextIncludingLineBreak();
							lastLine = textSnapshotLine;
							preprocessorLine = false;
							// A shader line counts as a preprocessor line when its first
							// non-whitespace character is '#'. An all-whitespace line stays false.
							if (m_IsShaderBuffer)
							{
								for (int index = 0; index < lineText.Length; index++)
								{
									if (!Char.IsWhiteSpace(lineText[index]))
									{
										preprocessorLine = lineText[index] == '#';
										break;
									}
								}
							}
						}

						// The full line text, including the line break, is handed over together
						// with the span's offset within that line. Bold, Italic and ColorID are
						// read from the result.
						VAMEF_ColorAttribute colorAttribute = new VAMEF_ColorAttribute(m_VsTextBuffer, lineText, textOffset, 0, 1);
						// Bold and italic tags are yielded in addition to any color tag, so one
						// span can receive up to three tags.
						if (colorAttribute.Bold)
						{
							yield return new TagSpan<VaClassificationTag>(snapshotSpan, m_Bold);
						}

						if (colorAttribute.Italic)
						{
							yield return new TagSpan<VaClassificationTag>(snapshotSpan, m_Italic);
						}

						if (!m_IsShaderBuffer && userTypes)
						{
							continue;
						}

						// The shader keyword rules are skipped on preprocessor lines.
						if (m_IsShaderBuffer
							&& !preprocessorLine
							&& ShaderContentTypeMapper.IsKeywordCheckEnabled)
						{
							string identifier = snapshotSpan.GetText();
							if (ShaderContentTypeMapper.IsReservedKeyword(identifier))
							{
								// A reserved word whose first letter is lowercase is colored as a
								// keyword, and any other reserved word as a type.
								if (Char.IsLower(identifier[0]))
								{
									yield return new TagSpan<VaClassificationTag>(snapshotSpan, m_Keyword);
								}
								else
								{
									yield return new TagSpan<VaClassificationTag>(snapshotSpan, m_Class);
								}
								continue;
							}
							else if (ShaderContentTypeMapper.IsSemanticSymbol(identifier))
							{
								yield return new TagSpan<VaClassificationTag>(snapshotSpan, m_Macro);
								continue;
							}

							// This fallback runs only when ColorID is 0, C_Text or C_Undefined,
							// meaning no specific color was reported.
							if ((colorAttribute.ColorID == 0 || colorAttribute.ColorID == VAColors.C_Text || colorAttribute.ColorID == VAColors.C_Undefined)
								&& ShaderContentTypeMapper.IsSemanticCheckEnabled)
							{
								bool found = false;
								// The scan goes backward from the character just before the
								// identifier, skipping whitespace. The first other character
								// decides the result: ':' gives a macro tag (in "pos : X", X
								// becomes a macro), '[' gives a type tag, and anything else ends
								// the search. At offset 0 the loop does not run.
								for (int index = textOffset - 1; index >= 0; index--)
								{
									if (Char.IsWhiteSpace(lineText[index]))
										continue;
									if (lineText[index] == ':')
									{
										yield return new TagSpan<VaClassificationTag>(snapshotSpan, m_Macro);
										found = true;
										break;
									}
									else if (lineText[index] == '[')
									{
										yield return new TagSpan<VaClassificationTag>(snapshotSpan, m_Class);
										found = true;
										break;
									}
									else
										break; // if not whitespace char, found nothing -- end loop
								}
								if (found)
									continue;
								{
									// The scan goes forward from the end of the identifier.
									// Because lineText includes the line break, trailing CR and LF
									// count as whitespace. In "foo (", foo gets a method tag. Any
									// other first non-whitespace character produces nothing.
									int textIndex = textOffset + snapshotSpan.Length;
									while (textIndex < lineText.Length)
									{
										if (Char.IsWhiteSpace(lineText[textIndex]))
										{
											textIndex++;
											continue;
										}

										if (lineText[textIndex] == '(')
										{
											yield return new TagSpan<VaClassificationTag>(snapshotSpan, m_Method);
											found = true;
										}
										break;
									}
								}
								if (found)
									continue;
							}
						}

						// ColorIDs not listed here produce no color tag, leaving only the bold or
						// italic tags yielded above, if any.
						switch (colorAttribute.ColorID)
						{
							case VAColors.C_Keyword:
								yield return new TagSpan<VaClassificationTag>(snapshotSpan, m_Keyword);
								break;
							case VAColors.C_Type:
								yield return new TagSpan<VaClassificationTag>(snapshotSpan, m_Class);
								break;
							case VAColors.C_Macro:
								yield return new TagSpan<VaClassificationTag>(snapshotSpan, m_Macro);
								break;
							case VAColors.C_Var:
								yield return new TagSpan<VaClassificationTag>(snapshotSpan, m_Var);
								break;
							case VAColors.C_Function:
								yield return new TagSpan<VaClassificationTag>(snapshotSpan, m_Method);
								break;
							case VAColors.C_EnumMember:
								yield return new TagSpan<VaClassificationTag>(snapshotSpan, m_EnumMember);
								break;
							case VAColors.C_Namespace:
								yield return new TagSpan<VaClassificationTag>(snapshotSpan, m_Namespace);
								break;
						}
					}
				}
			}
			finally
			{
				m_InternalActivity = false;
			}
		}

		/// <summary>
		/// Each Dispose lowers the reference count by one, and cleanup runs only when the count
		/// reaches exactly zero.
		/// </summary>
		public void Dispose()
		{
			SetRefCount(GetRefCount() - 1);
			if (GetRefCount() == 0)
			{
				CleanUp();
			}
		}
	}

	/// <summary>
	/// This is a classification tag that also carries a start and end index. The indices are fixed
	/// at construction and can only be read afterward. The tagger always passes -1 for both.
	/// </summary>
	internal class VaClassificationTag : ClassificationTag
	{
		private int m_StartIndex;
		private int m_EndIndex;

		public VaClassificationTag(IClassificationType type, int startIndex, int endIndex) : base(type)
		{
			this.SetStartIndex(startIndex);
			this.SetEndIndex(endIndex);
		}

		public int GetStartIndex()
		{
			return m_StartIndex;
		}

		private void SetStartIndex(int value)
		{
			m_StartIndex = value;
		}

		public int GetEndIndex()
		{
			return m_EndIndex;
		}

		private void SetEndIndex(int value)
		{
			m_EndIndex = value;
		}
	}
}
