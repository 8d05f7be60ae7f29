/*
 * Declares an empty application class and StepView, a read-only record of one check step whose Ok
 * flag alone picks the display mark and its colour.
 */
namespace PelnoRio
{
    using System.IO.Compression;
    using System.Net.Http;
    using System.Security.Cryptography;
    using System.Security.Principal;
    using System.Text.Json;
    using System.Text.Json.Nodes;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;

    public partial class App : System.Windows.Application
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
        public System.Windows.Media.Brush MarkBrush => Ok
            ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(61, 220, 151))
            : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 176, 32));
    }
}
