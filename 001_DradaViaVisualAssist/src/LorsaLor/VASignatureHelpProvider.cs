/*
 * Hands the editor a signature-help source for every non-null text buffer; that source proposes no
 * signatures and no best match, and only tracks session lifetime. The first time a session is
 * augmented, the source tags the session's properties with itself, subscribes to the session's
 * Dismissed event and tells the managed service that a parameter-info session is open. On
 * dismissal it unsubscribes and reports the session closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Adornments;

using Microsoft.VisualStudio.Utilities;
using DradaVia.VisualAssist.Interop;

namespace DradaVia.VisualAssist.LorsaLor
{
    [Export(typeof(ISignatureHelpSourceProvider))]
    [Order(Before = "default")]
    [ContentType("code")]
    [Name("VASignatureHelpProvider")]
    internal sealed class VASignatureHelpSourceProvider : ISignatureHelpSourceProvider
    {
        public ISignatureHelpSource TryCreateSignatureHelpSource(ITextBuffer textBuffer)
        {
            if (textBuffer == null)
            {
                return null;
            }

            return new VASignatureHelpSource();
        }
    }

    internal sealed class VASignatureHelpSource : ISignatureHelpSource
    {
        public ISignature GetBestMatch(ISignatureHelpSession session)
        {
            // No best match is chosen, because this source never adds signatures of its own.
            return null;
        }

        public void AugmentSignatureHelpSession(ISignatureHelpSession session, IList<ISignature> signatures)
        {
            hook_session(session, true);
        }

        void OnSessionDismissed(object sender, EventArgs e)
        {
            hook_session(sender as ISignatureHelpSession, false);
        }

        public void Dispose()
        {
        }
        /// <summary>
        /// A null session, such as a Dismissed sender that is not a signature help session, is
        /// ignored and nothing is reported.
        /// </summary>
        void hook_session(ISignatureHelpSession session, bool start)
        {
            if (null != session)
            {
                if (start)
                {
                    // A recalculated session is augmented again; only its first augmentation hooks
                    // it and reports it open.
                    if (session.Properties.ContainsProperty(typeof(VASignatureHelpSource)))
                        return;
                    session.Properties.AddProperty(typeof(VASignatureHelpSource), this);
                    session.Dismissed += OnSessionDismissed;
                }
                else
                {
                    session.Dismissed -= OnSessionDismissed;
                }

                // The open or closed state reaches the service only when TryGet finds it;
                // otherwise the state change is dropped.
                if (VaManagedService.TryGet(out var wrapper))
                {
                    wrapper.HasVSNetParamInfo(start);
                }
            }
        }

    }
}
