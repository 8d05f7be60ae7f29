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

    public sealed class StepView
    {
        public bool Ok { get; init; }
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
