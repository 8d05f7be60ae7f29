/*
 * Drives the installer window through four panels (welcome, working, results and licence), and
 * Show keeps exactly one of them visible. Install records the agreement, asks any running copy to
 * quit and unpacks the embedded zip into the per-user program folder. It then runs the unpacked
 * program with --setup and turns the JSON that program writes into result rows. Licence checks and
 * activation also launch the program and read back a JSON file from the shared data folder, so the
 * two sides talk only through those files and process exits. The busy flag stops the long async
 * handlers from overlapping and blocks closing while one runs, and with --demo the same screens
 * play out with canned results and nothing on disk is touched.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Path = System.IO.Path;
//
// QUAROZA Bridge's own installer window. The program inside (QUAROZABridge.exe)
// does the real work and is the only thing that ships.
//
// One window, four calm shapes: welcome, working, done, licence. No pager,
// no wizard, no option that asks the user something it could decide.
//
// What it does: stops a running copy, unpacks the program per user (no
// administrator rights), then runs QUAROZABridge.exe --setup so the program
// itself sets up djay Pro and the Pioneer driver.
namespace PelnoRio
{
    public partial class MainWindow : Window
    {
        const string Product = "QUAROZA Bridge";
        const string Company = "Mirorix Technologies";
        /// <summary>
        /// File name of the bundled executable; StopWhatRuns strips its extension to find running
        /// copies by process name.
        /// </summary>
        const string Program = "QUAROZABridge.exe";
        /// Demo on its own: the normal screens, but no file is touched
        /// and no setup is run. For laying the window out.
        static readonly bool Demo = Environment.GetCommandLineArgs()
            .Any(a => a.Equals("--demo", StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Set while an async handler runs and checked by Install, Again, Activate, Finish and
        /// CloseWindow, so a second click or a close is ignored until the first one finishes.
        /// </summary>
        bool busy;
        bool compact;                            // the title has moved aside
        /// <summary>
        /// Written into agreement.json so the program can tell which terms were accepted.
        /// </summary>
        const string TermsVersion = "2026-12-14";
        /// <summary>
        /// Set by ShowSteps from its installed argument; Finish asks about a licence only when this
        /// is true.
        /// </summary>
        bool installedHere;                       // the last install ran this session
        /// <summary>
        /// Finish reads this to decide whether to show the licence panel; Activate sets it from the
        /// result, so a failed attempt leaves it false.
        /// </summary>
        bool activated;                           // this install already has a working licence (or the user said later)

        /// <summary>
        /// Per-user install folder under local application data, so no elevation is needed; Unpack
        /// deletes it and recreates it whole.
        /// </summary>
        static string Target => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", Product);
        /// <summary>
        /// Folder shared with the program, where agreement.json, setup-result.json and
        /// license-result.json all live.
        /// </summary>
        static string Data => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Company, Product);
        static string Exe => Path.Combine(Target, Program);
        /// <summary>
        /// Fixed seed, so bar heights and timings come out the same on every run.
        /// </summary>
        readonly Random random = new(7);

        public MainWindow()
        {
            InitializeComponent();
            // Deferred to Loaded so the canvases and borders already have their sizes before the
            // lines and bars are drawn.
            Loaded += (_, _) => Arrive();
        }

        void Arrive()
        {
            // The grid: fine, quiet substance the light lifts against.
            for (int x = 0; x <= Width; x += 46)
                GridLines.Children.Add(new Line { X1 = x, X2 = x, Y1 = 0, Y2 = Height,
                                                 Stroke = Brushes.White, StrokeThickness = 1 });
            // Lines every 46 units across the fixed 910 by 610 window: x runs 0 to 874, giving 20
            // vertical lines, and y runs 0 to 598, giving 14 horizontal lines.
            for (int y = 0; y <= Height; y += 46)
                GridLines.Children.Add(new Line { X1 = 0, X2 = Width, Y1 = y, Y2 = y,
                                                 Stroke = Brushes.White, StrokeThickness = 1 });
            // Three screens of moving bars, the centre one in the window's blue.
            Bars(BarsLeft, 9, Color.FromRgb(242, 238, 230), 0.55);
            Bars(BarsCentre, 11, Color.FromRgb(110, 143, 255), 0.95);
            Bars(BarsRight, 9, Color.FromRgb(242, 238, 230), 0.55);
            // Start delays are staggered (centre, then left, then right), and each screen slides
            // up 70 units; the words slide only 26 and begin at once.
            Rise(ScreenCentre, 0.10, 70);
            Rise(ScreenLeft, 0.22, 70);
            Rise(ScreenRight, 0.34, 70);
            Rise(Words, 0, 26);
            // Pulses the glow forever between 0.62 and its resting XAML opacity of 0.38, so the
            // animation starts without a jump.
            Glow.BeginAnimation(OpacityProperty, new DoubleAnimation(Glow.Opacity, 0.62, TimeSpan.FromSeconds(3.2))
            {
                AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut }
            });
        }

        /// <summary>
        /// Fills a canvas with count rounded bars whose vertical scale animates forever; each bar
        /// draws its own height, speed and delay from the shared seeded generator.
        /// </summary>
        void Bars(Canvas canvas, int count, Color color, double opacity)
        {
            // Laid out from its own canvas, whenever that size arrives
            void Lay()
            {
                // Runs at most once per canvas: it returns early if bars are already present or if
                // layout has not yet given the canvas a width.
                if (canvas.Children.Count > 0 || canvas.ActualWidth <= 0) return;
                double width = canvas.ActualWidth, height = canvas.ActualHeight;
                // Each bar gets an equal slot and fills 52% of it, never less than 3 units; a
                // 220-wide canvas with 11 bars gives pitch 20 and bar 10.4.
                double pitch = width / count, bar = Math.Max(3, pitch * 0.52);
                for (int i = 0; i < count; i++)
                {
                    // Heights fall between 25% and 95% of the canvas, and each bar is centred
                    // vertically below.
                    double barHeight = height * (0.25 + 0.70 * random.NextDouble());
                    var b = new Rectangle
                    {
                        Width = bar, Height = barHeight,
                        RadiusX = bar / 2, RadiusY = bar / 2,
                        Fill = new SolidColorBrush(color), Opacity = opacity,
                        RenderTransformOrigin = new Point(0.5, 0.5),
                        RenderTransform = new ScaleTransform(1, 0.2)
                    };
                    // Centres the bar in its slot; with pitch 20 and bar 10.4 it starts 4.8 units
                    // in.
                    Canvas.SetLeft(b, i * pitch + (pitch - bar) / 2);
                    Canvas.SetTop(b, (height - barHeight) / 2);
                    canvas.Children.Add(b);
                    // Scale runs from a random 0.18–0.38 up to full height and back, each half
                    // lasting 0.42–0.92 s; the initial 0.2 scale holds until a BeginTime of
                    // 0.6–1.1 s.
                    var rise = new DoubleAnimation(0.18 + 0.20 * random.NextDouble(), 1,
                        TimeSpan.FromSeconds(0.42 + 0.50 * random.NextDouble()))
                    {
                        AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever,
                        BeginTime = TimeSpan.FromSeconds(0.60 + random.NextDouble() * 0.5),
                        EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut }
                    };
                    ((ScaleTransform)b.RenderTransform).BeginAnimation(ScaleTransform.ScaleYProperty, rise);
                }
            }
            // Both the Loaded hook and the immediate call are needed, because a canvas that is
            // already loaded gets no further Loaded event; Lay's early return absorbs a second
            // call.
            canvas.Loaded += (_, _) => Lay();
            if (canvas.IsLoaded) Lay();
        }

        /// <summary>
        /// Slides the element's TranslateTransform up from distance units below to 0, starting delay
        /// seconds in; the start offset is set first, so the element never shows at its final place
        /// before its delay has run out.
        /// </summary>
        static void Rise(FrameworkElement element, double delay, double distance)
        {
            var shift = (TranslateTransform)element.RenderTransform;
            shift.Y = distance;
            shift.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(distance, 0, TimeSpan.FromSeconds(0.9))
            {
                BeginTime = TimeSpan.FromSeconds(delay),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            });
        }

        void SetProgress(double share, string words)
        {
            Status.Text = words;
            // The track is the bar's parent border, so the share is taken of that width; 0.45 of a
            // 560-wide track animates the bar to 252.
            double full = ((FrameworkElement)Progress.Parent).ActualWidth;
            // The share is clamped to 0–1 before scaling, so an out-of-range report cannot push
            // the bar past its track.
            var widen = new DoubleAnimation(Math.Max(0, Math.Min(1, share)) * full,
                TimeSpan.FromSeconds(0.35)) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } };
            Progress.BeginAnimation(WidthProperty, widen);
        }

        /// <summary>The title smaller, its tagline gone: out of the drawings' way.</summary>
        void Compact()
        {
            // Nothing resets compact, so once any other panel has shown, the title stays small.
            if (compact) return;
            compact = true;
            Tagline.Visibility = Visibility.Collapsed;
            var scale = (ScaleTransform)TitleText.RenderTransform;
            var ease = new CubicEase { EasingMode = EasingMode.EaseInOut };
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(1.0, 0.56,
                TimeSpan.FromSeconds(0.45)) { EasingFunction = ease });
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(1.0, 0.56,
                TimeSpan.FromSeconds(0.45)) { EasingFunction = ease });
        }

        void Show(FrameworkElement panel)
        {
            // Any panel other than the welcome one shrinks the title first.
            if (panel != Welcome) Compact();
            foreach (var view in new FrameworkElement[] { Welcome, Working, Results, License })
                view.Visibility = ReferenceEquals(view, panel) ? Visibility.Visible : Visibility.Collapsed;
            // Opacity is reset to 0 before the fade, so a panel shown again fades in instead of
            // appearing at full strength.
            panel.Opacity = 0;
            panel.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromSeconds(0.30)));
        }

        /// <summary>
        /// The window has no frame, so dragging its border is how it moves; DragMove needs the left
        /// button still held down.
        /// </summary>
        void Drag(object sender, System.Windows.Input.MouseButtonEventArgs e) { if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed) DragMove(); }
        /// <summary>
        /// Ignored while busy, so the window cannot close in the middle of an install.
        /// </summary>
        void CloseWindow(object sender, RoutedEventArgs e) { if (!busy) Close(); }

        /// <summary>
        /// IsChecked is nullable, so only a real true enables Install.
        /// </summary>
        void AgreeChanged(object sender, RoutedEventArgs e) => InstallButton.IsEnabled = AgreeBox.IsChecked == true;

        static void OpenPage(string url)
        {
            // Shell execute hands the address to the default handler, and any failure is
            // swallowed.
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
            catch { }
        }
        void OpenAgreement(object sender, RoutedEventArgs e) => OpenPage("https://velvenia.com/rzxbridge/license");
        void OpenGuide(object sender, RoutedEventArgs e) => OpenPage("https://velvenia.com/rzxbridge/help");

        /// What was agreed to, and when, where the program can see it.
        /// A demo records nothing: it answers no real person's agreement.
        static void RecordAgreement()
        {
            if (Demo) return;
            // Failures are swallowed, so a data folder that cannot be written never stops the
            // install.
            try
            {
                Directory.CreateDirectory(Data);
                // Built by interpolation, with doubled braces for the literal JSON braces; the
                // time is UTC in ISO 8601 form with a Z suffix.
                File.WriteAllText(Path.Combine(Data, "agreement.json"),
                    $"{{\"terms_version\": \"{TermsVersion}\", \"accepted_at\": \"{DateTime.UtcNow:yyyy-MM-ddTHH:mm:ssZ}\", \"by\": \"installer\"}}");
            }
            catch { /* nothing to block on */ }
        }

        async void Install(object sender, RoutedEventArgs e)
        {
            // Checks the box itself, not just the button state, and records the agreement before
            // any work starts.
            if (busy || AgreeBox.IsChecked != true) return;
            RecordAgreement();
            busy = true;
            Show(Working);
            bool changed = false;                 // Unpack may have removed or half-written the old install
            try
            {
                // A short pause lets the working panel's fade begin before the progress bar moves.
                await Task.Delay(250);
                SetProgress(0.04, "Getting ready");
                if (Demo)
                {
                    // Fake progress climbs from 0.15 to 0.80 in 14 steps of 0.05, ending where the
                    // real unpack ends.
                    for (int i = 1; i <= 14; i++) { SetProgress(0.10 + 0.05 * i, "Putting the program in place"); await Task.Delay(150); }
                    SetProgress(0.84, "Setting up djay Pro and the QUAROZA");
                    await Task.Delay(1100);
                    SetProgress(1, "Done");
                    await Task.Delay(350);
                    ShowSteps(new List<StepView>
                    {
                        new() { Name = "Pioneer's driver.", Words = " Pioneer's DDJ-QUAROZA driver is installed.", Ok = true },
                        new() { Name = "djay Pro.", Words = " djay Pro is set up for the QUAROZA (a copy of its settings from before is kept).", Ok = true },
                        new() { Name = "Controller mapping.", Words = " The controller mapping is in place.", Ok = true },
                        new() { Name = "Sound.", Words = " The DDJ-QUAROZA's sound output is at 96 kHz already.", Ok = true },
                        new() { Name = "Start with Windows.", Words = " It starts with Windows and follows djay Pro.", Ok = true }
                    }, installed: true);
                    return;
                }
                // Runs off the UI thread because it blocks on process exits and sleeps, and it
                // must finish before Unpack deletes the folder the old copy was using.
                await Task.Run(StopWhatRuns);
                SetProgress(0.10, "Putting the program in place");
                // Progress<T> captures the UI context, so SetProgress runs on the UI thread; the
                // unpack share of 0–1 maps to 0.10–0.80 of the bar, so 0.5 becomes 0.45.
                var progress = new Progress<double>(share => SetProgress(0.10 + 0.70 * share, "Putting the program in place"));
                changed = true;
                // False means either no embedded payload exists or the executable is missing
                // afterwards; both cases are reported as not installed.
                if (!await Task.Run(() => Unpack(progress)))
                {
                    ShowSteps(new List<StepView>
                    {
                        new() { Name = "This installer", Words = " is a preview without the program inside. Nothing was installed.", Ok = false }
                    }, installed: false);
                    return;
                }
                SetProgress(0.84, "Setting up djay Pro and the QUAROZA");
                // The result rows come from the JSON the program writes, not from its exit code.
                var steps = await Task.Run(RunSetup);
                SetProgress(1, "Done");
                await Task.Delay(350);
                ShowSteps(steps, installed: true);
            }
            catch (Exception err)
            {
                // Any exception from stopping, unpacking or setup ends up here; once unpacking has
                // begun it counts as installed, so the heading doesn't say nothing changed and a
                // retry is offered.
                ShowSteps(new List<StepView>
                {
                    new() { Name = "Something went wrong.", Words = " " + err.Message, Ok = false }
                }, installed: changed);
            }
            finally
            {
                // Reset in finally, so an early return or a failure never leaves the other
                // handlers locked out.
                busy = false;
            }
        }

        void ShowSteps(List<StepView> steps, bool installed)
        {
            Steps.ItemsSource = steps;
            // All returns true on an empty list, so no rows at all would read as a clean install.
            bool allWell = steps.All(step => step.Ok);
            ResultsHeading.Text = !installed ? "Nothing was changed on this computer."
                : allWell ? "Installed. Open djay Pro and the screens come on by themselves."
                : "Installed, with something left for you to do:";
            // Retry is offered only when the install succeeded but some step reported not ok.
            AgainButton.Visibility = installed && !allWell ? Visibility.Visible : Visibility.Collapsed;
            FinishButton.Content = installed ? "Continue" : "Close";
            // Finish relies on this to decide whether to ask about a licence.
            installedHere = installed;
            Show(Results);
        }

        async void Again(object sender, RoutedEventArgs e)
        {
            if (busy) return;
            busy = true;
            // Reruns only the setup step, because the program is already unpacked.
            try { ShowSteps(await Task.Run(RunSetup), installed: true); }
            catch (Exception err) { ShowSteps(new List<StepView> { new() { Name = "Something went wrong.", Words = " " + err.Message, Ok = false } }, installed: true); }
            finally { busy = false; }
        }

        /// <summary>
        /// Runs the program for its licence (--license to ask, --activate
        /// with a key) and reads back what it wrote.
        /// </summary>
        static (bool completed, bool activated, string words) RunLicense(string what, string key = "", string name = "")
        {
            // Deleted first so a stale file from an earlier run can't be read as this run's
            // answer; if nothing new is written, parsing fails and the catch reports no answer.
            string result = Path.Combine(Data, "license-result.json");
            try { File.Delete(result); } catch { }
            var start = new ProcessStartInfo(Exe, what)
            {
                WorkingDirectory = Target, UseShellExecute = false, CreateNoWindow = true
            };
            // The key and name reach the child process through environment variables rather than
            // arguments, and empty values are left out.
            if (key.Length > 0) start.Environment["QUAROZA_ACTIVATE_KEY"] = key;
            if (name.Length > 0) start.Environment["QUAROZA_ACTIVATE_NAME"] = name;
            try
            {
                using var run = Process.Start(start);
                // Waits at most 90 seconds and then reads the file regardless; if it is not there
                // yet, the catch handles it.
                run?.WaitForExit(90000);
                using var doc = JsonDocument.Parse(File.ReadAllText(result));
                // Expects ok, activated and words at the top level, and ok becomes the completed
                // flag; a missing property or a wrong type throws and lands in the catch.
                return (doc.RootElement.GetProperty("ok").GetBoolean(),
                        doc.RootElement.GetProperty("activated").GetBoolean(),
                        doc.RootElement.GetProperty("words").GetString() ?? "");
            }
            catch
            {
                return (false, false, "The program did not answer. Close this window and run the installer again.");
            }
        }

        async void Activate(object sender, RoutedEventArgs e)
        {
            if (busy) return;
            busy = true;
            ActivateButton.Content = "Activating";
            LicenseWords.Visibility = Visibility.Collapsed;
            // Trimmed so a pasted key with stray spaces still goes through as typed.
            string key = KeyBox.Text.Trim(), name = NameBox.Text.Trim();
            bool completed; bool unlocked; string words;
            if (Demo)
            {
                (completed, unlocked, words) = await Task.Run(() =>
                {
                    Thread.Sleep(900);
                    // The demo checks only length: with dashes removed, anything shorter than 20
                    // characters is rejected.
                    return key.Replace("-", "").Length < 20
                        ? (false, false, "That is not a licence key. It looks like QUAROZA-XXXXX-XXXXX-XXXXX-XXXXX-XXXXX; check it against your email.")
                        : (true, true, "This computer is activated. QUAROZA Bridge never needs the internet again.");
                });
            }
            else
                (completed, unlocked, words) = await Task.Run(() => RunLicense("--activate", key, name));
            // busy is cleared before the result is shown, whichever way it went.
            busy = false;
            ActivateButton.Content = "Activate";
            // Taken from the result even on failure, so Finish keeps asking after a failed
            // activation.
            activated = unlocked;
            // Only a run that completed and also reports activated counts; otherwise the message
            // stays on the licence panel for another try.
            if (completed && unlocked)
            {
                ResultsHeading.Text = "Activated. Open djay Pro and the screens come on by themselves.";
                // Replaces the setup rows with a single licence row, and the leading space keeps
                // the bold name and the text apart.
                Steps.ItemsSource = new List<StepView> { new() { Name = "Licence.", Words = " " + words, Ok = true } };
                AgainButton.Visibility = Visibility.Collapsed;
                FinishButton.Content = "Done";
                Show(Results);
            }
            else
            {
                LicenseWords.Text = words;
                LicenseWords.Visibility = Visibility.Visible;
            }
        }

        void Buy(object sender, RoutedEventArgs e)
        {
            // Works like OpenPage: shell-executes an address and ignores any failure.
            try { Process.Start(new ProcessStartInfo("https://velvenia.com/rzxbridge") { UseShellExecute = true }); }
            catch { }
        }

        void Later(object sender, RoutedEventArgs e)
        {
            ResultsHeading.Text = "Installed, not activated yet. Run this installer again when you have your licence key.";
            // The single row is marked not ok, so its dot shows amber on the results panel.
            Steps.ItemsSource = new List<StepView>
            {
                new() { Name = "Licence.", Words = " The screens stay off until this computer is activated.", Ok = false }
            };
            AgainButton.Visibility = Visibility.Collapsed;
            activated = true; // leave the install as it is; nothing more to ask for here
            Show(Results);
        }

        async void Finish(object sender, RoutedEventArgs e)
        {
            // A fresh install that was not activated yet asks again once,
            // until the user finds the key or presses "later".
            if (installedHere && !activated)
            {
                if (busy) return;
                busy = true;
                // Asks the program whether this computer already has a licence, using only the
                // activated field; in the demo the answer is always no.
                bool unlocked = Demo ? false : (await Task.Run(() => RunLicense("--license"))).activated;
                busy = false;
                if (!unlocked)
                {
                    activated = false;
                    // Defaults to the computer's name only while the field is empty, so an edited
                    // name survives a return to this panel.
                    if (NameBox.Text.Length == 0) NameBox.Text = Environment.MachineName;
                    Show(License);
                    KeyBox.Focus();
                    return;
                }
                // Already licensed, so the panel is skipped and control falls through to the
                // launch.
                activated = true;
            }
            try
            {
                // Starts the installed program before closing and ignores launch failures; in the
                // demo, or without the executable, the window simply closes.
                if (!Demo && File.Exists(Exe))
                    Process.Start(new ProcessStartInfo(Exe) { WorkingDirectory = Target, UseShellExecute = false });
            }
            catch { }
            Close();
        }

        /// Asks a running copy to quit on its own, then waits up to eight
        /// seconds for it to be gone.
        static void StopWhatRuns()
        {
            // Asks with --quit only if an executable is already installed, then waits up to 40
            // seconds for that helper to exit.
            if (File.Exists(Exe))
                try
                {
                    var quit = new ProcessStartInfo(Exe, "--quit")
                    { WorkingDirectory = Target, UseShellExecute = false, CreateNoWindow = true };
                    using var run = Process.Start(quit);
                    run?.WaitForExit(40000);
                }
                catch { /* nothing running is fine */ }
            // Then polls every 250 ms for up to 8 seconds until no process with the executable's
            // base name remains, and returns even if one is still running.
            var until = DateTime.UtcNow.AddSeconds(8);
            while (DateTime.UtcNow < until && Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Program)).Length != 0)
                Thread.Sleep(250);
        }

        static bool Unpack(IProgress<double> progress)
        {
            using var payload = Assembly.GetExecutingAssembly().GetManifestResourceStream("payload.zip");
            if (payload == null) return false; // preview without the program: the window still runs
            // Removes the whole previous install first so files dropped from a newer payload don't
            // linger; a failed delete is ignored, and extraction overwrites whatever is left.
            if (Directory.Exists(Target)) { try { Directory.Delete(Target, true); } catch { } }
            Directory.CreateDirectory(Target);
            using var archive = new ZipArchive(payload, ZipArchiveMode.Read);
            // Math.Max keeps total at least 1, so an empty archive never divides by zero.
            int done = 0, total = Math.Max(1, archive.Entries.Count);
            // The trailing separator makes the prefix check exact, so a sibling folder whose name
            // merely starts the same way does not pass.
            string root = Path.GetFullPath(Target) + Path.DirectorySeparatorChar;
            foreach (var entry in archive.Entries)
            {
                // Each entry is resolved to a full path, and entries that would land outside the
                // install folder (through .. segments, for example) are skipped.
                string to = Path.GetFullPath(Path.Combine(Target, entry.FullName));
                if (!to.StartsWith(root, StringComparison.OrdinalIgnoreCase)) continue;
                // Directory entries end with a slash and only create the folder; file entries get
                // their parent folder created first.
                if (entry.FullName.EndsWith('/')) Directory.CreateDirectory(to);
                else { Directory.CreateDirectory(Path.GetDirectoryName(to)!); entry.ExtractToFile(to, overwrite: true); }
                // Reports on every 12th entry to limit UI updates; 30 entries report 0.4 and 0.8,
                // and then the final 1 below.
                if (++done % 12 == 0) progress.Report((double)done / total);
            }
            progress.Report(1);
            // Success means the executable exists after extraction, not that every entry was
            // written.
            return File.Exists(Exe);
        }

        static List<StepView> RunSetup()
        {
            string result = Path.Combine(Data, "setup-result.json");
            // Any stale result is removed first, as in RunLicense.
            try { File.Delete(result); } catch { }
            // Waits at most two minutes; a failure to start the program is not caught here and
            // reaches the catch in Install or Again.
            using (var setup = Process.Start(new ProcessStartInfo(Exe, "--setup")
            {
                WorkingDirectory = Target, UseShellExecute = false, CreateNoWindow = true
            }))
                setup?.WaitForExit(120000);
            var steps = new List<StepView>();
            try
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(result));
                // Each step becomes a row with a full stop after its name and a space before its
                // words, which the template's two Runs rely on.
                foreach (var item in doc.RootElement.GetProperty("steps").EnumerateArray())
                    steps.Add(new StepView
                    {
                        Name = item.GetProperty("name").GetString() + ".",
                        Words = " " + item.GetProperty("words").GetString(),
                        Ok = item.GetProperty("ok").GetBoolean()
                    });
            }
            catch
            {
                // A missing file, bad JSON or a missing property all collapse into one not-ok row,
                // which makes ShowSteps offer a retry.
                steps.Add(new StepView { Name = "Setup.", Words = " The program did not report how its setup went. Run this installer again.", Ok = false });
            }
            return steps;
        }
    }
}
