// The start: does Visual Studio's part and no more. It loads the plug-in's MEF parts, attaches the
// engine stand-in, opens the files named on the command line and prints the spans the plug-in
// colours, one line a span: line:column length text -> classification.
using System;
using System.IO;
using System.Reflection;
using Microsoft.VisualStudio.Composition;
using Microsoft.VisualStudio.Text;
using Stubs;

NativeEngine.Attach();
Assembly.Load("Microsoft.VisualStudio.VC");
ExportProvider exports = VisualStudio.Compose(Assembly.Load("VaMef"));
foreach (string path in args)
{
    string filePath = Path.GetFullPath(path);
    string text = File.ReadAllText(filePath);
    NativeEngine.ActiveText = text;
    ITextBuffer buffer = VisualStudio.OpenFile(exports, filePath, text);
    Console.WriteLine($"{path} ({buffer.ContentType.TypeName})");
    foreach (var (span, classification) in VisualStudio.Classify(exports, buffer))
    {
        ITextSnapshotLine line = span.Start.GetContainingLine();
        Console.WriteLine($"{line.LineNumber + 1}:{span.Start - line.Start + 1} {span.Length} {span.GetText()} -> {classification}");
    }
}
