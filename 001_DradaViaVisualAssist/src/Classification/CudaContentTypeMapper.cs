/*
 * Maps the CUDA extensions cu and cuh onto the editor's C/C++ content type. For each opened CUDA
 * document, it switches the buffer's language service between a fixed C/C++ GUID and the GUID the
 * buffer was opened with. VsTextViewCreated runs for every new document view and first calls
 * EnsureCudaMapping, which reads the VA settings once per process, registers the extension mapping
 * and caches the outcome in static fields. If CUDA support is on and the buffer's file has a CUDA
 * extension, a CudaViewSettingsTracker is stored as a singleton property on the view. The tracker
 * remembers the native language service, reapplies the choice whenever the VA settings change, and
 * unhooks its events when the view closes.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Utilities;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Text.Editor;
using DradaVia.VisualAssist.Interop;
using DradaVia.VisualAssist.MEF;

namespace DradaVia.VisualAssist.Classification
{
    /// <summary>
    /// Exported for document views of any "text" content type, so VsTextViewCreated sees every
    /// document and filters out the non-CUDA files itself.
    /// </summary>
    [Export(typeof(IVsTextViewCreationListener))]
    [ContentType("text")]
    [TextViewRole(PredefinedTextViewRoles.Document)]
    internal class CudaContentTypeMapper : IVsTextViewCreationListener
    {
        [Import]
        internal IVsEditorAdaptersFactoryService EditorAdaptersFactory = null; // Set via MEF

        [Import]
        internal VaExportProvider ExportProvider = null; // Set via MEF; the CUDA mapping finds services through it

        /// <summary>
        /// Per-view helper kept in the view's property bag under its own type; it owns the
        /// subscriptions to the view's Closed event and to the VA settings-changed event, plus the
        /// buffer's starting GUID so the buffer can be switched back.
        /// </summary>
        private class CudaViewSettingsTracker
        {
            /// <summary>
            /// Language service GUID written into the buffer when CUDA support is enabled; in every
            /// other case the buffer gets m_nativeLanguageServiceGuid back.
            /// </summary>
            private static readonly Guid cCppGuid = new Guid("{B2F072B0-ABC1-11D0-9D62-00C04FD9DFD9}");

            IWpfTextView m_textview = null;
            IVsEditorAdaptersFactoryService m_adaptersFactoryService = null; 
            Guid m_nativeLanguageServiceGuid= Guid.Empty;

            public CudaViewSettingsTracker(IVsTextView piNewView, IVsEditorAdaptersFactoryService _adaptersFactoryService)
            {
                m_nativeLanguageServiceGuid = Guid.Empty;
                // Fields and event hooks are set only when the adapter service, the WPF view, the
                // VA settings and the buffer are all available; if any step fails, the tracker
                // keeps null fields and no handler is attached.
                if (piNewView != null && _adaptersFactoryService != null)
                {
                    IWpfTextView textView = _adaptersFactoryService.GetWpfTextView(piNewView);
                    if (textView != null)
                    {
                        VaSettings vaSettings = VaManagedService.Get()?.Settings;                    
                        if (vaSettings != null)
                        {
                            IVsTextLines lines;
                            if (piNewView.GetBuffer(out lines) == VSConstants.S_OK)
                            {
                                m_textview = textView;
                                m_adaptersFactoryService = _adaptersFactoryService;
                                m_textview.Closed += TextView_Closed;
                                vaSettings.OnSettingsChanged += VaSettingsChanged;
                                // The native GUID is read before SetupLanguageService runs below,
                                // because that call may overwrite the buffer's language service
                                // and the original would then be lost.
                                lines.GetLanguageServiceID(out m_nativeLanguageServiceGuid);

                                // The choice is applied at once rather than on the first settings
                                // change: C/C++ only when VA is enabled and CUDA support is on.
                                SetupLanguageService(vaSettings.VaEnabled && vaSettings.EnableCudaSupport, piNewView);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Closed handler: detaches from the view, removes the tracker from the view's
            /// properties so a later view gets a fresh one, clears its references and unsubscribes
            /// from settings so the settings object stops holding the tracker.
            /// </summary>
            void TextView_Closed(object sender, EventArgs e)
            {
                // Make sure we get disconnected if it hasn't happened via IsClosed. 
                if (sender is IWpfTextView textView)
                {
                    textView.Closed -= TextView_Closed;
                    textView.Properties.RemoveProperty(typeof(CudaViewSettingsTracker));
                }

                m_textview = null;
                m_adaptersFactoryService = null;

                VaSettings vaSettings = VaManagedService.Get()?.Settings;
                if (vaSettings != null)
                {
                    vaSettings.OnSettingsChanged -= VaSettingsChanged;
                }
            }

            private void SetupLanguageService(bool bEnableCudaSupport, IVsTextView pView)
            {
                if (pView == null)
                    return;

                IVsTextLines pLines;
                if (pView.GetBuffer(out pLines) == VSConstants.S_OK)
                {
                    // Example: with VaEnabled true and EnableCudaSupport false the flag is false,
                    // so the buffer gets back the GUID recorded in the constructor.
                    Guid tmpGuid = bEnableCudaSupport ? cCppGuid : m_nativeLanguageServiceGuid;
                    pLines.SetLanguageServiceID(ref tmpGuid);
                }
            }

            private void VaSettingsChanged(object sender, EventArgs e)
            {
                // Make sure that the settings changed event isn't handled once the view has been closed
                VaSettings vaSettings = sender as VaSettings;
                // On a closed view, or on a tracker whose constructor bailed out, the handler only
                // removes itself from the sender and returns without touching any buffer.
                if (m_textview == null || m_adaptersFactoryService == null || m_textview.IsClosed)
                {
                    if (vaSettings != null)
                        vaSettings.OnSettingsChanged -= VaSettingsChanged;

                    return;
                }                    

                // The view adapter is looked up again from the WPF view because the tracker stores
                // only the WPF view, not the IVsTextView it was built from.
                IVsTextView viewAdapter = m_adaptersFactoryService.GetViewAdapter(m_textview);
                if (viewAdapter != null)
                {
                    // Update classification settings if user did enable/disable the setting
                    SetupLanguageService(vaSettings.VaEnabled && vaSettings.EnableCudaSupport, viewAdapter);
                }
            }
        }

        /// <summary>
        /// Stored without a leading dot; IsCudaFile strips the dot before comparing, and
        /// EnsureCudaMapping registers the extensions in this form.
        /// </summary>
        internal static readonly string[] CudaFileExtensions = { "cu", "cuh" };

        private static bool? g_VaSettingsAvailable = null; // 'null' if not yet initialized, 'false' if not available, 'true' if available
        /// <summary>
        /// Within this class it is written only by the first run of EnsureCudaMapping, so later
        /// setting changes reach it only through another SetCudaSupportEnabled call.
        /// </summary>
        private static bool g_CudaSupportEnabled = false; // will be true if CUDA support is enabled by user via preferences

        internal static bool IsCudaSupportEnabled()
        {
            return g_CudaSupportEnabled;
        }

        internal static void SetCudaSupportEnabled(bool enabled)
        {
            g_CudaSupportEnabled = enabled;
        }

        /// <summary>
        /// Example: "kernel.CU" gives ".CU", trimmed to "CU", which equals "cu" ignoring case, so
        /// the result is true; "Makefile" and "file." have an empty extension and return false.
        /// </summary>
        internal static bool IsCudaFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return false;

            string filePathExtension = Path.GetExtension(filePath);
            if (string.IsNullOrEmpty(filePathExtension))
                return false;
    
            filePathExtension = filePathExtension.TrimStart('.');	// TrimStart – Removes all leading occurrences of a set of characters specified in an array from the current String object. 
            foreach (string extension in CudaFileExtensions)
            {
                // Compare extenions - ignore case
                if (string.Equals(filePathExtension, extension, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false when the buffer does not implement IPersistFileFormat, when
        /// EnsureCudaMapping reports no settings, or when the current file name cannot be read;
        /// only after all three checks is the extension tested.
        /// </summary>
        internal static bool IsCudaBuffer(IVsTextBuffer pNewBuffer)
        {
            IPersistFileFormat pff = pNewBuffer as IPersistFileFormat;
            if (pff == null || !EnsureCudaMapping()) 
                return false;

            string pszFilename;
            uint pdwFormat;

            if (pff.GetCurFile(out pszFilename, out pdwFormat) != VSConstants.S_OK) 
                return false;

            return IsCudaFile(pszFilename);
        }

        /// <summary>
        /// The body runs once per process: the flag is set to false before any work, so an
        /// exception or missing settings leaves false cached, and later calls return it without
        /// retrying. The flag becomes true once the settings object is found, whether or not the
        /// content-type services were obtained.
        /// </summary>
        internal static bool EnsureCudaMapping()
        {
            if (g_VaSettingsAvailable == null)
            {
                g_VaSettingsAvailable = false;

                try
                {
                    // Get settings manager
                    VaSettings vaSettings = VaManagedService.Get()?.Settings;
                    if (vaSettings != null)
                    {
                        SetCudaSupportEnabled(vaSettings.EnableCudaSupport);

                        // Map CUDA extensions to C/C++ if CUDA support is enabled by user
                        if (IsCudaSupportEnabled() && VaExportProvider.TryGetService(out IContentTypeRegistryService registryService) && VaExportProvider.TryGetService(out IFileExtensionRegistryService extensionService))
                        {

                            // Each extension is re-registered only if it does not already resolve
                            // to C/C++. An existing registration is removed first, and a failure
                            // on one extension is swallowed so the rest are still processed.
                            IContentType cppType = registryService.GetContentType("C/C++");
                            if (cppType != null)
                            {
                                foreach (string extension in CudaFileExtensions)
                                {
                                    try
                                    {
                                        if (cppType != extensionService.GetContentTypeForExtension(extension))
                                        {
                                            try { extensionService.RemoveFileExtension(extension); } catch { }

                                            extensionService.AddFileExtension(extension, cppType);
                                        }
                                    }
                                    catch (Exception) { }
                                }
                            }

                        }

                        g_VaSettingsAvailable = true;
                    }
                }
                catch (Exception) { }
            }

            if (!g_VaSettingsAvailable.HasValue)
                g_VaSettingsAvailable = false;

            return g_VaSettingsAvailable.Value;

        }

        // Called by Visual Studio for every new editor window
        public void VsTextViewCreated(IVsTextView textViewAdapter)
        {
            if (textViewAdapter == null || EditorAdaptersFactory == null)
                return;

            // Called before the buffer check so that the support flag tested below has been loaded
            // from settings.
            bool cudaEnabled = EnsureCudaMapping();

            bool isCudaBuffer = false;
            if (textViewAdapter.GetBuffer(out IVsTextLines pLines) == VSConstants.S_OK)
            {
                isCudaBuffer = IsCudaBuffer(pLines);
            }

            // A tracker is attached only when all three conditions hold.
            // GetOrCreateSingletonProperty keys by the tracker type, so a view that already has a
            // tracker keeps it and the constructor runs at most once per view.
            if (cudaEnabled && IsCudaSupportEnabled() && isCudaBuffer)
            {
                IWpfTextView textView = EditorAdaptersFactory.GetWpfTextView(textViewAdapter);
                if (textView != null)
                {
                    textView.Properties.GetOrCreateSingletonProperty(() => new CudaViewSettingsTracker(textViewAdapter, EditorAdaptersFactory));
                }
            }
        }
    }
}
