// Stand-in for the host mod (GUID peaksentinel, version 1.1.6), written for this project: not the mod's code.
// Its parts are small and plain; each class states its one rule at its top.
using BepInEx;
using PeakSentinel.Compat;
using PeakSentinel.Detection;
using PeakSentinel.Detection.Flight;
using PeakSentinel.Network;
using PeakSentinel.Protection;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using PeakSentinel.Ui;

namespace PeakSentinel
{
    [BepInPlugin("peaksentinel", "PeakSentinel", "1.1.6")]
    public sealed class Plugin : BaseUnityPlugin
    {
        public SentinelSettings Settings { get; private set; }
        public Report Report { get; private set; }
        public RpcRouter Router { get; private set; }
        public SentinelWindow Window { get; private set; }
        public StatusAudit Status { get; private set; }
        public NameAudit Names { get; private set; }
        public CheatModScan Mods { get; private set; }
        public FlightAudit Flight { get; private set; }

        private void Awake()
        {
            Settings = new SentinelSettings(Config);
            Report = new Report(Logger);
            var victims = new VictimGuard(Report);
            var hands = new HandGuard(Report);
            Router = new RpcRouter(hands, new InstantiateAudit(Report));
            var control = new ControlAudit(victims, Settings.Detection);
            var push = new PushAudit(victims, Settings.Detection);
            var knockdown = new KnockdownAudit(victims, Settings.Detection);
            var world = new WorldAudit(Report);
            Router.Own("RPCA_Die", control.Inspect);
            Router.Own("RPCA_Zombify", control.Inspect);
            foreach (var force in new[] { "RPCA_AddForceAtPosition", "RPCA_AddForceToBodyPart" })
            {
                Router.Own(force, control.Inspect);
                Router.Own(force, push.Inspect);
            }
            Router.Own("RPCA_Fall", knockdown.Inspect);
            Router.Own("RPCA_PassOut", knockdown.Inspect);
            Router.Own("RPC_SpawnResourceAtPosition", world.Inspect);
            Router.Own("OnPickupAccepted", hands.Inspect);
            Router.Own("SyncInventoryRPC", hands.Inspect);
            Status = new StatusAudit(Report);
            Names = new NameAudit(Report);
            Mods = new CheatModScan(Report);
            var environment = new FlightEnvironment();
            Flight = new FlightAudit(Report, new FlightExemptions(environment, new TrueAscentState()));
            Window = new SentinelWindow(Settings, Report);
            Patches.SentinelHooks.Window = Window;
            Patches.SentinelHooks.Environment = environment;
            Patches.SentinelHooks.Report = Report;
            Patches.SentinelHooks.Router = Router;
            Logger.LogInfo("PeakSentinel 1.1.6 is watching.");
        }
    }
}

namespace PeakSentinel.Patches
{
    // What the mod's game patches reach its parts through.
    public static class SentinelHooks
    {
        public static SentinelWindow Window { get; internal set; }
        public static FlightEnvironment Environment { get; internal set; }
        public static Report Report { get; internal set; }
        public static RpcRouter Router { get; internal set; }
    }
}
