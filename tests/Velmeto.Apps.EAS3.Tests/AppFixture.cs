using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Syncfusion.XForms.PopupLayout;
using Velmeto.Apps.EAS3.Droid;
using Xamarin.Forms;
using Xunit;
using XamarinForms.Platform;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Velmeto.Apps.EAS3.Tests
{
    /// <summary>
    /// Starts the controller stand-in and the app the way the head does (once for all tests), and gives the tests
    /// the controller's control port, shell navigation and command execution on the main thread.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        private Process mDevice;

        private readonly ConditionalWeakTable<BaseViewModel, List<string>> mMessages = new ConditionalWeakTable<BaseViewModel, List<string>>();

        public App App { get; }

        public string AppData { get; }

        public AppFixture()
        {
            // The tests block pool threads while they wait; keep enough for the app's own work.
            ThreadPool.SetMinThreads(64, 64);
            AppData = Path.Combine(Path.GetTempPath(), "eas3-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("EAS3_ADDRESS", "127.0.0.1");
            Environment.SetEnvironmentVariable("EAS3_APPDATA", AppData);

            StartDevice();

            App = MainActivity.Start();
            // Protocol level info, as set in the options: the debug entries of every open page would flood the protocol.
            Eas3Globals.ProtocolLevel = Eas3Globals.PROT_INF;
            Until(() => Eas3Globals.IsConnected, 30, "the app connects to the controller");
            Until(() => Shell.Current.CurrentPage != null && !(Shell.Current.CurrentPage is StartPage), 30, "the start moves on");
            StartedOn = Shell.Current.CurrentPage.GetType();
        }

        /// <summary>The page the app opened by itself at its start (the controller stand-in starts with firmware 3.00).</summary>
        public Type StartedOn { get; }

        /// <summary>Starts the controller stand-in (with its factory state) and waits until it answers.</summary>
        public void StartDevice()
        {
            var dll = Path.Combine(AppContext.BaseDirectory, "Eas3Device.dll");
            var info = new ProcessStartInfo("dotnet", $"\"{dll}\" --sample-s=1 --phase-s=4 --broadcast-ms=300")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            mDevice = Process.Start(info);
            mDevice.OutputDataReceived += (s, e) => { };
            mDevice.BeginOutputReadLine();
            mDevice.BeginErrorReadLine();
            Until(() => TryDevice("get pin") != null, 20, "the controller stand-in answers");
        }

        /// <summary>Stops the controller stand-in.</summary>
        public void StopDevice()
        {
            mDevice.Kill();
            mDevice.WaitForExit();
        }

        /// <summary>Sends one command to the controller stand-in's control port and returns its answer.</summary>
        public string Device(string command)
        {
            return TryDevice(command) ?? throw new InvalidOperationException("controller stand-in does not answer");
        }

        private static string TryDevice(string command)
        {
            try
            {
                using (var client = new TcpClient("127.0.0.1", 8090))
                using (var stream = client.GetStream())
                using (var reader = new StreamReader(stream))
                using (var writer = new StreamWriter(stream) { AutoFlush = true })
                {
                    writer.WriteLine(command);
                    return reader.ReadLine();
                }
            }
            catch (SocketException)
            {
                return null;
            }
        }

        /// <summary>Navigates the shell as the app does and returns the page shown.</summary>
        public Page GoTo(string route)
        {
            Platform.RunOnMainThreadAsync(async () =>
            {
                await Shell.Current.GoToAsync(route);
                if (route.StartsWith("//"))
                {
                    // A shell item keeps the pages pushed on it: start from its root page, as a tap in the flyout does.
                    await Shell.Current.Navigation.PopToRootAsync(false);
                }
            }).Wait(TimeSpan.FromSeconds(20));
            var page = Shell.Current.CurrentPage;
            if (page?.BindingContext is BaseViewModel vm)
            {
                Record(vm);
            }
            return page;
        }

        /// <summary>Starts recording the messages the view model shows.</summary>
        private void Record(BaseViewModel vm)
        {
            lock (mMessages)
            {
                if (mMessages.TryGetValue(vm, out var shown))
                {
                    shown.Clear();
                    return;
                }
                shown = new List<string>();
                mMessages.Add(vm, shown);
                vm.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(vm.Message))
                    {
                        lock (mMessages)
                        {
                            shown.Add(vm.Message);
                        }
                    }
                };
            }
        }

        /// <summary>Whether the view model shows, or showed since its page was opened, the text (a later message may
        /// replace one before it is read).</summary>
        public bool Showed(BaseViewModel vm, string text)
        {
            lock (mMessages)
            {
                return vm.Message == text || (mMessages.TryGetValue(vm, out var shown) && shown.Contains(text));
            }
        }

        /// <summary>Opens the page by its route and returns its view model (the page's binding context).</summary>
        public T Open<T>(string route)
        {
            if (route != "..")
            {
                // Again while the item is not shown yet, or a navigation the app started before takes the page away.
                Until(() => GoTo(route).BindingContext is T, 20, route + " shows its page");
            }
            var page = route != ".." ? Shell.Current.CurrentPage : GoTo(route);
            Assert.IsType<T>(page.BindingContext);
            return (T)page.BindingContext;
        }

        /// <summary>Executes a bound command on the main thread, as a tap does.</summary>
        public void Execute(ICommand command, object parameter = null)
        {
            Platform.InvokeOnMainThread(() => command.Execute(parameter));
        }

        /// <summary>Moves the open popup's slider to the value and taps the popup's accept button ("Set value"), as a user does.</summary>
        public void SetThroughPopup(int value)
        {
            Platform.InvokeOnMainThread(() =>
            {
                var popup = Descendants(Shell.Current.CurrentPage).OfType<SfPopupLayout>().Single(p => p.IsOpen);
                Descendants(popup.PopupView).OfType<Slider>().Single().Value = value;
                TapAccept(popup);
            });
        }

        /// <summary>Taps the popup's accept button (its footer's).</summary>
        public static void TapAccept(SfPopupLayout popup)
        {
            Platform.InvokeOnMainThread(() => ((IButtonController)Descendants(popup.PopupView).OfType<Button>().Last()).SendClicked());
        }

        /// <summary>The element's views, all levels down.</summary>
        public static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(c => Descendants(c).Prepend(c));

        /// <summary>Waits until the condition holds; fails the test with the description after the timeout.</summary>
        public static void Until(Func<bool> condition, int seconds = 20, string what = "condition")
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            Exception last = null;
            while (!Holds(condition, ref last))
            {
                if (DateTime.UtcNow > end)
                {
                    if (last != null)
                    {
                        throw new TimeoutException("timed out waiting until " + what, last);
                    }
                    var protocol = string.Join("\n", Resolver.Resolve<IProtocolService>().Get().Where(e => !e.Contains(" DBG ") && !e.Contains(" TRA ")).Take(40).Reverse());
                    throw new TimeoutException("timed out waiting until " + what + " (at " + Shell.Current?.CurrentState?.Location + "); the protocol's last entries:\n" + protocol);
                }
                Thread.Sleep(100);
            }
        }

        private static bool Holds(Func<bool> condition, ref Exception last)
        {
            try
            {
                return condition();
            }
            catch (Exception ex)
            {
                last = ex;
                return false;
            }
        }

        public void Dispose()
        {
            try
            {
                mDevice.Kill();
            }
            catch (InvalidOperationException)
            {
            }
            Directory.Delete(AppData, true);
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
