/*
 * Declares an empty application class and StepView, a read-only record of one check step whose Ok
 * flag alone picks the display mark and its colour.
 */
namespace PelnoRio
{
    using System.Windows;
    using System.Windows.Media;

    public partial class App : Application
    {
    }

    /// <summary>One outcome row; the result view binds these.</summary>
    public sealed class StepView
    {
        /// <summary>
        /// False turns the row's dot amber through the template's trigger, and any false row makes
        /// ShowSteps offer a retry.
        /// </summary>
        public bool Ok { get; init; }
        /// <summary>
        /// Shown in bold just before Words, which every producer starts with a space, so the
        /// template's two Runs read as one sentence.
        /// </summary>
        public string Name { get; init; } = "";
        public string Words { get; init; } = "";
        /// <summary>
        /// Ok gives a tick, anything else the "!" warning mark.
        /// </summary>
        public string Mark => Ok ? "✓" : "!";

        /// <summary>
        /// Each read builds a new brush, green when Ok, amber otherwise, matching Mark.
        /// </summary>
        public Brush MarkBrush => Ok
            ? new SolidColorBrush(Color.FromRgb(61, 220, 151))
            : new SolidColorBrush(Color.FromRgb(255, 176, 32));
    }
}
