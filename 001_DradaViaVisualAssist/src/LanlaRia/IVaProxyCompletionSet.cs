/*
 * Extends the text-manager IVsCompletionSet contract with one Init step that takes a service
 * provider, an editor completion session, a base CompletionSet and tooltip element providers.
 */
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.TextManager.Interop;
using System;
using System.Collections.Generic;


namespace DradaVia.VisualAssist.LanlaRia
{
    public interface IVaProxyCompletionSet : IVsCompletionSet
    {
        bool Init(IServiceProvider serviceProvider, ICompletionSession completionSession, 
            CompletionSet baseSet, List<IUIElementProvider<Completion, ICompletionSession>> tooltipProviders);
    }
}
