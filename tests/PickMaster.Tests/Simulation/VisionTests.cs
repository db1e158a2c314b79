/*
 * Checks a vision camera over a conveyor turned a quarter turn. A TrigVisionIn pulse sends the
 * detected items in its window as one scene, with positions relative to the calibration frame. The
 * scene goes to a running RisServer and is stored under the first enabled job's project. The pulse
 * also lights the camera's spotlight green for a while and shows reject symbols on rejected items.
 * A position delay queues scenes, and a limited width drops items beside the window. The
 * constructor builds and starts the station and the server, Scene reads back the one stored file,
 * and Dispose tears down the cell, the server and the temp folder.
 */
namespace PickMaster.Tests.Simulation
{
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Xml.Linq;
    using ABB.Robotics.Math;
    using ABB.Robotics.RobotStudio.Stations;
    using Xunit;

    /// <summary>
    /// A camera over a belt that is turned a quarter turn in the station, with its calibration
    /// frame 0.1 m along the belt; the scenes go to the remote service stand-in.
    /// </summary>
    public class VisionTests : Cell, IDisposable
    {
        readonly string temp = Path.Combine(Path.GetTempPath(), "vision-tests-" + Guid.NewGuid().ToString("N"));
        readonly string project;
        readonly RisService service;
        readonly SmartComponent camera;
        readonly GraphicComponentGroup belt;

        public VisionTests()
        {
            var line = Add(Station, "PMLine");
            var conveyor = Add(line, "PMConveyor");
            // The belt starts at world (1, 2) and is turned PI/2 about z, so its x axis runs along
            // world y.
            conveyor.Transform.Matrix = new Matrix4(new Vector3(1, 2, 0), new Vector3(0, 0, Math.PI / 2));
            Set(conveyor, "CalibrationLocation", new Vector3(0.1, 0, 0));
            camera = Add(line, "PMVision", "Camera");
            Set(camera, "Id", "44444444-4444-4444-4444-444444444444");
            // The window is 0.4 m to 0.9 m along the calibration frame, -0.25 m to 0.25 m across it.
            camera.Transform.GlobalMatrix = conveyor.Transform.GlobalMatrix * new Matrix4(new Vector3(0.5, 0, 0.8));
            // The work area takes its positions from the component named Camera.
            Set(Add(conveyor, "PMConveyorWorkArea"), "PositionSource", "Camera");
            // The scene goes to the project of the first enabled job.
            var disabled = Add(line, "PMJob", "Disabled");
            Set(disabled, "Enabled", false);
            Set(disabled, "Project", Path.Combine(temp, "disabled"));
            project = Path.Combine(temp, "job");
            Set(Add(line, "PMJob"), "Project", project);
            // Items are added to the belt's MotionContainer, where they lie in belt coordinates.
            belt = (GraphicComponentGroup)conveyor.Children.Single(c => c.Name == "MotionContainer");
            Simulator.Start(Station);
            Simulator.Step(10);
            service = new RisService(RisService.BuiltFolder);
        }

        /// <summary>An item on the belt at x, y (metres along and across it), turned rz radians.</summary>
        SmartComponent Item(int n, double x, double y, double rz = 0)
        {
            var item = Add(belt, "PMItem", "Item" + n);
            // Guid(n, 0, 0, zeros) prints n as its first eight hex digits, so item 1 reads
            // "00000001". Scene keeps only those digits.
            Set(item, "Id", new Guid(n, 0, 0, new byte[8]).ToString());
            // The 0.05 m height is the 50 mm ZPos expected in every scene.
            item.Transform.Matrix = new Matrix4(new Vector3(x, y, 0.05), new Vector3(0, 0, rz));
            return item;
        }

        /// <summary>Waits for the one scene stored under the project: "id x y z xa ya za level" per position.</summary>
        string[] Scene()
        {
            Assert.True(service.WaitFor("scene "), service.Output);
            var file = Directory.GetFiles(project).Single();
            return XDocument.Parse(File.ReadAllText(file)).Root.Element("Scene").Elements("Position")
                .Select(p => string.Join(" ", new[] { "Item", "XPos", "YPos", "ZPos", "XAngle", "YAngle", "ZAngle", "Level" }
                    .Select(n => n == "Item" ? ((string)p.Element(n)).Substring(0, 8) : Math.Round((double)p.Element(n), 6).ToString(CultureInfo.InvariantCulture))))
                .ToArray();
        }

        static bool RejectShown(SmartComponent item)
        {
            var body = item.GraphicComponents.OfType<GraphicComponentGroup>().Single();
            return body.GraphicComponents.Single(g => g.Name == "RejectSymbol").Visible;
        }

        [Fact]
        public void TriggerSendsTheItemsInTheWindowAtOnceRelativeToTheCalibrationFrame()
        {
            // Worked case: 0.6 m along the belt minus the 0.1 m calibration offset gives XPos 500,
            // 0.1 m across gives 100, and PI/6 gives ZAngle 30.
            var turned = Item(1, 0.6, 0.1, Math.PI / 6);
            // 0.45 m along is 0.35 m in the calibration frame, before the window, so it is not
            // sent.
            Item(2, 0.45, 0);
            Set(Item(3, 0.7, 0), "Detect", false);
            // At 0.8 m along it is inside the window and sent as 700 and 400. IgnoreOrientation
            // makes its angle 0, and its Level reads 1.
            var rejected = Item(4, 0.8, 0.4, 0.3);
            Set(rejected, "Accepted", false);
            Set(rejected, "IgnoreOrientation", true);
            var light = (Light)Get(camera, "SpotLight");

            camera.IOSignals["TrigVisionIn"].Pulse();

            Assert.Equal(Color.Green, light.Color);
            Assert.Equal(new[] { "00000001 500 100 50 0 0 30 0", "00000004 700 400 50 0 0 0 1" }, Scene());
            Assert.True(RejectShown(rejected));
            Assert.False(RejectShown(turned));
            // The light stays green through ten more steps and turns white on the next one.
            Steps(10, 10);
            Assert.Equal(Color.Green, light.Color);
            Simulator.Step(10);
            Assert.Equal(Color.White, light.Color);

            // With the service gone a picture's send fails, the log says so and the simulation goes on.
            service.Dispose();
            var was = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                camera.IOSignals["TrigVisionIn"].Pulse();
                // The send runs in the background, so the error is polled for up to 200 times 50
                // ms; a further 200 ms then passes before Console is restored.
                for (int i = 0; i < 200 && !log.ToString().Contains("Error [PickMaster]"); i++)
                    Thread.Sleep(50);
                Thread.Sleep(200);
            }
            finally
            {
                Console.SetOut(was);
            }
            Assert.Contains("Error [PickMaster]", log.ToString());
            // A step after the failed send shows the simulation still runs.
            Simulator.Step(10);
        }

        [Fact]
        public void WithADelayAndALimitedWidthTheSceneLeavesLaterWithoutTheItemsBesideTheWindow()
        {
            Set(camera, "PositionDelay", 50.0);
            Set(camera, "LimitVisionWidth", true);
            Item(1, 0.6, 0.1);
            // 0.4 m across lies beside the window's -0.25 m to 0.25 m, so with LimitVisionWidth
            // this item is dropped.
            Item(2, 0.8, 0.4);
            // The camera's live queue, which holds a picture until its delay has passed.
            var queue = (Queue)camera.StateCache["ItemQueue"];

            camera.IOSignals["TrigVisionIn"].Pulse();
            // 40 ms after the picture its scene is still waiting in the queue; the 50 ms step
            // sends it.
            Steps(4, 10);
            Assert.Single(queue);
            Simulator.Step(10);

            Assert.Empty(queue);
            Assert.Equal(new[] { "00000001 500 100 50 0 0 0 0" }, Scene());

            // Two pictures within the delay: the first scene leaves a delay after the second picture, the other one step later.
            camera.IOSignals["TrigVisionIn"].Pulse();
            Simulator.Step(10);
            camera.IOSignals["TrigVisionIn"].Pulse();
            Steps(5, 10);
            Assert.True(service.WaitFor("scene_2.xml"), service.Output);
            Thread.Sleep(500);
            Simulator.Step(10);
            Assert.True(service.WaitFor("scene_3.xml"), service.Output);
            Assert.Empty(queue);
        }

        [Fact]
        public void ARejectedContainerShowsItsOwnRejectSymbolAndThoseOfTheItemsInIt()
        {
            var container = Add(belt, "PMContainer", "Tray");
            Set(container, "Id", new Guid(5, 0, 0, new byte[8]).ToString());
            // The tray sits 0.6 m along the belt at height 0, which is 500 and 0 in the scene.
            container.Transform.Matrix = new Matrix4(new Vector3(0.6, 0, 0));
            Set(container, "Accepted", false);
            var inside = Add(container, "PMItem");

            camera.IOSignals["TrigVisionIn"].Pulse();

            // Only the container is sent, with Level 1, while the item inside it is not listed.
            Assert.Equal(new[] { "00000005 500 0 0 0 0 0 1" }, Scene());
            Assert.True(RejectShown(container));
            Assert.True(RejectShown(inside));
        }

        /// <summary>
        /// IDisposable is declared again on this class, so this Dispose, not Cell's, is the one
        /// called through the interface; it calls Cell's first.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
            service.Dispose();
            if (Directory.Exists(temp))
                Directory.Delete(temp, true);
        }
    }
}
