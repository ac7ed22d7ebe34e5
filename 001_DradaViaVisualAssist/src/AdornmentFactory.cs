/*
 * Builds and reads the tooltip adornment elements of the Visual Studio text editor: containers,
 * classified text, classified runs, images and thematic breaks. It does this without naming their
 * concrete types, except the factory service interface. The nested ReflectionBinder resolves those
 * types and their getters once, by name, from the assembly that holds IViewElementFactoryService,
 * and its IsAvailable flag gates most operations. The Create methods build wrapper objects whose
 * constructors call the binder and then unwrap them to the raw element; the exported
 * TextAdornmentElementFactory forwards to these methods. Reading goes the other way: EnumerateText
 * and GetText flatten a tree into strings, and EnumerateTextNodes and EnumerateDescendants yield
 * ElementNode records with parent links and lazily computed text and kind. CountCommentLines
 * filters those nodes, using localized strings from ResourceKeys, whose cache is shared static
 * state guarded by a lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using DradaVia.VisualAssist.MEF;

namespace DradaVia.VisualAssist
{
    /// <summary>
    /// Builds and inspects the elements of Microsoft.VisualStudio.Text.Adornments through reflection, so that
    /// the rest of the code keeps working when those types are missing or change.
    /// </summary>
    internal partial class AdornmentFactory
    {
        #region StaticsAndReflection

        /// <summary>
        /// Type named Strings, found by scanning loaded assemblies. It stays null until a scan
        /// succeeds, so every ResourceKeys call repeats the scan until then. It is read and written
        /// only while the lock on localizedStrings is held.
        /// </summary>
        private static Type stringsType = null;
        /// <summary>
        /// Maps a resource key to the value read from the Strings property. Null is cached too when
        /// the property is missing or unreadable, so a failed lookup is not repeated. The
        /// dictionary also serves as the lock object for the whole lookup.
        /// </summary>
        private static readonly Dictionary<string, string> localizedStrings = new Dictionary<string, string>();

        /// <summary>
        /// Gives GetElements and GetRuns a non-null fallback, so their callers can run foreach over
        /// the result without checking for null.
        /// </summary>
        private static IEnumerable<T> Empty<T>()
        {
            // The yield break alone makes this an iterator that produces zero items.
            yield break;
        }

        /// <summary>
        /// Returns the reflected Visual Studio object behind a wrapper, or the value itself.
        /// </summary>
        internal static object Unwrap<T>(T value)
        {
            // A non-wrapper value is returned unchanged.
            ObjectWrapper wrapper = value as ObjectWrapper;
            // Every Create method passes through here, so callers receive the raw adornment object
            // rather than the wrapper. That object can itself be null when the binder could not
            // build it, for example when IsAvailable is false.
            if (wrapper != null)
                return wrapper.Target;
            return value;
        }

        /// <summary>
        /// Creates a ThematicBreakElement.
        /// </summary>
        internal static object CreateThematicBreak()
        {
            // When ThematicBreakElement is not found, the wrapper falls back to a classified text
            // element holding a newline. So the returned object is not always a
            // ThematicBreakElement.
            return Unwrap(new ThematicBreakElementWrapper());
        }

        /// <summary>
        /// Creates a ContainerElement.
        /// </summary>
        /// <param name="style">The container style.</param>
        /// <param name="elements">The element collection.</param>
        internal static object CreateContainer(ContainerStyle style, IEnumerable<object> elements)
        {
            // The elements are handed unchanged to the ContainerElement constructor. This relies
            // on the binder having found ContainerElement and its Style getter, because
            // CreateContainerElement reads both directly.
            return Unwrap(new ContainerElementWrapper(style, elements));
        }

        /// <summary>
        /// Creates a ContainerElement.
        /// </summary>
        /// <param name="stacked">Whether the elements are stacked.</param>
        /// <param name="verticalPadding">Whether or not padding should be added between elements.</param>
        /// <param name="elements">The element collection.</param>
        internal static object CreateContainerWithFlags(bool stacked, bool verticalPadding, IEnumerable<object> elements)
        {
            // The flags combine by bitwise OR. Stacked with padding gives Stacked |
            // VerticalPadding = 0x0003, and neither flag leaves None (0).
            ContainerStyle style = ContainerStyle.None;
            if (stacked)
                style |= ContainerStyle.Stacked;
            if (verticalPadding)
                style |= ContainerStyle.VerticalPadding;

            return Unwrap(new ContainerElementWrapper(style, elements));
        }

        /// <summary>
        /// Creates a ContainerElement.
        /// </summary>
        /// <param name="style">The container style.</param>
        /// <param name="elements">The array of elements.</param>
        internal static object CreateContainerParams(ContainerStyle style, params object[] elements)
        {
            // This is the params form of CreateContainer. The array reaches the same
            // ContainerElementWrapper path, and through it the same binder constructor.
            return Unwrap(new ContainerElementWrapper(style, elements));
        }

        /// <summary>
        /// Creates a ClassifiedTextElement.
        /// </summary>
        /// <param name="runs">The runs comprising the element.</param>
        internal static object CreateClassifiedText(IEnumerable<ClassifiedTextRunWrapper> runs)
        {
            // Only each wrapper's ReflectedObject is passed on; the binder copies them into a
            // typed ClassifiedTextRun array. The result is null when the binder is unavailable or
            // runs is null.
            return Unwrap(new ClassifiedTextElementWrapper(runs));
        }

        /// <summary>
        /// Creates a ClassifiedTextElement.
        /// </summary>
        /// <param name="runs">The runs, expected to be ClassifiedTextRun objects, comprising the element.</param>
        internal static object CreateClassifiedTextFromRuns(IEnumerable<object> runs)
        {
            // Each object is wrapped without a type check. An object that is not a
            // ClassifiedTextRun fails only later, when the binder stores it into the typed run
            // array.
            List<ClassifiedTextRunWrapper> classifiedTextRuns = new List<ClassifiedTextRunWrapper>();
            foreach (var run in runs)
            {
                // A ClassifiedTextRunWrapper built from an object defers all reflection work, so
                // this wrap cannot fail here.
                classifiedTextRuns.Add(new ClassifiedTextRunWrapper(run));
            }

            return Unwrap(new ClassifiedTextElementWrapper(classifiedTextRuns));
        }

        /// <summary>
        /// Creates a ClassifiedTextElement.
        /// </summary>
        /// <param name="runs">The array of runs comprising the element.</param>
        internal static object CreateClassifiedTextParams(params ClassifiedTextRunWrapper[] runs)
        {
            // This is the params form of CreateClassifiedText; it goes through the same binder
            // path.
            return Unwrap(new ClassifiedTextElementWrapper(runs));
        }

        /// <summary>
        /// Creates a ClassifiedTextRun.
        /// </summary>
        /// <param name="classificationTypeName">
        /// Name of a classification type to be used to determine the color of the run's text.
        /// </param>
        /// <param name="text">The text to be displayed.</param>
        /// <param name="navigationAction">
        /// An <see cref="Action"/> to perform when the run is clicked. <see langword="null"/> for non-interactive runs.
        /// </param>
        /// <param name="tooltip">The text to be shown in a tooltip when the mouse hovers over the run.</param>
        /// <param name="bold"><see langword="true"/> to make text bold; otherwise, <see langword="false"/>.</param>
        /// <param name="italic"><see langword="true"/> to make text italic; otherwise, <see langword="false"/>.</param>
        /// <param name="underline"><see langword="true"/> to add an underline to the text; otherwise, <see langword="false"/></param>
        /// <param name="useClassificationFont"><see langword="true"/> to use the font of the classification.</param>
        /// <param name="useClassificationStyle"><see langword="true"/> to enable styles defined by the classification type name;
        /// otherwise, <see langword="false"/>.</param>
        internal static object CreateClassifiedRun(string classificationTypeName, string text,
            Action navigationAction, string tooltip, bool bold, bool italic, bool underline, bool useClassificationFont, bool useClassificationStyle)
        {
            // Each true flag adds its bit. For example, bold and underline give 0x0001 | 0x0004 =
            // 0x0005, and no flags leave Plain (0).
            ClassifiedTextRunStyle style = ClassifiedTextRunStyle.Plain;
            if (bold)
                style |= ClassifiedTextRunStyle.Bold;
            if (italic)
                style |= ClassifiedTextRunStyle.Italic;
            if (underline)
                style |= ClassifiedTextRunStyle.Underline;
            if (useClassificationFont)
                style |= ClassifiedTextRunStyle.UseClassificationFont;
            if (useClassificationStyle)
                style |= ClassifiedTextRunStyle.UseClassificationStyle;

            // The combined flags go through the same path as a caller that already holds a style
            // value.
            return CreateClassifiedRunWithOptions(classificationTypeName, text, navigationAction, tooltip, style);
        }

        /// <summary>
        /// Creates a ClassifiedTextRun.
        /// </summary>
        /// <param name="classificationTypeName">
        /// Name of a classification type to be used to determine the color of the run's text.
        /// </param>
        /// <param name="text">The text to be displayed.</param>
        /// <param name="navigationAction">
        /// An <see cref="Action"/> to perform when the run is clicked. <see langword="null"/> for non-interactive runs.
        /// </param>
        /// <param name="tooltip">The text to be shown in a tooltip when the mouse hovers over the run.</param>
        /// <param name="style">The text styles to be applied to the run.</param>
        internal static object CreateClassifiedRunWithOptions(string classificationTypeName, string text,
            Action navigationAction, string tooltip = null, ClassifiedTextRunStyle style = ClassifiedTextRunStyle.Plain)
        {
            // When navigationAction is null, the binder uses the three-argument ClassifiedTextRun
            // constructor. In that case the tooltip is dropped, so a tooltip only survives
            // together with an action.
            return Unwrap(new ClassifiedTextRunWrapper(classificationTypeName, text, navigationAction, tooltip, style));
        }

        /// <summary>
        /// Creates a ClassifiedTextRun without a navigation action.
        /// </summary>
        internal static object CreateStyledRun(string classificationTypeName, string text, ClassifiedTextRunStyle style)
        {
            // This takes the binder's three-argument constructor path, so the run has neither a
            // tooltip nor an action.
            return Unwrap(new ClassifiedTextRunWrapper(classificationTypeName, text, style));
        }

        /// <summary>
        /// Creates a ClassifiedTextElement holding a single run with <paramref name="navigationAction"/>.
        /// </summary>
        /// <param name="text">The text to be displayed.</param>
        /// <param name="tooltip">The text to be shown in a tooltip when the mouse hovers over the run.</param>
        /// <param name="navigationAction">An <see cref="Action"/> to perform when the run is clicked.</param>
        internal static object CreateHyperlink(string text, string tooltip, Action navigationAction)
        {
            // The single run uses classification "text" and carries the action. That is exactly
            // what ElementNode.IsNavigable treats as a hyperlink, so CountCommentLines skips
            // elements built here.
            return Unwrap(ClassifiedTextElementWrapper.FromHyperlink(text, tooltip, navigationAction));
        }

        /// <summary>
        /// Creates a ClassifiedTextElement which is filled with <paramref name="text"/>.
        /// </summary>
        /// <param name="text">The string to be converted.</param>
        internal static object CreatePlainText(string text)
        {
            // The whole string becomes one plain "text" run. Line breaks inside it are not split
            // into separate runs.
            return Unwrap(ClassifiedTextElementWrapper.FromText(text));
        }

        /// <summary>
        /// Creates an ImageElement.
        /// </summary>
        internal static object CreateImageElement(ImageIdentifier imageId)
        {
            // The binder builds the reflected ImageId from the identifier's Guid and Id and then
            // wraps it in an ImageElement.
            return Unwrap(new ImageElementWrapper(imageId));
        }

        /// <summary>
        /// StringReader.ReadLine splits on "\n", "\r" or "\r\n" and drops the terminators. So
        /// "a\n\nb" yields "a", "" and "b", "a\n" yields only "a", and an empty string yields
        /// nothing.
        /// </summary>
        private static IEnumerable<string> ReadLines(string text)
        {
            // Because this is an iterator, the reader is created only when enumeration starts, and
            // it is disposed when enumeration ends or is abandoned.
            using (StringReader reader = new StringReader(text))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    yield return line;
            }
        }

        #region Extensions

        internal static bool TryCreateViewElement<T>(ITextView textView, object model, out T view) where T : class
        {
            // A null view, whether from a missing service, an exception or a result that is not T,
            // turns into false.
            view = CreateViewElement<T>(textView, model);
            return view != null;
        }

        /// <summary>
        /// Creates a WPF control within <paramref name="textView"/> for displaying <paramref name="model"/> in a tooltip.
        /// </summary>
        internal static T CreateViewElement<T>(ITextView textView, object model) where T : class
        {
            // Any exception from the binder or the service is swallowed, and the caller gets null
            // instead.
            try
            {
                // Without the binder no service lookup is attempted, and default(T) is null
                // because T is a class.
                if (ReflectionBinder.IsAvailable)
                {
                    return ReflectionBinder.CreateViewElementViaService<T>(textView, model);
                }
            } catch { }

            return default(T);
        }

        /// <summary>
        /// This returns null for every kind when the binder is unavailable, even for Text4 and
        /// TextBuffer, whose types do not depend on reflection.
        /// </summary>
        public static Type GetKindType(NodeKind kind)
        {
            if (ReflectionBinder.IsAvailable)
                return ReflectionBinder.GetKindType(kind);
            return null;
        }

        internal static bool IsKindAssignable(NodeKind kind, Type objectType)
        {
            // A null kind type gives false. So when the binder is unavailable, no object is
            // assignable to any kind.
            return GetKindType(kind)?.IsAssignableFrom(objectType) ?? false;
        }

        /// <summary>
        /// Null, which is also the parameter default, returns false, and so does every type while
        /// the binder is unavailable.
        /// </summary>
        internal static bool IsAdornmentType(Type type = null)
        {
            if (!ReflectionBinder.IsAvailable)
                return false;

            if (type == null)
                return false;

            // Only the namespace prefix is compared. Any type in that namespace counts, including
            // ones the binder never resolved.
            return type.FullName.StartsWith("Microsoft.VisualStudio.Text.Adornments.");
        }

        internal static bool TryGetContainer(object view, out ContainerElementWrapper container)
        {
            // The binder's TryAs methods compare exact runtime types, so an object of a derived
            // type is not recognized.
            return ReflectionBinder.TryAsContainer(view, out container);
        }

        internal static bool TryGetClassifiedText(object view, out ClassifiedTextElementWrapper textElement)
        {
            return ReflectionBinder.TryAsClassifiedText(view, out textElement);
        }

        internal static bool TryGetClassifiedRun(object view, out ClassifiedTextRunWrapper run)
        {
            return ReflectionBinder.TryAsClassifiedRun(view, out run);
        }

        internal static bool IsThematicBreak(object view)
        {
            // Unlike the exact-type TryGet methods, this uses IsAssignableFrom, and it is false
            // whenever the thematic break type was not found.
            return view != null && IsKindAssignable(NodeKind.ThematicBreak, view.GetType());
        }

        internal static bool TryGetImage(object view, out ImageElementWrapper image)
        {
            return ReflectionBinder.TryAsImageElement(view, out image);
        }

        /// <returns>true if running in Visual Studio 2017 or later, else false.</returns>
        internal static bool IsVisualStudio2017OrLater { get { try { return VaEditorUtils.GetVsVersion().Major >= 15; } catch { } return false; } }

        #endregion

        /// <summary>
        /// Looks up the given keys in the string resources of the Visual C++ package and returns the
        /// non-empty values found.
        /// </summary>
        internal static IEnumerable<string> ResourceKeys(params string[] keys)
        {
            // A null or empty key list yields nothing and does not take the lock.
            if (keys == null || keys.Length == 0)
                yield break;

            // Because this is an iterator, the lock is held between yields until enumeration
            // finishes or is disposed. FirstOrDefault in CountCommentLines disposes after the
            // first value, which releases the lock.
            lock (localizedStrings)
            {
                // The scan runs only while no Strings type has been cached.
                if (stringsType == null)
                {
                    // Exceptions from loading types are swallowed. Whatever was found before the
                    // exception stays cached, and otherwise the next call scans again.
                    try
                    {
                        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                        {
                            // The trailing comma restricts the match to that exact simple assembly
                            // name. A longer name that merely starts with the same text does not
                            // match.
                            if (assembly.FullName.StartsWith("Microsoft.VisualStudio.VC,"))
                            {
                                // GetTypes can throw for assemblies whose types fail to load; the
                                // surrounding catch absorbs this.
                                foreach (Type type in assembly.GetTypes())
                                {
                                    // The simple Name is compared, so the first type called
                                    // Strings in any namespace of that assembly is taken.
                                    if (type.Name.Equals("Strings"))
                                    {
                                        stringsType = type;
                                        // The break leaves only the type loop. The assembly loop
                                        // continues, so a Strings type in a later matching
                                        // assembly replaces this one.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }

                // If no Strings type was found, the enumeration ends without yielding anything.
                if (stringsType != null)
                {
                    foreach (string key in keys)
                    {
                        string value = null;
                        try
                        {
                            // A cache hit, including a cached null, skips reflection entirely.
                            if (!localizedStrings.TryGetValue(key, out value))
                            {
                                // Only public static properties are looked up. A key with no such
                                // property caches null.
                                PropertyInfo property = stringsType.GetProperty(key, BindingFlags.Static | BindingFlags.Public);
                                if (property != null && property.CanRead)
                                {
                                    object propertyValue = property.GetValue(null, null);
                                    // A non-null value is turned into text with ToString, so a
                                    // property that is not a string still yields text.
                                    value = propertyValue == null ? null : propertyValue.ToString();
                                }
                                // The value is cached even when it is null, so each missing key is
                                // reflected on only once.
                                localizedStrings[key] = value;
                            }
                        }
                        catch { }

                        // Null and empty values are skipped, so the output can be shorter than
                        // keys, and it keeps the order of keys. For keys (A, B) where A is
                        // missing, only B's value is yielded.
                        if (!string.IsNullOrEmpty(value))
                            yield return value;
                    }
                }
            }
        }

        #endregion

        #region SuperTip Checks

        /// <summary>
        /// Counts all of the comment lines of a SuperTip.
        /// </summary>
        /// <returns>
        /// The number of lines the comment takes up; zero if nothing was counted.
        /// </returns>
        internal static int CountCommentLines(object rootObj)
        {
            // The count grows during the walk. If an exception occurs midway, the value counted so
            // far is returned after logging.
            int commentLines = 0;

            try
            {
                // strings that a comment would not have
                string doNotStartWith = ResourceKeys("QuickInfo_MacroExpandsTo").FirstOrDefault();
                // Lines equal to one of these strings, exactly or after trimming, are not counted.
                List<string> exactMatches = new List<string>(ResourceKeys(
                    "QuickInfo_DocumentationSearch",
                    "QuickInfo_OnlineSearch"));
                // These are overload labels, tested by MatchesPatterns, where "{0}" in a label
                // stands for a number of digits.
                List<string> labels = new List<string>(ResourceKeys(
                    "AdditionalOverloadPlural",
                    "AdditionalOverloadSingular"));

                // Blank lines, lines that start with the macro expansion label and lines equal to
                // a search label are rejected. For an exact match "X", both "X" and "  X " are
                // rejected, while "X more" is kept.
                bool IsValidLine(string text)
                {
                    if (string.IsNullOrWhiteSpace(text))
                        return false;

                    // When that resource string is missing, doNotStartWith is null and this test
                    // is skipped.
                    if (doNotStartWith != null && text.StartsWith(doNotStartWith))
                        return false;

                    foreach (var exactMatch in exactMatches)
                    {
                        if (text.Equals(exactMatch) ||
                            text.Trim().Equals(exactMatch))
                        {
                            return false;
                        }
                    }

                    return true;
                }

                // This counts only the valid lines of a node's text. For "a\n\nb" it counts 2,
                // because the empty middle line fails IsValidLine.
                int CountLinesForString(string text)
                {
                    int count = 0;
                    foreach (string s in ReadLines(text))
                    {
                        if (IsValidLine(s))
                            ++count;
                    }

                    return count;
                }

                // Each root is walked as its own tree, with adornment reading and Text property
                // reading both turned on.
                void Counter(object root)
                {
                    // The root node has no parent, so the nodes it yields start at depth 1.
                    foreach (ElementNode node in EnumerateTextNodes(new ElementNode(null, root), true, true))
                    {
                        // Declarations, hyperlinks, images, thematic breaks, a bold macro
                        // expansion label and italic overload labels are not documentation, so
                        // they add nothing to the count.
                        if (node.IsDeclaration ||
                            node.IsHyperlink ||
                            node.IsImageElement ||
                            node.IsThematicBreakElement ||
                            (doNotStartWith != null && node.HasBoldLabel(doNotStartWith)) ||
                            node.MatchesPatterns(labels))
                            continue;

                        // A string or buffer line counts when it is a valid line; any other
                        // node that passes the filters counts one line.
                        if (node.IsString
                            || node.IsTextBuffer)
                            commentLines += CountLinesForString(node.Text);
                        else
                            commentLines++;
                    }
                }

                // A root that is a sequence is counted item by item, and each item is walked as a
                // separate tree.
                System.Collections.IEnumerable rootEnumerable = rootObj as System.Collections.IEnumerable;
                if (rootEnumerable != null)
                    foreach (object root in rootEnumerable)
                        Counter(root);
                else Counter(rootObj);
            }
            catch (Exception e)
            {
                // The message carries the exception text and the call stack; the exception does
                // not propagate to the caller.
                string logMessage = "ERROR: VaMef Exception Caught (CountCommentLines):\n" +
                    e.Message + "\nCallstack:\n" + e.StackTrace + "\n";
                DradaVia.VisualAssist.Interop.VaManagedService.Get().WriteToLog(logMessage);
            }

            // This is zero when nothing passed the filters or when an exception was thrown before
            // anything was counted.
            return commentLines;
        }
        #endregion

        #region Utilities

        /// <summary>
        /// Creates a single unified <see cref="string"/> from the elements produced by <see cref="EnumerateText"/>.
        /// </summary>
        /// <param name="source">the root element</param>
        /// <returns>A <see cref="string"/> of all inner text within <paramref name="source"/>.</returns>
        internal static string GetText(object source, bool useAdornments = true, bool readTextProperty = true)
        {
            // The snippets are joined with no separator. Line breaks appear only where
            // EnumerateText inserts them between the elements of a stacked container, so two
            // stacked texts "a" and "b" give "a" + Environment.NewLine + "b", while unstacked they
            // give "ab".
            StringBuilder s = new StringBuilder();
            foreach (string snippet in EnumerateText(source, useAdornments, readTextProperty))
            {
                // StringBuilder.Append ignores a null string, so null snippets from a Text
                // property add nothing.
                s.Append(snippet);
            }
            return s.ToString();
        }

        /// <summary>
        /// Enumerates the nodes of text below <paramref name="root"/>, one node per line where the text is known.
        /// </summary>
        private static IEnumerable<ElementNode> EnumerateTextNodes(ElementNode root, bool useAdornments = true, bool readTextProperty = true)
        {
            // A node with no object yields nothing.
            object obj = root.Object;
            if (obj == null)
                yield break;

            // A string root yields one node per line. Each node carries the line as its text and
            // the whole string as its Object, so IsString stays true for all of them.
            string rootText = obj as string;
            if (rootText != null)
            {
                foreach (string line in ReadLines(rootText))
                    yield return new ElementNode(root, line, obj);
                yield break;
            }

            // A buffer yields one node per line of its current snapshot, and each node's Object is
            // the ITextSnapshotLine. Those nodes are therefore neither IsString nor IsTextBuffer,
            // and Counter counts each of them as one line without applying IsValidLine.
            ITextBuffer buffer = obj as ITextBuffer;
            if (buffer != null)
            {
                foreach (ITextSnapshotLine snapshotLine in buffer.CurrentSnapshot.Lines)
                    yield return new ElementNode(root, snapshotLine.GetText(), snapshotLine);
                yield break;
            }

            // The adornment branch runs only on Visual Studio 2017 or later and for types in the
            // adornments namespace. An adornment that matches none of the checks below yields
            // nothing.
            Type type = obj.GetType();
            if (useAdornments && IsVisualStudio2017OrLater && IsAdornmentType(type))
            {
                // A thematic break yields a node whose lazy text comes from GetText. EnumerateText
                // yields nothing for a break, so that text is empty.
                if (IsThematicBreak(obj))
                {
                    yield return new ElementNode(root, obj);
                    yield break;
                }

                // The run's text, style, classification and action presence are read now, not
                // lazily. The style string comes from the flags enum's ToString.
                if (TryGetClassifiedRun(obj, out ClassifiedTextRunWrapper run))
                {
                    yield return new ElementNode(root, obj, run.Style.ToString(), run.Text, run.ClassificationTypeName, run.NavigationAction != null);
                    yield break;
                }

                // A classified text element becomes a single node whose text is all its runs
                // joined. The text is computed on first read, and line breaks inside the runs are
                // not split.
                if (TryGetClassifiedText(obj, out ClassifiedTextElementWrapper textElement))
                {
                    yield return new ElementNode(root, () => GetText(textElement.Target, useAdornments, readTextProperty), obj);
                    yield break;
                }

                // A container without the Stacked flag counts as one line, with flattened text. A
                // stacked container yields one node per child, and each child's parent is this
                // container's node.
                if (TryGetContainer(obj, out ContainerElementWrapper container))
                {
                    if (!container.Style.HasFlag(ContainerStyle.Stacked))
                    {
                        yield return new ElementNode(root, () => GetText(container.Target, useAdornments, readTextProperty), obj);
                        yield break;
                    }

                    // Children are not expanded further. A nested stacked container still becomes
                    // a single node with its flattened text.
                    foreach (object child in container.Elements)
                    {
                        if (TryGetClassifiedRun(child, out ClassifiedTextRunWrapper childRun))
                            yield return new ElementNode(root, child, childRun.Style.ToString(), childRun.Text, childRun.ClassificationTypeName, childRun.NavigationAction != null);
                        else
                            yield return new ElementNode(root, () => GetText(child, useAdornments, readTextProperty), child);
                    }
                }
                yield break;
            }

            // Objects that are not adornments are read only when readTextProperty is set.
            if (!readTextProperty)
                yield break;

            // The default object.ToString returns the type name, which equals type.ToString(). A
            // differing string means ToString is overridden, and its output is used as the text.
            string text = obj.ToString();
            if (string.Equals(text, type.ToString()))
            {
                // check for Text or GetText()
                text = null;
                // A Text property is preferred over a parameterless GetText method. A value that
                // is not a string becomes null through the as cast and yields no nodes.
                PropertyInfo pi = type.GetProperty("Text");
                if (pi != null)
                    text = pi.GetValue(obj, null) as string;
                else
                {
                    MethodInfo mi = type.GetMethod("GetText", Type.EmptyTypes);
                    if (mi != null)
                        text = mi.Invoke(obj, null) as string;
                }
            }

            // Null text, whether from a missing member or from a value that is not a string,
            // yields no nodes.
            if (text == null)
                yield break;

            // Each line gets its own node, and all of them share the original object, so their
            // kind reflects that object.
            foreach (string textLine in ReadLines(text))
                yield return new ElementNode(root, () => textLine, obj);
        }

        /// <summary>
        /// Attempts to get the inner text of the object.
        /// </summary>
        /// <param name="source">The object to get the inner text of.</param>
        /// <param name="useAdornments">Read the text of Visual Studio adornment elements.</param>
        /// <param name="readTextProperty">Inspect a Text property or a GetText method when the object has
        /// no other text.</param>
        /// <returns>The inner text of the target object.</returns>
        internal static IEnumerable<string> EnumerateText(object source, bool useAdornments = true, bool readTextProperty = true)
        {
            // Case order matters. String and ITextBuffer must come before the IEnumerable case,
            // because a string is enumerable and would otherwise be read character by character.
            switch (source)
            {
                case null:
                    break;
                case string s:
                    yield return s;
                    break;
                case ITextBuffer buffer:
                    // The whole current snapshot is returned as one string, with its line breaks
                    // kept.
                    yield return buffer.CurrentSnapshot.GetText();
                    break;
                case IEnumerable enumerableSource:
                    // Each item is flattened recursively with the same options, and no separator
                    // is placed between items.
                    foreach (var item in enumerableSource)
                        foreach (string foundText in EnumerateText(item, useAdornments, readTextProperty))
                            yield return foundText;
                    break;
                case ITextSnapshot snapshot:
                    yield return snapshot.GetText();
                    break;
                case ITextSnapshotLine snapshotLine:
                    yield return snapshotLine.GetText();
                    break;
                default:
                    // Types that reach this branch are either adornments or objects read through
                    // ToString or a Text member.
                    Type type = source.GetType();

                    // The adornment path needs Visual Studio 2017 or later as well as the
                    // adornments namespace. Otherwise even an adornment object falls to the
                    // ToString branch below.
                    if (useAdornments &&
                        IsVisualStudio2017OrLater &&
                        IsAdornmentType(type))
                    {
                        // A thematic break contributes no text. Line breaks in stacked containers
                        // come only from the separators added below.
                        if (IsThematicBreak(source))
                            yield break;

                        if (TryGetClassifiedRun(source, out ClassifiedTextRunWrapper run))
                        {
                            yield return run.Text;
                            yield break;
                        }

                        // A classified text element's runs are emitted one after another without
                        // separators.
                        if (TryGetClassifiedText(source, out ClassifiedTextElementWrapper textElement))
                        {
                            foreach (ClassifiedTextRunWrapper currRun in textElement.Runs)
                                yield return currRun.Text;
                            yield break;
                        }

                        // An adornment that is not a break, a run, a classified text or a
                        // container, such as an image element, contributes nothing.
                        if (TryGetContainer(source, out ContainerElementWrapper container))
                        {
                            // Stacked containers put Environment.NewLine between consecutive
                            // elements, never before the first or after the last. Three stacked
                            // elements a, b and c give a, newline, b, newline, c; an unstacked
                            // container gives abc.
                            bool stacked = container.Style.HasFlag(ContainerStyle.Stacked);
                            bool isFirst = true;
                            foreach (var element in container.Elements)
                            {
                                if (stacked)
                                {
                                    if (isFirst)
                                        isFirst = false;
                                    else
                                        yield return Environment.NewLine;
                                }
                                foreach (string elementText in EnumerateText(element, useAdornments, readTextProperty))
                                    yield return elementText;
                            }
                        }
                    }
                    else
                    {
                        // The result of an overridden ToString wins over any Text member.
                        string checkString = source.ToString();
                        if (!string.Equals(checkString, type.ToString()))
                            yield return checkString;
                        else if (readTextProperty)
                        {
                            // check for Text or GetText()
                            PropertyInfo pi = type.GetProperty("Text");
                            // This can yield null when Text holds something other than a string.
                            // GetText's StringBuilder skips such values.
                            if (pi != null)
                                yield return pi.GetValue(source, null) as string;
                            else
                            {
                                MethodInfo mi = type.GetMethod("GetText", Type.EmptyTypes);
                                if (mi != null)
                                    yield return mi.Invoke(source, null) as string;
                            }
                        }
                    }
                    break;
            }
        }

        internal static bool HasDescendantKind(object source, NodeKind kind)
        {
            // Any() stops at the first match, so only as much of the tree is walked as needed to
            // find one node of the kind.
            return EnumerateDescendants(source, kind).Any();
        }

        /// <summary>
        /// Enumerates through the body of text within <paramref name="source"/>.
        /// </summary>
        internal static IEnumerable<ElementNode> EnumerateDescendants(object source, NodeKind kind = NodeKind.Any)
        {
            // The top-level nodes get no parent, so their Depth is 0.
            return EnumerateDescendantsCore(source, kind, null);
        }

        /// <summary>
        /// Yields nodes in pre-order: a node comes before the nodes below it.
        /// </summary>
        private static IEnumerable<ElementNode> EnumerateDescendantsCore(object source, NodeKind kind, ElementNode parent)
        {
            if (source == null)
                yield break;

            // Strings and buffers are leaves here and are not split into lines, unlike in
            // EnumerateTextNodes.
            if (source is string || source is ITextBuffer)
            {
                ElementNode textNode = new ElementNode(parent, source);
                if (textNode.HasKind(kind))
                    yield return textNode;
                yield break;
            }

            // The Visual Studio version check only controls whether containers are expanded into
            // their elements.
            bool isModern = IsVisualStudio2017OrLater;
            ElementNode self = null;
            IEnumerable children = null;
            // A plain sequence gets no node of its own. Its items are enumerated directly, and
            // self stays null.
            IEnumerable enumerableSource = source as IEnumerable;
            if (enumerableSource != null)
                children = enumerableSource;
            else
            {
                // A non-sequence source is yielded before its children when it has the requested
                // kind.
                self = new ElementNode(parent, source);
                if (self.HasKind(kind))
                    yield return self;

                if (isModern && TryGetContainer(source, out ContainerElementWrapper container))
                    children = container.Elements;
            }

            // Adornment-namespace items recurse with self as their parent, which is null for a
            // sequence source, so those items start with no parent. Any other item becomes a leaf
            // whose parent is self, or the parent passed in when self is null.
            if (children != null)
            {
                foreach (var item in children)
                {
                    // Null items are skipped, because an ElementNode needs a non-null object for
                    // GetType.
                    if (item is null)
                        continue;

                    // While the binder is unavailable this is false for every item, so each item
                    // becomes a leaf.
                    if (IsAdornmentType(item.GetType()))
                    {
                        foreach (ElementNode descendant in EnumerateDescendantsCore(item, kind, self))
                            yield return descendant;
                    }
                    else
                    {
                        ElementNode node = new ElementNode(self ?? parent, item);
                        if (node.HasKind(kind))
                            yield return node;
                    }
                }
            }
            else if (TryGetClassifiedText(source, out ClassifiedTextElementWrapper textElement))
            {
                // Reached only for a source that is not a sequence, so self has been set. Each run
                // of a classified text element becomes a child node with its text read eagerly.
                foreach (ClassifiedTextRunWrapper run in textElement.Runs)
                {
                    if (run is null)
                        continue;

                    // The node holds the raw run object, not the wrapper, so ComputeKind on it
                    // recognizes a ClassifiedRun.
                    ElementNode runNode = new ElementNode(self, run.ReflectedObject, run.Style.ToString(), run.Text, run.ClassificationTypeName, run.NavigationAction != null);
                    if (runNode.HasKind(kind))
                        yield return runNode;
                }
            }
        }

        #endregion

        #region Wrapper Objects

        /// <summary>
        /// Pairs a moniker Guid with an integer id. ReadImageIdentifier fills it from the reflected
        /// ImageId through the guidField and idField fields.
        /// </summary>
        public struct ImageIdentifier
        {
            public readonly Guid Guid;
            public readonly int Id;

            public ImageIdentifier(Guid guid, int id)
            {
                Guid = guid;
                Id = id;
            }

            /// <summary>
            /// Empty is default(ImageIdentifier), returned when no identifier can be read.
            /// </summary>
            public static ImageIdentifier Empty
            {
                get { return default(ImageIdentifier); }
            }
        }

        /// <summary>
        /// Wraps an ImageElement.
        /// </summary>
        public sealed class ImageElementWrapper : ObjectWrapper
        {
            /// <summary>
            /// Keeps the raw ImageElement. No type check is done here, because callers go through
            /// TryAsImageElement or the binder.
            /// </summary>
            public ImageElementWrapper(object obj)
            {
                Target = obj;
            }

            /// <summary>
            /// The binder builds the reflected ImageId value from the Guid and Id, then constructs
            /// the ImageElement around it.
            /// </summary>
            public ImageElementWrapper(ImageIdentifier imageId) : this(ReflectionBinder.CreateImageElementFromIdentifier(imageId))
            {
            }

            /// <summary>
            /// The raw reflected element, returned to callers through AdornmentFactory.Unwrap.
            /// </summary>
            public object Target { get; private set; }

            public ImageIdentifier ImageId
            {
                // Each read reflects again, through getImageIdMethod, then guidField and idField.
                get { return ReflectionBinder.ReadImageIdentifier(Target); }
            }
        }

        /// <summary>
        /// Wraps a ClassifiedTextElement.
        /// </summary>
        public sealed class ClassifiedTextElementWrapper : ObjectWrapper
        {
            /// <summary>
            /// Stores the raw element. The static TryAs checks decide beforehand whether the object
            /// really is a ClassifiedTextElement.
            /// </summary>
            public ClassifiedTextElementWrapper(object reflectedObj)
            {
                Target = reflectedObj;
            }

            /// <summary>
            /// Target is null when the binder is unavailable or when runs is null.
            /// </summary>
            public ClassifiedTextElementWrapper(IEnumerable<ClassifiedTextRunWrapper> runs) : this(ReflectionBinder.CreateClassifiedTextElement(runs))
            {
            }

            /// <summary>
            /// This is the params form of the constructor, with the same null outcomes as the
            /// enumerable form.
            /// </summary>
            public ClassifiedTextElementWrapper(params ClassifiedTextRunWrapper[] runs) : this(ReflectionBinder.CreateClassifiedTextElement(runs))
            {
            }

            public static ClassifiedTextElementWrapper FromHyperlink(string text, string tooltip, Action navigationAction)
            {
                // A run with classification "text" and an action is what IsNavigable recognizes as
                // a hyperlink.
                return new ClassifiedTextElementWrapper(new ClassifiedTextRunWrapper[] { new ClassifiedTextRunWrapper("text", text, navigationAction, tooltip, ClassifiedTextRunStyle.Plain) });
            }

            public static ClassifiedTextElementWrapper FromText(string text)
            {
                // Uses the run constructor without an action, so the tooltip is also absent.
                return new ClassifiedTextElementWrapper(new ClassifiedTextRunWrapper[] { new ClassifiedTextRunWrapper("text", text, ClassifiedTextRunStyle.Plain) });
            }

            public object Target { get; private set; }

            /// <summary>Runs which make up each text component of this element.</summary>
            public IEnumerable<ClassifiedTextRunWrapper> Runs
            {
                // A new list is built on every read, with a fresh wrapper around each raw run.
                // When the Runs getter is missing or its result is not an IEnumerable<object>, the
                // list is empty.
                get
                {
                    List<ClassifiedTextRunWrapper> runs = new List<ClassifiedTextRunWrapper>();
                    foreach (object run in ReflectionBinder.GetRuns(Target))
                        runs.Add(new ClassifiedTextRunWrapper(run));
                    return runs;
                }
            }
        }

        /// <summary>
        /// Wraps a ClassifiedTextRun.
        /// </summary>
        public sealed class ClassifiedTextRunWrapper : ObjectWrapper
        {
            /// <summary>
            /// Binds the Text getter to this specific run as a closed delegate on first use. Later
            /// reads call the delegate instead of going through MethodInfo.Invoke.
            /// </summary>
            readonly System.Lazy<TextDelegate> textLazy;
            /// <summary>
            /// Binds the NavigationAction getter in the same way. The delegate is cached, not the
            /// action it returns.
            /// </summary>
            readonly System.Lazy<NavigationDelegate> actionLazy;

            #region ctor and dtor
            /// <summary>
            /// Building the delegates is deferred, so wrapping any object succeeds here, and
            /// problems only show on the first Text or NavigationAction read.
            /// </summary>
            public ClassifiedTextRunWrapper(object obj)
            {
                ReflectedObject = obj;
                textLazy = new System.Lazy<TextDelegate>(() => Delegate.CreateDelegate(typeof(TextDelegate), obj, ReflectionBinder.getTextMethod) as TextDelegate);
                actionLazy = new System.Lazy<NavigationDelegate>(() => Delegate.CreateDelegate(typeof(NavigationDelegate), obj, ReflectionBinder.getNavigationActionMethod) as NavigationDelegate);
            }

            /// <summary>
            /// The binder returns null when it is unavailable or the Style getter is missing; the
            /// wrapper then holds a null ReflectedObject.
            /// </summary>
            public ClassifiedTextRunWrapper(string classificationTypeName, string text, Action navigationAction, string tooltip = null, ClassifiedTextRunStyle style = ClassifiedTextRunStyle.Plain)
                : this(ReflectionBinder.CreateClassifiedRunElement(classificationTypeName, text, navigationAction, tooltip, style))
            { }

            /// <summary>
            /// Passes no action and no tooltip, which leads to the three-argument ClassifiedTextRun
            /// constructor.
            /// </summary>
            public ClassifiedTextRunWrapper(string classificationTypeName, string text, ClassifiedTextRunStyle style)
                : this(ReflectionBinder.CreateClassifiedRunElement(classificationTypeName, text, null, null, style))
            { }
            #endregion

            #region Getters
            public object ReflectedObject { get; private set; }

            /// <summary>
            /// An empty string comes back when the getter is missing or returns null.
            /// </summary>
            public string ClassificationTypeName => ReflectionBinder.ReadClassificationTypeName(ReflectedObject);
            /// <summary>
            /// The Lazy caches the bound delegate only, so each read calls the run's getter again.
            /// </summary>
            public string Text => textLazy.Value();

            /// <summary>
            /// Style flags associated with this run.
            /// </summary>
            public ClassifiedTextRunStyle Style => ReflectionBinder.ReadStyle(ReflectedObject);

            /// <summary>
            /// Each read calls the bound getter; the result is null for runs without an action.
            /// </summary>
            public Action NavigationAction => actionLazy.Value();

            /// <summary>
            /// Text to display in the tooltip
            /// </summary>
            public string Tooltip => ReflectionBinder.ReadTooltip(ReflectedObject);
            #endregion

            /// <summary>
            /// This delegate matches the parameterless string getter so that it can be bound to a
            /// run instance.
            /// </summary>
            private delegate string TextDelegate();
            /// <summary>
            /// This delegate matches the parameterless Action getter in the same way.
            /// </summary>
            private delegate Action NavigationDelegate();
        }

        /// <summary>
        /// Wraps a ContainerElement.
        /// </summary>
        public class ContainerElementWrapper : ObjectWrapper
        {
            /// <summary>
            /// Binds the Elements getter to this container on first use and caches the delegate.
            /// </summary>
            private readonly System.Lazy<ElementsDelegate> elementsLazy;

            #region CTOR and DTOR
            public ContainerElementWrapper(object obj)
            {
                Target = obj;
                // The constructor itself does no type check; TryAsContainer or the binder decides
                // whether obj is a ContainerElement.
                elementsLazy = new System.Lazy<ElementsDelegate>(() => Delegate.CreateDelegate(typeof(ElementsDelegate), obj, ReflectionBinder.getElementsMethod) as ElementsDelegate);
            }

            /// <summary>
            /// Target comes from the binder's reflected ContainerElement constructor, with the
            /// style converted to the reflected enum.
            /// </summary>
            public ContainerElementWrapper(ContainerStyle style, IEnumerable<object> elements) : this(ReflectionBinder.CreateContainerElement(style, elements))
            {
            }

            /// <summary>
            /// This is the params form of the constructor, reaching the same binder constructor.
            /// </summary>
            public ContainerElementWrapper(ContainerStyle style, params object[] elements) : this(ReflectionBinder.CreateContainerElement(style, elements))
            {
            }
            #endregion

            public object Target { get; private set; }

            /// <summary>
            /// Each read calls the container's getter again through the cached delegate.
            /// </summary>
            public IEnumerable<object> Elements => elementsLazy.Value();

            /// <summary>
            /// Reads the reflected style and converts it by its numeric value into the local flags.
            /// </summary>
            public ContainerStyle Style => ReflectionBinder.ReadContainerStyle(Target);

            /// <summary>
            /// This delegate matches the parameterless Elements getter so that it can be bound to a
            /// container instance.
            /// </summary>
            private delegate IEnumerable<object> ElementsDelegate();
        }

        /// <summary>
        /// Wraps a ThematicBreakElement.
        /// </summary>
        public class ThematicBreakElementWrapper : ObjectWrapper
        {
            /// <summary>
            /// Stores the raw element, or the fallback object the binder returned.
            /// </summary>
            public ThematicBreakElementWrapper(object reflectedObj)
            {
                Target = reflectedObj;
            }

            /// <summary>
            /// When the break type is missing, the target is a classified newline element. That
            /// element is null as well when the binder is unavailable.
            /// </summary>
            public ThematicBreakElementWrapper() : this(ReflectionBinder.CreateThematicBreakElement()) { }

            public object Target { get; private set; }
        }

        #endregion

        #region Reflection

        /// <summary>
        /// Looks up the types of Microsoft.VisualStudio.Text.Adornments and their members at runtime.
        /// </summary>
        private class ReflectionBinder
        {
            /// <summary>
            /// Used only by CreateViewElementViaService, together with createViewElementMethod.
            /// </summary>
            internal static readonly Type viewElementFactoryType;
            internal static readonly MethodInfo createViewElementMethod;
            internal static readonly Type classifiedRunType;
            internal static readonly MethodInfo getClassificationTypeNameMethod;
            internal static readonly MethodInfo getStyleMethod;
            /// <summary>
            /// Bound per run by ClassifiedTextRunWrapper to produce its Text delegate.
            /// </summary>
            internal static readonly MethodInfo getTextMethod;
            /// <summary>
            /// Bound per run for NavigationAction. It is not required by IsAvailable.
            /// </summary>
            internal static readonly MethodInfo getNavigationActionMethod;
            internal static readonly MethodInfo getTooltipMethod;
            internal static readonly Type classifiedTextElementType;
            internal static readonly MethodInfo getRunsMethod;
            internal static readonly Type containerElementType;
            internal static readonly MethodInfo getElementsMethod;
            internal static readonly MethodInfo getContainerStyleMethod;
            internal static readonly Type imageElementType;
            internal static readonly MethodInfo getImageIdMethod;
            /// <summary>
            /// Public fields of the ImageId return type, read by ReadImageIdentifier. Both stay
            /// null when the getter is missing.
            /// </summary>
            internal static readonly FieldInfo guidField;
            internal static readonly FieldInfo idField;
            internal static readonly Type thematicBreakElementType;
            /// <summary>
            /// Set once by the static constructor. It needs the run type with its
            /// ClassificationTypeName and Text getters, the classified text type with Runs, the
            /// image type with ImageId, and the container type with Elements. The style, tooltip,
            /// navigation and container style getters, the thematic break type and the factory
            /// service are not required.
            /// </summary>
            public static readonly bool IsAvailable;

            /// <summary>
            /// Runs once, on the first access to any member of ReflectionBinder. All the other
            /// lookups use the namespace and assembly of the compile-time reference to
            /// IViewElementFactoryService.
            /// </summary>
            static ReflectionBinder()
            {
                Type factoryServiceType = typeof(Microsoft.VisualStudio.Text.Adornments.IViewElementFactoryService);
                // This gives the namespace with its trailing dot, so bare type names can be
                // appended to it.
                string namespacePrefix = GetNamespacePrefix(factoryServiceType);
                Assembly vsTextAssembly = factoryServiceType.Assembly;

                // IViewElementFactoryService.CreateViewElement<TView>(ITextView textView, object model)
                viewElementFactoryType = vsTextAssembly.GetType(namespacePrefix + "IViewElementFactoryService");
                if (viewElementFactoryType != null)
                {
                    // Looked up by name alone. It is generic, so CreateViewElementViaService
                    // closes it over T with MakeGenericMethod on every call.
                    createViewElementMethod = viewElementFactoryType.GetMethod("CreateViewElement");
                }

                // ContainerElement
                containerElementType = vsTextAssembly.GetType(namespacePrefix + "ContainerElement");
                if (containerElementType != null)
                {
                    // Getters are found by their accessor method names, so MethodInfo.Invoke and
                    // Delegate.CreateDelegate can use them directly.
                    getElementsMethod = containerElementType.GetMethod("get_Elements");
                    getContainerStyleMethod = containerElementType.GetMethod("get_Style");
                }

                // ClassifiedTextElement
                classifiedTextElementType = vsTextAssembly.GetType(namespacePrefix + "ClassifiedTextElement");
                if (classifiedTextElementType != null)
                {
                    // The result of Runs is later cast to IEnumerable<object> by GetRuns.
                    getRunsMethod = classifiedTextElementType.GetMethod("get_Runs");
                }

                // ClassifiedTextRun
                classifiedRunType = vsTextAssembly.GetType(namespacePrefix + "ClassifiedTextRun");
                if (classifiedRunType != null)
                {
                    // The five getters of the run type are looked up independently, and any of
                    // them may be missing.
                    getClassificationTypeNameMethod = classifiedRunType.GetMethod("get_ClassificationTypeName");
                    getStyleMethod = classifiedRunType.GetMethod("get_Style");
                    getTextMethod = classifiedRunType.GetMethod("get_Text");
                    getNavigationActionMethod = classifiedRunType.GetMethod("get_NavigationAction");
                    getTooltipMethod = classifiedRunType.GetMethod("get_Tooltip");
                }

                // ImageElement
                imageElementType = vsTextAssembly.GetType(namespacePrefix + "ImageElement");
                if (imageElementType != null)
                {
                    // The ImageId getter's return type is also used to construct new ImageId
                    // values in the Create methods.
                    getImageIdMethod = imageElementType.GetMethod("get_ImageId");
                    if (getImageIdMethod != null)
                    {
                        // The fields are looked up on the getter's return type, so they follow
                        // whatever type the reflected ImageId has.
                        guidField = getImageIdMethod.ReturnType.GetField("Guid");
                        idField = getImageIdMethod.ReturnType.GetField("Id");
                    }
                }

                // ThematicBreakElement
                thematicBreakElementType = vsTextAssembly.GetType(namespacePrefix + "ThematicBreakElement");

                // Every method or type needed for reading the main element kinds must be present;
                // otherwise all TryAs checks and create paths report no support.
                IsAvailable = classifiedRunType != null
                    && getClassificationTypeNameMethod != null
                    && getTextMethod != null
                    && classifiedTextElementType != null
                    && getRunsMethod != null
                    && imageElementType != null
                    && getImageIdMethod != null
                    && containerElementType != null
                    && getElementsMethod != null;
            }

            internal static T CreateViewElementViaService<T>(ITextView textView, object model) where T : class
            {
                object service;
                // The service is looked up by its runtime type. When the type, the method or the
                // service is missing, the result is null.
                if (viewElementFactoryType != null && createViewElementMethod != null && VaExportProvider.TryGetService(viewElementFactoryType, out service))
                {
                    // The method is closed over T on every call. The as cast turns a result that
                    // is not a T into null.
                    return createViewElementMethod.MakeGenericMethod(new Type[] { typeof(T) }).Invoke(service, new object[] { textView, model }) as T;
                }
                return default(T);
            }

            internal static object CreateThematicBreakElement()
            {
                // When the break type is missing, a classified text element holding
                // Environment.NewLine stands in, so stacked text still breaks the line.
                if (thematicBreakElementType != null)
                    return Activator.CreateInstance(thematicBreakElementType);
                return ClassifiedTextElementWrapper.FromText(Environment.NewLine).Target;
            }

            /// <summary>
            /// This expects containerElementType and getContainerStyleMethod to be resolved and
            /// does not consult IsAvailable.
            /// </summary>
            internal static object CreateContainerElement(ContainerStyle style, IEnumerable<object> elements)
            {
                // Enum.ToObject maps the local flags onto the reflected enum by numeric value, so
                // ContainerStyle must keep the same numbers. For example, Stacked |
                // VerticalPadding = 3 becomes the reflected value 3.
                object containerStyle = Enum.ToObject(getContainerStyleMethod.ReturnType, style);
                // Activator picks the ContainerElement constructor that matches a style and an
                // element sequence.
                return Activator.CreateInstance(containerElementType, new object[] { containerStyle, elements });
            }

            internal static object CreateImageElementFromId(Guid guid, int id)
            {
                // Builds the reflected ImageId through its constructor taking a Guid and an int,
                // then passes it to the ImageElement constructor.
                object imageId = Activator.CreateInstance(getImageIdMethod.ReturnType, new object[] { guid, id });
                return Activator.CreateInstance(imageElementType, new object[] { imageId });
            }

            internal static object CreateImageElementFromIdentifier(ImageIdentifier imageIdentifier)
            {
                // The same construction as CreateImageElementFromId, with the two values taken
                // from the local identifier.
                object imageId = Activator.CreateInstance(getImageIdMethod.ReturnType, new object[] { imageIdentifier.Guid, imageIdentifier.Id });
                return Activator.CreateInstance(imageElementType, new object[] { imageId });
            }

            internal static object CreateClassifiedTextElement(IEnumerable<ClassifiedTextRunWrapper> runs)
            {
                // Returns null rather than throwing when reflection support is missing or no runs
                // are given.
                if (!IsAvailable || runs == null)
                    return null;

                // The runs are enumerated twice, once by Count() and once by the loop, so the
                // sequence must produce the same runs both times. A typed array lets Activator
                // find the constructor that takes ClassifiedTextRun values.
                Array classifiedTextRuns = Array.CreateInstance(classifiedRunType, runs.Count());

                int count = 0;
                // SetValue requires each ReflectedObject to be a ClassifiedTextRun or null; any
                // other object makes it throw.
                foreach (ClassifiedTextRunWrapper run in runs)
                    classifiedTextRuns.SetValue(run.ReflectedObject, count++);

                return Activator.CreateInstance(classifiedTextElementType, new object[] { classifiedTextRuns });
            }

            internal static object CreateClassifiedRunElement(string classificationTypeName, string text, Action navigationAction, string tooltip = null, ClassifiedTextRunStyle style = ClassifiedTextRunStyle.Plain)
            {
                // The Style getter is needed only to learn the reflected enum type for the
                // conversion below.
                if (!IsAvailable || getStyleMethod == null)
                    return null;

                // The flags map by number. For example, Bold | Italic = 0x0003 becomes the
                // reflected style with value 3.
                object classifiedTextRunStyle = Enum.ToObject(getStyleMethod.ReturnType, style);

                // Only runs that have an action use the five-argument constructor, which is the
                // only one given the tooltip.
                if (navigationAction != null)
                    return Activator.CreateInstance(classifiedRunType, new object[] { classificationTypeName, text, navigationAction, tooltip, classifiedTextRunStyle });
                // Without an action, the three-argument constructor is used and the tooltip is
                // dropped.
                return Activator.CreateInstance(classifiedRunType, new object[] { classificationTypeName, text, classifiedTextRunStyle });
            }

            private static string GetNamespacePrefix(Type type)
            {
                // The prefix keeps the trailing dot. For
                // "Microsoft.VisualStudio.Text.Adornments.IViewElementFactoryService" minus
                // "IViewElementFactoryService", it yields "Microsoft.VisualStudio.Text.Adornments.", so a
                // bare type name can be appended directly.
                return type.FullName.Substring(0, type.FullName.Length - type.Name.Length);
            }

            /// <summary>
            /// Text4 needs an exact string type. Every other kind is tested with IsAssignableFrom
            /// against the resolved type, which is false when that type is missing.
            /// </summary>
            public static bool IsKindMatch(object obj, NodeKind kind)
            {
                if (obj == null)
                    return false;
                if (kind == NodeKind.Text4)
                    return obj.GetType() == typeof(string);
                return GetKindType(kind)?.IsAssignableFrom(obj.GetType()) ?? false;
            }

            /// <summary>
            /// Only single kinds map to a type. None, Any, TextKinds and NonText fall to the
            /// default case and return null.
            /// </summary>
            public static Type GetKindType(NodeKind kind)
            {
                switch (kind)
                {
                    case NodeKind.Text4:
                        return typeof(string);
                    case NodeKind.TextBuffer:
                        return typeof(ITextBuffer);
                    case NodeKind.Container:
                        return containerElementType;
                    case NodeKind.Image:
                        return imageElementType;
                    case NodeKind.ClassifiedText:
                        return classifiedTextElementType;
                    case NodeKind.ClassifiedRun:
                        return classifiedRunType;
                    case NodeKind.ThematicBreak:
                        return thematicBreakElementType;
                    default:
                        return null;
                }
            }

            /// <summary>
            /// All three reflected members must exist; otherwise Empty is returned without invoking
            /// anything.
            /// </summary>
            public static ImageIdentifier ReadImageIdentifier(object rootObj)
            {
                if (getImageIdMethod != null
                    && guidField != null
                    && idField != null)
                {
                    object imageId = getImageIdMethod.Invoke(rootObj, null);
                    if (imageId != null)
                    {
                        // Unboxing requires the reflected fields to hold a Guid and an int.
                        Guid guid = (Guid)guidField.GetValue(imageId);
                        int id = (int)idField.GetValue(imageId);
                        return new ImageIdentifier(guid, id);
                    }
                }

                return ImageIdentifier.Empty;
            }

            public static IEnumerable<object> GetElements(object rootObj)
            {
                // Falls back to an empty sequence when the getter is missing or its result is not
                // an IEnumerable<object>.
                return getElementsMethod?.Invoke(rootObj, null) as IEnumerable<object>
                    ?? AdornmentFactory.Empty<object>();
            }

            /// <summary>
            /// Gets the flag(s) associated with a container.
            /// </summary>
            public static ContainerStyle ReadContainerStyle(object rootObj)
            {
                // Convert.ToInt32 reads the reflected enum's numeric value, which is then cast to
                // the local flags. The reflected Stacked (1) becomes ContainerStyle.Stacked, and a
                // missing getter gives None.
                object val = getContainerStyleMethod?.Invoke(rootObj, null);
                if (val != null)
                    return (ContainerStyle)Convert.ToInt32(val);
                return ContainerStyle.None;
            }

            public static IEnumerable<object> GetRuns(object rootObj)
            {
                // Falls back to an empty sequence in the same way as GetElements.
                return getRunsMethod?.Invoke(rootObj, null) as IEnumerable<object>
                    ?? AdornmentFactory.Empty<object>();
            }

            public static ClassifiedTextRunStyle ReadStyle(object rootObj)
            {
                // The boxed reflected enum is cast directly to the local flags. When the getter is
                // missing, the boxed int 0 gives Plain.
                return (ClassifiedTextRunStyle)(getStyleMethod?.Invoke(rootObj, null) ?? (object)0);
            }

            public static string ReadClassificationTypeName(object rootObj)
            {
                // An empty string stands in for a missing getter or a null name.
                return getClassificationTypeNameMethod?.Invoke(rootObj, null) as string ?? "";
            }

            public static string ReadText(object rootObj)
            {
                // Unlike the wrapper's Text, this goes through MethodInfo.Invoke on every call and
                // returns an empty string instead of null.
                return getTextMethod?.Invoke(rootObj, null) as string ?? "";
            }

            public static Action ReadNavigationAction(object rootObj)
            {
                // Null for runs without an action, and also when the getter is missing.
                return getNavigationActionMethod?.Invoke(rootObj, null) as Action;
            }

            public static string ReadTooltip(object rootObj)
            {
                // Null when the getter is missing or the run has no tooltip.
                return getTooltipMethod?.Invoke(rootObj, null) as string;
            }

            public static bool TryAsClassifiedText(object rootObj, out ClassifiedTextElementWrapper textElement)
            {
                // The type must be exactly the reflected type, not a subtype. When IsAvailable is
                // false this is always false, even if the type was found.
                if (IsAvailable && rootObj != null && classifiedTextElementType == rootObj.GetType())
                {
                    textElement = new ClassifiedTextElementWrapper(rootObj);
                    return true;
                }

                textElement = null;
                return false;
            }

            public static bool TryAsClassifiedRun(object rootObj, out ClassifiedTextRunWrapper run)
            {
                // Same exact-type rule as TryAsClassifiedText.
                if (IsAvailable && rootObj != null && classifiedRunType == rootObj.GetType())
                {
                    run = new ClassifiedTextRunWrapper(rootObj);
                    return true;
                }

                run = null;
                return false;
            }

            public static bool TryAsImageElement(object rootObj, out ImageElementWrapper image)
            {
                // Same exact-type rule; an image is recognized only while IsAvailable is true.
                if (IsAvailable && rootObj != null && imageElementType == rootObj.GetType())
                {
                    image = new ImageElementWrapper(rootObj);
                    return true;
                }

                image = null;
                return false;
            }

            public static bool TryAsContainer(object rootObj, out ContainerElementWrapper container)
            {
                // Same exact-type rule; non-container objects leave the out value null.
                if (IsAvailable && rootObj != null && containerElementType == rootObj.GetType())
                {
                    container = new ContainerElementWrapper(rootObj);
                    return true;
                }

                container = null;
                return false;
            }
        }

        #endregion

        #region Text Nodes

        /// <summary>
        /// A node of text within a tooltip tree.
        /// </summary>
        internal class ElementNode
        {
            /// <summary>
            /// The default Style and ClassificationTypeName for nodes that were not built from a
            /// classified run.
            /// </summary>
            public const string EmptyValue = "";

            object obj;
            ElementNode parent;
            bool hasAction;
            string style;
            /// <summary>
            /// The text is computed once, on the first read of Text, and then cached. The wrappers,
            /// by contrast, call the getter on each read.
            /// </summary>
            readonly System.Lazy<string> textLazy;
            /// <summary>
            /// The kind is computed once, on the first read of TypeFlags.
            /// </summary>
            readonly System.Lazy<NodeKind> typeFlagsLazy;
            string classificationTypeName;
            Type objectType;

            #region Constructors
            /// <summary>
            /// Base Constructor
            /// </summary>
            public ElementNode(ElementNode parent, object obj)
            {
                // Precondition: obj must not be null, because GetType is called on it.
                Parent = parent;
                Style = EmptyValue;
                ClassificationTypeName = EmptyValue;
                ObjectType = obj.GetType();
                HasAction = false;
                Object = obj;

                // The text is the full flattening of obj, with adornment reading and Text property
                // reading both on, computed on first read.
                textLazy = new System.Lazy<string>(() => AdornmentFactory.GetText(obj, true, true));
                typeFlagsLazy = new System.Lazy<NodeKind>(() => ComputeKind());
            }

            /// <summary>
            /// Constructor with text override
            /// </summary>
            public ElementNode(ElementNode parent, Func<string> textGenerator, object obj)
            {
                // Reads of Text run textGenerator at most once.
                Parent = parent;
                Style = EmptyValue;
                ClassificationTypeName = EmptyValue;
                ObjectType = obj.GetType();
                HasAction = false;
                Object = obj;

                // The generator can capture state that is read only when Text is first requested,
                // such as a container to flatten.
                textLazy = new System.Lazy<string>(textGenerator);
                typeFlagsLazy = new System.Lazy<NodeKind>(() => ComputeKind());
            }

            /// <summary>
            /// Constructor with text override
            /// </summary>
            public ElementNode(ElementNode parent, string text, object obj)
            {
                // Used for lines already split from a string or a buffer, where the text is known
                // up front.
                Parent = parent;
                Style = EmptyValue;
                ClassificationTypeName = EmptyValue;
                ObjectType = obj.GetType();
                HasAction = false;
                Object = obj;

                textLazy = new System.Lazy<string>(() => text);
                typeFlagsLazy = new System.Lazy<NodeKind>(() => ComputeKind());
            }

            /// <summary>
            /// Constructor for a classified text run
            /// </summary>
            public ElementNode(
                ElementNode parent,
                object obj,
                string styleInfo,
                string strVal,
                string classificationTypeName,
                bool actionInfo)
            {
                // The style is the text of a flags value, for example "Bold, Italic" or "Plain".
                // HasStyle compares against that exact string.
                Parent = parent;
                Style = styleInfo;
                ClassificationTypeName = classificationTypeName;
                ObjectType = obj.GetType();
                HasAction = actionInfo;
                Object = obj;

                // The run's text was read before construction, so this node never reflects again
                // for its text.
                textLazy = new System.Lazy<string>(() => strVal);
                typeFlagsLazy = new System.Lazy<NodeKind>(() => ComputeKind());
            }
            #endregion

            #region Supporting Getters/Setters
            /// <summary>
            /// The object represented by this node.
            /// </summary>
            public object Object { get => obj; private set => obj = value; }

            /// <summary>
            /// The parent of this node.
            /// </summary>
            public ElementNode Parent { get => parent; private set => parent = value; }

            /// <summary>
            /// Finds the relative depth of this node.
            /// </summary>
            /// <returns>
            /// 0 if this node has no parent, 1 + depth of parent otherwise.
            /// </returns>
            public int Depth => Parent != null ? Parent.Depth + 1 : 0;

            /// <summary>
            /// The first match wins, so a single flag is returned and never a combination. Objects
            /// that match nothing give None, for example snapshot lines, or adornments while the
            /// binder is unavailable.
            /// </summary>
            private NodeKind ComputeKind()
            {
                // The three wrapper checks compare exact types, so at most one of them can succeed
                // for a given object.
                if (TryGetContainer(out _))
                    return NodeKind.Container;
                if (TryGetClassifiedRun(out _))
                    return NodeKind.ClassifiedRun;
                if (TryGetClassifiedText(out _))
                    return NodeKind.ClassifiedText;
                if (IsString)
                    return NodeKind.Text4;
                if (IsTextBuffer)
                    return NodeKind.TextBuffer;
                if (IsImageElement)
                    return NodeKind.Image;
                if (IsThematicBreakElement)
                    return NodeKind.ThematicBreak;
                return NodeKind.None;
            }

            /// <summary>
            /// Determines if this element is of any of the kinds indicated by <paramref name="kind"/>.
            /// NodeKind.Any matches every element.
            /// </summary>
            public bool HasKind(NodeKind kind)
            {
                // Any matches every node, including those of kind None. Otherwise a bit test
                // decides: TextKinds (3) matches a Text4 (1) node because 1 & 3 is not 0, while
                // None (0) never matches.
                if (kind == NodeKind.Any)
                    return true;
                return (TypeFlags & kind) != 0;
            }

            /// <summary>
            /// Determines whether the first run of this node, or of the first element of a plain container,
            /// is bold and matches <paramref name="label"/>.
            /// </summary>
            /// <param name="label">If null, only the bold style is checked.</param>
            internal bool HasBoldLabel(string label = null)
            {
                // First checks this node's own first run, then only the first element of a
                // container whose style is exactly None.
                if (IsBoldLabel(this, label))
                    return true;

                if (TryGetContainer(out ContainerElementWrapper container) && container.Style == ContainerStyle.None)
                {
                    // The return inside the loop means only the first element is examined. An
                    // empty container falls through and returns false.
                    foreach (object sub in container.Elements)
                    {
                        return IsBoldLabel(new ElementNode(this, sub), label);
                    }
                }

                return false;
            }

            /// <summary>
            /// Only the first run of a classified text element is checked. Its style must equal
            /// Bold exactly, so Bold | Italic fails. A null label accepts any bold first run, and
            /// label matching is an exact, case-sensitive comparison.
            /// </summary>
            private static bool IsBoldLabel(ElementNode node, string label)
            {
                if (node.TryGetClassifiedText(out ClassifiedTextElementWrapper tElement))
                {
                    foreach (ClassifiedTextRunWrapper run in tElement.Runs)
                    {
                        // The return ends the loop on the first run, so later runs are never
                        // examined.
                        return run.Style == ClassifiedTextRunStyle.Bold && (label == null || run.Text.Equals(label));
                    }
                }

                return false;
            }

            internal bool TryGetContainer(out ContainerElementWrapper container)
            {
                // These node-level TryGet methods apply the binder's exact-type checks to this
                // node's object.
                return ReflectionBinder.TryAsContainer(Object, out container);
            }

            internal bool TryGetClassifiedText(out ClassifiedTextElementWrapper tElement)
            {
                return ReflectionBinder.TryAsClassifiedText(Object, out tElement);
            }

            internal bool TryGetClassifiedRun(out ClassifiedTextRunWrapper run)
            {
                return ReflectionBinder.TryAsClassifiedRun(Object, out run);
            }

            /// <summary>
            /// Stops reading at the second item. For [a] it gives true with a; for [] it gives
            /// false; for [a, b] it gives false, and single is left as a, which callers ignore when
            /// the result is false.
            /// </summary>
            private static bool TryGetSingle<T>(IEnumerable<T> items, out T single) where T : class
            {
                single = null;
                if (items == null)
                    return false;

                int count = 0;
                foreach (T item in items)
                {
                    if (++count > 1)
                        return false;
                    single = item;
                }

                return count == 1;
            }

            /// <summary>
            /// Determines whether the single italic run of this node matches one of <paramref name="patterns"/>,
            /// where "{0}" in a pattern stands for a number.
            /// </summary>
            public bool MatchesPatterns(IEnumerable<string> patterns)
            {
                // A run is matched directly, a classified text element only when it holds exactly
                // one run, and a container with style None only when it holds exactly one element,
                // which is checked recursively.
                if (TryGetClassifiedRun(out ClassifiedTextRunWrapper run))
                    return MatchesPattern(run, patterns);

                if (TryGetClassifiedText(out ClassifiedTextElementWrapper tElement))
                    return TryGetSingle(tElement.Runs, out ClassifiedTextRunWrapper run1) && MatchesPattern(run1, patterns);

                if (TryGetContainer(out ContainerElementWrapper container) && container.Style == ContainerStyle.None)
                {
                    // Stacked or padded containers are never matched, since the condition above
                    // requires style None.
                    if (TryGetSingle(container.Elements, out object sub))
                    {
                        ElementNode subNode = new ElementNode(this, sub);
                        return subNode.MatchesPatterns(patterns);
                    }
                    return false;
                }

                return false;
            }

            /// <summary>
            /// Determines if the output of this node is a declaration of the symbol we are hovering against
            /// </summary>
            public bool IsDeclaration
            {
                // True when any run carries UseClassificationStyle. Containers with style None are
                // searched element by element; other containers, strings and buffers give false.
                get
                {
                    if (TryGetClassifiedRun(out ClassifiedTextRunWrapper aRun))
                        return aRun.Style.HasFlag(ClassifiedTextRunStyle.UseClassificationStyle);
                    else if (TryGetClassifiedText(out ClassifiedTextElementWrapper tElement))
                    {
                        foreach (ClassifiedTextRunWrapper subRun in tElement.Runs)
                            if (subRun.Style.HasFlag(ClassifiedTextRunStyle.UseClassificationStyle))
                                return true;
                    }
                    else if (TryGetContainer(out ContainerElementWrapper container) &&
                       container.Style == ContainerStyle.None)
                    {
                        foreach (object sub in container.Elements)
                        {
                            // Each element is wrapped in a temporary child node so that the same
                            // run and text checks apply recursively.
                            ElementNode subNode = new ElementNode(this, sub);
                            if (subNode.IsDeclaration)
                                return true;
                        }
                    }

                    return false;
                }
            }

            /// <summary>
            /// Determines if the output of this node is a hyper link
            /// </summary>
            public bool IsHyperlink
            {
                // A hyperlink must be a single navigable run. A classified text element with two
                // runs gives false even if both runs are navigable.
                get
                {
                    if (TryGetClassifiedRun(out ClassifiedTextRunWrapper run))
                        return IsNavigable(run);

                    if (TryGetClassifiedText(out ClassifiedTextElementWrapper tElement))
                        return TryGetSingle(tElement.Runs, out ClassifiedTextRunWrapper run1) && IsNavigable(run1);

                    if (TryGetContainer(out ContainerElementWrapper container) &&
                        container.Style == ContainerStyle.None)
                    {
                        // The container form needs exactly one element, and that element is then
                        // checked recursively.
                        if (TryGetSingle(container.Elements, out object sub))
                        {
                            ElementNode subNode = new ElementNode(this, sub);
                            return subNode.IsHyperlink;
                        }
                        return false;
                    }

                    return false;
                }
            }

            /// <summary>
            /// A null Style gives false. The comparison is exact, so it must match the flags text,
            /// for example "Bold, Italic".
            /// </summary>
            public bool HasStyle(string style) => Style?.Equals(style) ?? false;
            /// <summary>
            /// A null name gives false; otherwise the comparison is exact and case-sensitive.
            /// </summary>
            public bool HasClassificationType(string className) => ClassificationTypeName?.Equals(className) ?? false;

            /// <summary>
            /// Determines whether this node is a thematic break.
            /// </summary>
            public bool IsThematicBreakElement => AdornmentFactory.IsKindAssignable(NodeKind.ThematicBreak, ObjectType);

            /// <summary>
            /// Determines whether this node is an image element.
            /// </summary>
            public bool IsImageElement => AdornmentFactory.IsKindAssignable(NodeKind.Image, ObjectType);

            /// <summary>
            /// Determines whether this node has no parent.
            /// </summary>
            public bool IsRoot => Parent == null;

            /// <summary>
            /// Determines whether this node is a string.
            /// </summary>
            public bool IsString => Object is string;

            /// <summary>
            /// Determines whether this node is a Text Buffer.
            /// </summary>
            public bool IsTextBuffer => Object is ITextBuffer;

            /// <summary>
            /// True only for nodes built from a run that has an action; the other constructors set
            /// false.
            /// </summary>
            public bool HasAction { get => hasAction; private set => hasAction = value; }
            public string Style { get => style; private set => style = value; }
            /// <summary>
            /// The first read runs the text source chosen by the constructor, and later reads
            /// return the cached value.
            /// </summary>
            public string Text => textLazy.Value;
            /// <summary>
            /// The first read runs ComputeKind, and later reads return the cached kind.
            /// </summary>
            public NodeKind TypeFlags => typeFlagsLazy.Value;

            public string ClassificationTypeName { get => classificationTypeName; private set => classificationTypeName = value; }
            public Type ObjectType { get => objectType; private set => objectType = value; }
            /// <summary>
            /// This is the simple type name, without the namespace.
            /// </summary>
            public string TypeName => ObjectType.Name;

            /// <summary>
            /// Determines whether the object of this node or any element below it is of <paramref name="kind"/>.
            /// </summary>
            public bool HasDescendantKind(NodeKind kind)
            {
                // Searches from this node's object, with this node's parent link ignored, and
                // stops at the first match.
                return AdornmentFactory.HasDescendantKind(Object, kind);
            }
            #endregion

            #region Utilities

            /// <summary>
            /// Only italic runs with the classification "other" can match; any other run gives
            /// false.
            /// </summary>
            private static bool MatchesPattern(ClassifiedTextRunWrapper run, IEnumerable<string> patterns)
            {
                if (run.Style.HasFlag(ClassifiedTextRunStyle.Italic) && "other".Equals(run.ClassificationTypeName))
                {
                    foreach (string pattern in patterns)
                    {
                        // A pattern containing "{0}" becomes a regular expression: the rest is
                        // escaped and the escaped "{0}" becomes "\d+". For a pattern "+{0} more",
                        // the text "+12 more" matches. IsMatch is not anchored, so a match
                        // anywhere in the text counts.
                        if (pattern.Contains("{0}"))
                        {
                            string regex = Regex.Escape(pattern);
                            regex = regex.Replace(Regex.Escape("{0}"), "\\d+");
                            if (!Regex.IsMatch(run.Text, regex))
                                continue;
                            return true;
                        }
                        return pattern.Equals(run.Text);
                    }
                }

                return false;
            }

            /// <summary>
            /// Determines whether a run is a hyperlink, which is defined as having an action and
            /// a classificationTypeName matching "text".
            /// </summary>
            internal static bool IsNavigable(ClassifiedTextRunWrapper run)
            {
                // A run counts as a hyperlink only when it has an action and its classification is
                // exactly "text", which is the form FromHyperlink produces.
                return run.NavigationAction != null &&
                    "text".Equals(run.ClassificationTypeName);
            }
            #endregion
        }

        #endregion

        #region Export
        /// <summary>
        /// Exported through MEF under the IVaTextAdornmentElementFactory contract. Each method
        /// forwards to an AdornmentFactory static and returns the raw adornment object, or null
        /// when reflection support is missing.
        /// </summary>
        [Export(typeof(IVaTextAdornmentElementFactory))]
        internal sealed class TextAdornmentElementFactory : IVaTextAdornmentElementFactory
        {
            public object CreateThematicBreakElement()
            {
                // The result may be a classified newline element when the break type is
                // unavailable.
                return AdornmentFactory.CreateThematicBreak();
            }

            public object CreateContainerElement(bool stacked, bool verticalPadding, IEnumerable<object> elements)
            {
                // The two booleans become Stacked and VerticalPadding flags; both false gives
                // None.
                return AdornmentFactory.CreateContainerWithFlags(stacked, verticalPadding, elements);
            }

            public object CreateClassifiedTextElement(IEnumerable<object> runs)
            {
                // Each run is expected to be a raw ClassifiedTextRun; any other object fails when
                // it is copied into the typed run array.
                return AdornmentFactory.CreateClassifiedTextFromRuns(runs);
            }

            public object CreateClassifiedTextRun(string classificationTypeName, string text, Action navigationAction, string tooltip, bool bold, bool italic, bool underline, bool useClassificationFont, bool useClassificationStyle)
            {
                // The five booleans become ClassifiedTextRunStyle flags. A tooltip is kept only
                // when navigationAction is not null.
                return AdornmentFactory.CreateClassifiedRun(classificationTypeName, text, navigationAction, tooltip, bold, italic, underline, useClassificationFont, useClassificationStyle);
            }

            public object CreateHyperlinkElement(string text, string tooltip, Action navigationAction)
            {
                // Produces the single "text" run with an action, the form that IsNavigable
                // recognizes.
                return AdornmentFactory.CreateHyperlink(text, tooltip, navigationAction);
            }

            public object CreatePlainTextElement(string text)
            {
                // Produces one plain "text" run holding the whole string.
                return AdornmentFactory.CreatePlainText(text);
            }

            public TView CreateViewElement<TView>(Microsoft.VisualStudio.Text.Editor.ITextView textView, object model) where TView : class
            {
                // Returns null instead of throwing when the service or the reflection support is
                // missing.
                return AdornmentFactory.CreateViewElement<TView>(textView, model);
            }

            public object CreateImageElement(Guid guid, int id)
            {
                // The two values are packed into an ImageIdentifier, and the binder rebuilds the
                // reflected ImageId from them.
                return AdornmentFactory.CreateImageElement(new ImageIdentifier(guid, id));
            }
        }
        #endregion

        #region Enums
        /// <summary>
        /// The possible text styles of a classified text run.
        /// </summary>
        [Flags]
        public enum ClassifiedTextRunStyle
        {
            /// <summary>
            /// No special settings.
            /// </summary>
            Plain = 0x0000,
            /// <summary>
            /// Converts text to bold.
            /// </summary>
            Bold = 0x0001,
            /// <summary>
            /// Converts text to italic
            /// </summary>
            Italic = 0x0002,
            /// <summary>
            /// Adds an underline to text.
            /// </summary>
            Underline = 0x0004,
            /// <summary>
            /// Uses the font of the classification.
            /// </summary>
            UseClassificationFont = 0x0008,
            /// <summary>
            /// Uses styles defined by the classification type name.
            /// </summary>
            UseClassificationStyle = 0x0010
        }

        /// <summary>
        /// Defines layouts or attributes that are applied to a container element.
        /// </summary>
        [Flags]
        public enum ContainerStyle
        {
            /// <summary>
            /// No special settings.
            /// </summary>
            None = 0x0000,
            /// <summary>
            /// Elements are stacked.
            /// </summary>
            Stacked = 0x0001,
            /// <summary>
            /// The elements are padded vertically.
            /// </summary>
            VerticalPadding = 0x0002
        }

        /// <summary>
        /// Indicates the kind of element within a tooltip.
        /// </summary>
        [Flags]
        internal enum NodeKind
        {
            /// <summary>
            /// ComputeKind returns None for objects it does not recognize, and HasKind(None) is
            /// never true.
            /// </summary>
            None = 0,
            Text4 = 1,
            TextBuffer = 2,
            Container = 4,
            Image = 8,
            ClassifiedText = 16,
            ClassifiedRun = 32,
            ThematicBreak = 64,
            /// <summary>
            /// 0xFF covers all seven single flags (0x7F) plus one more bit. HasKind treats Any as
            /// match-all before any bit test.
            /// </summary>
            Any = 0xFF,
            /// <summary>
            /// Equals 3, so a HasKind test with it matches both Text4 and TextBuffer nodes.
            /// </summary>
            TextKinds = Text4 | TextBuffer,
            /// <summary>
            /// Equals 0xFF &amp; ~3 = 0xFC, so it matches Container, Image, ClassifiedText,
            /// ClassifiedRun and ThematicBreak nodes.
            /// </summary>
            NonText = Any & ~TextKinds
        }
        #endregion
    }
}
