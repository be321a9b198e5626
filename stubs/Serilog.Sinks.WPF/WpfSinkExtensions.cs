// Stand-in for the Serilog.Sinks.WPF package, which is not served here and needs a WPF window: in place
// of the rich text box, each event is written, formatted, to standard output.
using Serilog.Formatting;

namespace Serilog.Sinks.WPF;

public static class WpfSinkExtensions
{
    public static LoggerConfiguration WriteToSimpleAndRichTextBox(this LoggerConfiguration configuration, ITextFormatter formatter) =>
        configuration.WriteTo.Console(formatter);
}
