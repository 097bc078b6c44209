/*
 * Checks the app's parsing and decision rules in isolation, then the action calls and the
 * broadcast receiver through the app's resolved services against the controller the fixture
 * drives. RuleTests calls the static Eas3Globals helpers and the parsers directly, and reaches
 * protected members through two small subclasses. ActionRuleTests shares the AppFixture of the
 * "App" collection. It sets controller state through Device commands and calls the services
 * synchronously via Call. Tests that change the burning phase or the broadcast interval undo it in
 * finally blocks, because later tests in the collection see the same controller.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;

namespace Velmeto.Apps.EAS3.Tests
{
    /// <summary>
    /// The rules the jobs rest on that need no running app: return-code texts, broadcast and bundle parsing,
    /// action result checks, throttle ranges, password encoding, update rules, table lookups.
    /// Tests that change an Eas3Globals value restore it.
    /// </summary>
    public class RuleTests
    {
        /// <summary>Reaches the action service's result check.</summary>
        private sealed class ResultChecker : Eas3ActionService
        {
            /// <summary>
            /// The base gets a ProtocolService and null for its other three arguments; this
            /// subclass only reaches CheckEasResult.
            /// </summary>
            public ResultChecker() : base(null, new ProtocolService(), null, null)
            {
            }

            /// <summary>
            /// Exposes the protected check so the theory below can feed it raw answers, returning
            /// the return code, the value found and the PIN level.
            /// </summary>
            public (int RC, string Value, int PinLevel) Check(string content, int cmdID, bool isCollectionAction)
            {
                return CheckEasResult(content, cmdID, isCollectionAction);
            }
        }

        [Fact]
        public void AnUnknownReturnCodeHasNoText()
        {
            // Both 18 and -1 throw ArgumentException instead of giving a fallback text, so callers
            // must pass a defined return code.
            Assert.Throws<ArgumentException>(() => Eas3Globals.GetTextForRC(18));
            Assert.Throws<ArgumentException>(() => Eas3Globals.GetTextForRC(-1));
        }

        /// <summary>'#' sets 0; code &lt;= 40 adds 0; 41..101 adds c - 40; &gt; 101 subtracts c - 101; the first char applies to v.</summary>
        [Fact]
        public void BroadcastValuesAreDeltaDecodedFromTheStartIndex()
        {
            // Traced with v=20 from index 2 (n): 'A' (65) adds 25 to give 45; '(' (40) adds 0, so
            // 45; 'z' (122) subtracts 21 to give 24; '#' gives 0; 'A' adds 25 to give 25. Index 7
            // gets no character, and indexes 0 and 1 lie before the start, so they keep the
            // array's 0.
            var data = Eas3BroadcastData.Parse("<b i=\"0\" n=\"2\" v=\"20\" f=\"8\" s=\"1\" a=\"1\" p=\"1\">A(z#A</b>", new float[8]);

            Assert.Equal(new float[] { 0, 0, 45, 45, 24, 0, 25, 0 }, data.Values);
            // The p attribute is carried through as the PIN level.
            Assert.Equal(1, data.PinLevel);
        }

        [Theory]
        [InlineData(0, false)]
        [InlineData(1, true)]
        [InlineData(5, false)]
        public void BroadcastValuesAreParsedInTheBurningPhaseOnly(int status, bool parsed)
        {
            // Only status 1 counts as the burning phase. With 0 or 5 the values array stays null,
            // but the controller number from i is read either way.
            var data = Eas3BroadcastData.Parse($"<b i=\"3\" n=\"0\" v=\"20\" f=\"8\" s=\"{status}\" a=\"7\">AA</b>", new float[4]);

            Assert.Equal(parsed, data.Values != null);
            Assert.Equal(parsed, data.BurningPhase);
            Assert.Equal(3, data.Eas3NO);
        }

        [Fact]
        public void BundlesAreParsedByIndexAndNeedTwelveValues()
        {
            // Fourteen values, more than the twelve needed. 325 at index 7 reads as version "3.25"
            // and 250 at index 12 as the temperature. The attributes give the controller number,
            // PIN level and burn-off step.
            var gui1 = Eas3Gui1BundleData.Parse("<bdle eas=\"2\" pin=\"1\" stat=\"3\">1;0;0;80;1;0;1;325;12;5;3;60;250;70;</bdle>");
            Assert.Equal((410, 2, 1, 3), (gui1.BundleType, gui1.Eas3NO, gui1.PinLevel, gui1.BurnOffStep));
            Assert.Equal((true, false, 80, "3.25", 250, 0), (gui1.SplusActive, gui1.OekoActive, gui1.Backlight, gui1.Version, gui1.Temperature, gui1.HeaterNO));
            Assert.Equal("F01 F11", gui1.ErrorsAsText);
            Assert.True(gui1.DoorOpenError && gui1.TooHotError && gui1.ThrottleActive && gui1.DoorOpen);

            // Exactly twelve values. The expected 1005 and 2310 equal 5 + 1000 × 1 and 310 + 1000
            // × 2, which are the pairs at indexes 0–1 and 8–9.
            var gui2 = Eas3Gui2BundleData.Parse("<bdle eas=\"0\">5;1;7;0;1;0;2;0;310;2;0;0;</bdle>");
            Assert.Equal((411, 1005, 7, 1, 2, 2310, 0), (gui2.BundleType, gui2.BurnOffCounter, gui2.RefillCounter,
                gui2.HeatupErrorCounter, gui2.HeatingErrorCounter, gui2.OverallHoursCounter, gui2.TooHotErrorCounter));

            // Eleven values each, so both parsers reject the bundle and leave BundleType 0 and
            // their other defaults.
            var shortGui1 = Eas3Gui1BundleData.Parse("<bdle eas=\"0\">1;1;0;80;1;0;1;325;12;0;0;</bdle>");
            var shortGui2 = Eas3Gui2BundleData.Parse("<bdle eas=\"0\">5;1;7;0;1;0;2;0;310;2;0;</bdle>");
            Assert.Equal((0, false), (shortGui1.BundleType, shortGui1.SplusActive));
            Assert.Equal((0, 0), (shortGui2.BundleType, shortGui2.BurnOffCounter));
            // A value that is not a number leaves Data empty instead of throwing.
            Assert.Empty(Eas3Gui1BundleData.Parse("<bdle>1;x;</bdle>").Data);
        }

        /// <summary>
        /// An answer passes only if an element's i equals the command and the element has a p
        /// attribute. A wrong i, a missing p or an HTML error page give RC_XML_CHECK_FAILED; text
        /// that is not XML gives RC_XML_PARSE_FAILED. For a collection the bdle or nested data text
        /// is the value, and trailing NUL characters are tolerated; otherwise the value is v. A d
        /// element is accepted like par.
        /// </summary>
        [Theory]
        [InlineData("<html><body><par i=\"400\" v=\"7\" p=\"1\"/></body></html>", 400, false, Eas3Globals.RC_SUCCESS, "7")]
        [InlineData("<html><body><par i=\"401\" v=\"7\" p=\"1\"/></body></html>", 400, false, Eas3Globals.RC_XML_CHECK_FAILED, null)]
        [InlineData("<html><body><par i=\"400\" v=\"7\"/></body></html>", 400, false, Eas3Globals.RC_XML_CHECK_FAILED, null)]
        [InlineData("<html><body><h1>400 Bad Request</h1></body></html>", 400, false, Eas3Globals.RC_XML_CHECK_FAILED, null)]
        [InlineData("no xml", 400, false, Eas3Globals.RC_XML_PARSE_FAILED, null)]
        [InlineData("<html><body><par i=\"412\" v=\"3\" p=\"2\"/><bdle>4;5;6;</bdle></body></html>\0\0", 412, true, Eas3Globals.RC_SUCCESS, "4;5;6;")]
        [InlineData("<html><body><par i=\"412\" v=\"3\" p=\"2\"/><bdle>4;5;6;</bdle></body></html>", 412, false, Eas3Globals.RC_SUCCESS, "3")]
        [InlineData("<html><body><par i=\"413\" v=\"3\" p=\"2\"><data>8;9;</data></par></body></html>", 413, true, Eas3Globals.RC_SUCCESS, "8;9;")]
        [InlineData("<html><body><d i=\"414\" v=\"1\" p=\"3\"/></body></html>", 414, false, Eas3Globals.RC_SUCCESS, "1")]
        public void ActionResultsAreCheckedAgainstTheirCommand(string content, int cmdID, bool isCollection, int rc, string value)
        {
            var result = new ResultChecker().Check(content, cmdID, isCollection);

            Assert.Equal((rc, value), (result.RC, result.Value));
        }

        /// <summary>A controller that sends its head and its html apart (as TCP may deliver them): the answer is read whole.</summary>
        [Fact]
        public async Task AnAnswerInTwoSegmentsIsReadWhole()
        {
            var address = IPAddress.Parse("127.0.0.3");
            var body = "<html><body><par i=\"410\" v=\"12\" p=\"0\"/></body></html>";
            var listener = new TcpListener(address, 8081);
            listener.Start();
            try
            {
                var controller = Task.Run(async () =>
                {
                    using (var client = await listener.AcceptTcpClientAsync())
                    using (var stream = client.GetStream())
                    {
                        // The request is read first so the answer follows it; its content is not
                        // checked.
                        await stream.ReadAsync(new byte[1024], 0, 1024);
                        // Header and body go out as separate writes 300 ms apart, so a reader that
                        // stops after its first read gets only the header.
                        foreach (var part in new[] { "HTTP/1.1 200 OK\r\nContent-Type: text/html\r\n\r\n", body })
                        {
                            await stream.WriteAsync(Encoding.UTF8.GetBytes(part));
                            await Task.Delay(300);
                        }
                    }
                });

                // The result must be the body alone: the status line and headers are dropped and
                // both segments are joined.
                var (rc, result) = await new TcpHelperService(new ProtocolService()).HttpCall(address, "/?cmd_id=410");
                await controller;

                Assert.Equal((Eas3Globals.RC_SUCCESS, body), (rc, result));
            }
            finally
            {
                // Stopping in finally frees the port even when an assertion fails.
                listener.Stop();
            }
        }

        [Theory]
        [InlineData(0, ThrottleMode.NoThrottle)]
        [InlineData(25, ThrottleMode.Closed)]
        [InlineData(50, ThrottleMode.ThreeQuarter)]
        [InlineData(75, ThrottleMode.Half)]
        [InlineData(100, ThrottleMode.OneQuarter)]
        [InlineData(101, ThrottleMode.Open)]
        public void ThrottleValuesMapToModesByRange(int value, ThrottleMode mode)
        {
            // Only these six points are checked, not the values between them.
            Assert.Equal(mode, Eas3Globals.GetThrottleMode(value));
        }

        [Fact]
        public void WlanPasswordEncodesTheSpecialCharactersOnly()
        {
            // Each of " # $ % & , @ [ ] { | } becomes % plus its uppercase hex code; letters,
            // digits and ! pass unchanged.
            Assert.Equal("a%22b%23c%24%25%26%2C%40%5B%5D%7B%7C%7Dz9!",
                Eas3Globals.EncodeWlanPassword("a\"b#c$%&,@[]{|}z9!"));
        }

        /// <summary>
        /// 3.25 needs no update and allows position updates. 3.04 and 3.03 both need an update and
        /// differ only in the factor, 3 versus 2. An empty or non-numeric version needs no update
        /// and falls back to factor 2.
        /// </summary>
        [Theory]
        [InlineData("3.25", false, 3, true)]
        [InlineData("3.04", true, 3, false)]
        [InlineData("3.03", true, 2, false)]
        [InlineData("", false, 2, false)]
        [InlineData("x", false, 2, false)]
        public void FirmwareVersionDecidesUpdateAndItsLineFactor(string firmware, bool necessary, int factor, bool posAvailable)
        {
            // The firmware version is static state that other tests read, so it is put back in
            // finally.
            var saved = Eas3Globals.Eas3FirmwareVersion;
            try
            {
                Eas3Globals.Eas3FirmwareVersion = firmware;

                Assert.Equal((necessary, factor, posAvailable),
                    (Eas3Globals.EasUpdateNecessary(), Eas3Globals.GetUpdateFactor(), Eas3Globals.UpdatePosAvailable()));
            }
            finally
            {
                Eas3Globals.Eas3FirmwareVersion = saved;
            }
        }

        [Theory]
        [InlineData(413, "P400", 522)]
        [InlineData(410, null, 0)]
        public void BundleSettingsAreFoundByBundleType(int bundleType, string name, int resetCommand)
        {
            var settings = Eas3Globals.GetBundleSettings(bundleType);

            // An unknown bundle type gives null, which the null-conditional reads turn into (null,
            // 0).
            Assert.Equal((name, resetCommand), (settings?.Name, settings?.ResetCommand ?? 0));
        }
    }

    /// <summary>
    /// The rules of the action calls and the broadcast receiver, through the app's services against the controller stand-in.
    /// </summary>
    [Collection("App")]
    public class ActionRuleTests
    {
        /// <summary>Reaches the broadcast service's packet handling.</summary>
        private sealed class PacketHandler : Eas3BroadcastService
        {
            public PacketHandler() : base(new ProtocolService())
            {
            }

            public (int SystemStatus, int EAS3_NO) Handle(string data)
            {
                // HandlePacket is given the loopback address as the packet's sender.
                return HandlePacket(data, IPAddress.Loopback);
            }
        }

        private readonly AppFixture mApp;

        public ActionRuleTests(AppFixture app)
        {
            mApp = app;
        }

        /// <summary>
        /// Runs CallAction on the thread pool and blocks on its result, so its continuations do not
        /// need the blocked caller's synchronization context.
        /// </summary>
        private static (int RC, string Value, int PinLevel) Call(int action, int? paramID = null, string paramVal = null,
            bool isCollectionAction = false, IPAddress address = null)
        {
            return Task.Run(() => Resolver.Resolve<IEas3ActionService>().CallAction(action, paramID, paramVal, isCollectionAction, address)).Result;
        }

        [Fact]
        public void AClosedSocketIsRetriedAndReportedAsFailedToOpen()
        {
            // Nothing listens on this address, so every connection attempt fails.
            var closed = IPAddress.Parse("127.0.0.2");
            var (rc, _) = Task.Run(() => Resolver.Resolve<ITcpHelperService>().HttpCall(closed, "/?cmd_id=200")).Result;
            Assert.Equal((int)Rc.FAILED_TO_OPEN_SOCKET, rc);

            var failed = Eas3Globals.Eas3FailedCalls;
            Assert.Equal((int)Rc.FAILED_TO_OPEN_SOCKET, Call((int)ActionCodeExt.GET_USER_LEVEL, address: closed).RC);
            // At least four failures must be counted: the first attempt plus three repeats.
            Assert.True(Eas3Globals.Eas3FailedCalls - failed >= 4, "the call is repeated three times");
        }

        [Fact]
        public void ActionsAreForbiddenByPinAndRefusedInTheBurningPhase()
        {
            // Starts from an idle controller at PIN 0 and waits until the app's broadcast state
            // agrees before calling.
            mApp.Device("burn stop");
            mApp.Device("set pin 0");
            AppFixture.Until(() => !Eas3Globals.BurningPhase, 10, "the burning phase ends");
            try
            {
                // a bundle above the PIN level is forbidden
                Assert.Equal(Eas3Globals.RC_FORBIDDEN, Call(413, isCollectionAction: true).RC);
                // The refused call must not change the controller's PIN.
                Assert.Equal("0", mApp.Device("get pin"));

                // a collection call returns the bundle, a single call its value
                var bundle = Call(410, isCollectionAction: true);
                Assert.Equal((int)Rc.OK, bundle.RC);
                // The collection value is the controller's bundle with a trailing ';'.
                Assert.Equal(mApp.Device("get bundle.410") + ";", bundle.Value);
                // The single call's value equals the number of entries in that bundle.
                Assert.Equal(bundle.Value.Split(';', StringSplitOptions.RemoveEmptyEntries).Length.ToString(), Call(410).Value);

                mApp.Device("burn start");
                AppFixture.Until(() => Eas3Globals.BurningPhase, 10, "the app sees the burning phase");
                // In the burning phase, reading the user level is refused with
                // SERVICE_UNAVAILABLE, while clearing errors still goes through.
                Assert.Equal((int)Rc.SERVICE_UNAVAILABLE, Call((int)ActionCodeExt.GET_USER_LEVEL).RC);
                Assert.Equal((int)Rc.OK, Call((int)ActionCodeExt.EAS_CLEAR_ERRORS).RC);
                // With an explicit address, the same read is answered with PIN 0.
                var direct = Call((int)ActionCodeExt.GET_USER_LEVEL, address: IPAddress.Loopback);
                Assert.Equal(((int)Rc.OK, "0"), (direct.RC, direct.Value));
            }
            finally
            {
                // Leaves the controller idle for the next test.
                mApp.Device("burn stop");
            }
        }

        /// <summary>A cancelled receiver ends while the controller is silent, so a new one can start at once.</summary>
        [Fact]
        public void ACancelledReceiverEndsWithoutWaitingForABroadcast()
        {
            var receiver = Resolver.Resolve<IEas3BroadcastService>();
            // A 6 s interval leaves a long silence after each broadcast; the receiver has 2 s to
            // end within it.
            mApp.Device("set broadcast_ms 6000");
            try
            {
                var counter = Eas3Globals.Eas3BroadcastCounter;
                AppFixture.Until(() => Eas3Globals.Eas3BroadcastCounter > counter, 10, "a broadcast arrives, the next one in 6 s");
                // A short pause so the cancel falls in the silence after the broadcast just
                // counted.
                System.Threading.Thread.Sleep(200);
                receiver.Cancel();
                AppFixture.Until(() => !receiver.IsRunning(), 2, "the receiver ends");
                // Starting again right after the old receiver ended must succeed at once.
                receiver.Run();
                AppFixture.Until(receiver.IsRunning, 2, "a new receiver runs");
            }
            finally
            {
                mApp.Device("set broadcast_ms 300");
            }
            // Counted after the interval is back at 300 ms, so a further broadcast arrives well
            // within the 10 s wait.
            var received = Eas3Globals.Eas3BroadcastCounter;
            AppFixture.Until(() => Eas3Globals.Eas3BroadcastCounter > received, 10, "the new receiver gets the broadcasts");
        }

        [Fact]
        public void BroadcastsOfAnotherControlAreIgnored()
        {
            mApp.Device("burn stop");
            AppFixture.Until(() => !Eas3Globals.BurningPhase, 10, "the burning phase ends");
            // Handles packets directly, so no socket or running receiver is involved.
            var handler = new PacketHandler();
            var received = new System.Collections.Generic.List<int>();
            // Records only messages from this handler, because the app's own receiver publishes
            // the same "broadcast" message.
            MessagingCenter.Subscribe<Eas3BroadcastService, Eas3BroadcastData>(this, "broadcast", (sender, data) =>
            {
                if (sender == handler)
                {
                    lock (received)
                    {
                        received.Add(data.Eas3NO);
                    }
                }
            });
            try
            {
                var active = Eas3Globals.ActiveEas3NO;
                var pin = mApp.Device("get pin");
                // A number different from the active one, kept within 0..4 by the modulo.
                var other = (active + 1) % 5;

                // as the controller sends it when idle
                Assert.Equal((0, other), handler.Handle($"<b i=\"{other}\" n=\"0\" v=\"20\" f=\"1\" s=\"0\" a=\"1\" p=\"{pin}\"></b>"));
                // Both packets are parsed and return status 0 with their own number, but only the
                // active controller's packet is published.
                Assert.Equal((0, active), handler.Handle($"<b i=\"{active}\" n=\"0\" v=\"20\" f=\"1\" s=\"0\" a=\"1\" p=\"{pin}\"></b>"));

                lock (received)
                {
                    Assert.Equal(new[] { active }, received);
                }
            }
            finally
            {
                // Unsubscribing in finally keeps the handler from outliving the test.
                MessagingCenter.Unsubscribe<Eas3BroadcastService, Eas3BroadcastData>(this, "broadcast");
            }
        }
    }
}
