// The line simulation example: does the simulation host's part for 003 and no more. It builds one
// station from the component definitions, wires it, starts the simulation, steps it for a fixed
// time while moving the tool as the robot program would, prints what happens and stops.
// The scenes go to the remote service stand-in (stubs/RisServer), which must be listening.
namespace LineSimulation
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Xml.Linq;
    using ABB.Robotics.Math;
    using ABB.Robotics.RobotStudio.Stations;

    public static class Program
    {
        /// <summary>
        /// Times are in simulated milliseconds: RunMs / StepMs gives 700 steps. Carrying and
        /// returning take RobotMoveMs each, so one pick cycle lasts at least 1000 ms.
        /// </summary>
        private const double StepMs = 20, RunMs = 14000, RobotMoveMs = 500;
        /// <summary>
        /// Positions in metres along the pick conveyor's x. An item can be picked only while 0.7
        /// &lt;= x &lt;= 1.0. ExitAt is both where the exit handler stands and the x past which the
        /// loop pulses it.
        /// </summary>
        private const double PickFrom = 0.7, PickTo = 1.0, ExitAt = 1.3;
        /// <summary>
        /// The station point the tool jumps to before releasing; its y of 0.8 is where the place
        /// conveyor is put.
        /// </summary>
        private static readonly Vector3 PlacePoint = new Vector3(0.9, 0.8, 0.05);

        public static int Main(string[] args)
        {
            // The project folder is the first argument, or a fresh temp folder with a random
            // 8-character suffix, so scene files from earlier runs are not counted.
            string project = Path.GetFullPath(args.Length > 0 ? args[0]
                : Path.Combine(Path.GetTempPath(), "LineSimulation-" + Guid.NewGuid().ToString("N").Substring(0, 8)));
            Directory.CreateDirectory(project);
            Console.WriteLine("Project path (scenes are stored here): " + project);

            // The station as a user models it, from the component definitions.
            var station = new Station();
            var line = Add(station, "PMLine", "Line");
            var job = Add(line, "PMJob", "Job");
            // The job's Project is the same folder that SceneFiles later searches for stored
            // scenes.
            Set(job, "Project", project);
            var source = Add(job, "PMItem", "Box");
            Set(source, "Id", Guid.NewGuid().ToString());
            // The source box is only referenced as the generator's ItemSource; hiding it keeps it
            // out of the scene.
            source.Visible = false;
            var generator = Add(job, "PMItemGenerator", "Generator");
            var camera = Add(line, "PMVision", "Camera");
            camera.Transform.GlobalMatrix = new Matrix4(new Vector3(0.2, 0, 0.8));
            Set(camera, "Id", Guid.NewGuid().ToString());
            Set(camera, "Exit", 0.4);
            var pick = Add(line, "PMConveyor", "PickConveyor");
            Set(pick, "Length", 1.5);
            var pickArea = Add(pick, "PMConveyorWorkArea", "PickArea");
            var exit = Add(pick, "PMExitHandler", "Exit");
            exit.Transform.GlobalMatrix = new Matrix4(new Vector3(ExitAt, 0, 0));
            var place = Add(line, "PMConveyor", "PlaceConveyor");
            place.Transform.GlobalMatrix = new Matrix4(new Vector3(0, 0.8, 0));
            Set(place, "Length", 1.5);
            var placeArea = Add(place, "PMConveyorWorkArea", "PlaceArea");
            var tool = Add(line, "PMPickPlaceTool", "Gripper");
            tool.Transform.GlobalMatrix = new Matrix4(new Vector3(0.9, 0.4, 0.5));

            // The robot: its task runs on a controller whose system the work areas name.
            const string system = "System1";
            // SystemId must match the string given to both work areas, which name the controller
            // by it.
            var controller = new RsIrc5Controller { Name = "Controller", SystemId = system };
            var task = new RsTask { Name = "T_ROB1" };
            controller.AddTask(task);
            var robot = new Mechanism { Name = "Robot", Task = task };
            station.GraphicComponents.Add(robot);
            station.Attachments.Add(new Attachment { AttachmentParent = robot, AttachmentChild = tool });

            Set(pickArea, "SystemId", system);
            Set(pickArea, "PositionSource", camera.Name);
            Set(placeArea, "SystemId", system);
            Set(placeArea, "WorkAreaType", "Place");
            // The items the generator makes go into the pick conveyor's MotionContainer, so
            // Items(belt) lists what is on the belt.
            var belt = Container(pick);
            Set(generator, "ItemSource", source);
            Set(generator, "ItemContainer", belt);
            Set(generator, "PositionSource", camera);
            Set(generator, "TriggerDistance", 0.2);
            Set(generator, "Repeat", true);
            Set(generator, "ProductInfos", "1 True 0.05 -0.1 0 0 0 0;2 True 0.05 0.1 0 0 0 0.5");

            // The wiring the line needs.
            line.Bindings.Add(new PropertyBinding(pick, "Position", generator, "ConveyorPosition"));
            // The generator and the camera both follow the pick conveyor's Position. The camera's
            // PosGenOut feeds its own TrigVisionIn and the pick area's SyncCnvIn.
            line.Bindings.Add(new PropertyBinding(pick, "Position", camera, "ConveyorPosition"));
            line.Connections.Add(new IOConnection(camera, "PosGenOut", camera, "TrigVisionIn"));
            line.Connections.Add(new IOConnection(camera, "PosGenOut", pickArea, "SyncCnvIn"));

            // Scene files present before the run go into known, so ReportScenes counts only new
            // ones.
            var known = new HashSet<string>(SceneFiles(project));
            // numbers holds each item's number in the order it was first seen, and also marks
            // which items are already reported.
            var numbers = new Dictionary<SmartComponent, int>();
            int generated = 0, pictures = 0, scenes = 0, grips = 0, placed = 0, removed = 0;
            // trigger keeps TrigVisionIn's level from the previous step for edge detection.
            bool trigger = false;
            // The robot cycles wait -> carry -> return -> wait. phaseEnd is the simulated time at
            // which carry or return ends.
            string phase = "wait";
            double phaseEnd = 0;
            SmartComponent held = null;

            Simulator.Start(station);
            // The controller starts both conveyors.
            pick.IOSignals["CnvStartStopIn"].Value = 1;
            place.IOSignals["CnvStartStopIn"].Value = 1;

            while (Simulator.CurrentTime < RunMs)
            {
                Simulator.Step(StepMs);
                double now = Simulator.CurrentTime;
                string t = string.Format("t={0,5:0.00} s  ", now / 1000);

                // An item not yet in numbers has appeared since the previous step, so each item is
                // numbered and printed once.
                foreach (var item in Items(belt).Where(i => !numbers.ContainsKey(i)))
                {
                    numbers[item] = ++generated;
                    var p = BeltPoint(pick, item);
                    Console.WriteLine("{0}item #{1} generated on the belt at x {2:0.00} y {3:0.00} m", t, generated, p.x, p.y);
                }

                bool trig = Convert.ToInt32(camera.IOSignals["TrigVisionIn"].Value) > 0;
                // A picture counts only when the level goes from 0 at the last step to above 0
                // now. It is therefore counted once however long the signal stays high.
                if (trig && !trigger)
                    Console.WriteLine("{0}camera picture #{1} at conveyor position {2:0.00} m", t, ++pictures, Get(pick, "Position"));
                trigger = trig;

                // The robot program: to the next item past the camera, grip, to the place conveyor, release.
                if (phase == "wait")
                {
                    // Of the items inside the pick window, the one furthest along is taken. For
                    // example, with items at x 0.75 and 0.95, the 0.95 item is picked.
                    var next = Items(belt).Where(i => BeltPoint(pick, i).x >= PickFrom && BeltPoint(pick, i).x <= PickTo)
                        .OrderByDescending(i => BeltPoint(pick, i).x).FirstOrDefault();
                    if (next != null)
                    {
                        // The tool jumps straight to the item's position; the one-argument Matrix4
                        // gives it no rotation.
                        tool.Transform.GlobalMatrix = new Matrix4(next.Transform.GlobalMatrix.Translation);
                        Pulse(tool, "GripIn");
                        // A grip counts as successful only if the item has been reparented to the
                        // tool.
                        if (next.Parent == tool)
                        {
                            held = next;
                            grips++;
                            Console.WriteLine("{0}gripped item #{1} at belt x {2:0.00} m", t, numbers[next], BeltPoint(pick, tool).x);
                        }
                        else
                            Console.WriteLine("{0}grip of item #{1} found nothing", t, numbers[next]);
                        // The robot goes to carry even after a failed grip, so each attempt still
                        // spends the move time.
                        phase = "carry";
                        phaseEnd = now + RobotMoveMs;
                    }
                }
                else if (now >= phaseEnd && phase == "carry")
                {
                    tool.Transform.GlobalMatrix = new Matrix4(PlacePoint);
                    Pulse(tool, "ReleaseIn");
                    // A placement counts only if the released item now sits in the place
                    // conveyor's MotionContainer.
                    if (held != null && held.Parent == Container(place))
                    {
                        placed++;
                        Console.WriteLine("{0}released item #{1} onto the place conveyor", t, numbers[held]);
                    }
                    else if (held != null)
                        Console.WriteLine("{0}released item #{1}, but not onto the place conveyor", t, numbers[held]);
                    // Clearing held keeps the next cycle from reporting an item it never gripped.
                    held = null;
                    phase = "return";
                    phaseEnd = now + RobotMoveMs;
                }
                else if (now >= phaseEnd && phase == "return")
                    phase = "wait";

                // The exit sensor: items past the exit handler make it execute.
                int past = Items(belt).Count(i => BeltPoint(pick, i).x > ExitAt);
                // The handler is pulsed on every step while any item is past ExitAt. The number
                // removed is the belt count before the pulse minus the count after it.
                if (past > 0)
                {
                    int before = Items(belt).Count();
                    Pulse(exit, "Execute");
                    int gone = before - Items(belt).Count();
                    removed += gone;
                    Console.WriteLine("{0}exit handler removed {1} item(s) (executions: {2})", t, gone, Get(exit, "Count"));
                }

                scenes += ReportScenes(project, known, t);
                // Status is printed once per simulated second; with 20 ms steps, the time is a
                // whole second every 50th step.
                if (now % 1000 == 0)
                    Console.WriteLine("{0}pick conveyor at {1:0.000} m, speed {2:0.00} m/s, {3} item(s) on the belt",
                        t, Get(pick, "Position"), Get(pick, "CurrentSpeed"), Items(belt).Count());
                Thread.Sleep(5);
            }

            // The scenes go out asynchronously: wait (bounded) until the service has stored them all.
            for (int i = 0; i < 100 && scenes < pictures; i++)
            {
                // The wait is at most 100 x 100 ms. It ends early once as many scenes are stored
                // as pictures were taken.
                Thread.Sleep(100);
                scenes += ReportScenes(project, known, "after the run  ");
            }
            Simulator.Stop();

            Console.WriteLine("Summary: {0} items generated, {1} pictures, {2} scenes stored by the service, {3} grips, " +
                "{4} placed, {5} removed at the exit", generated, pictures, scenes, grips, placed, removed);
            // Success needs at least one item generated, scene stored, grip, placement and
            // removal. The exit code is 0 on success and 1 otherwise.
            bool ok = generated > 0 && scenes > 0 && grips > 0 && placed > 0 && removed > 0;
            Console.WriteLine(ok ? "The line ran to the end." : "The line did NOT run as expected.");
            return ok ? 0 : 1;
        }

        private static SmartComponent Add(IHasGraphicComponents parent, string definition, string name)
        {
            var sc = ComponentLibrary.Create(definition);
            sc.Name = name;
            parent.GraphicComponents.Add(sc);
            return sc;
        }

        private static void Set(SmartComponent sc, string property, object value)
        {
            sc.Properties[property].Value = value;
        }

        private static object Get(SmartComponent sc, string property)
        {
            return sc.Properties[property].Value;
        }

        private static void Pulse(SmartComponent sc, string signal)
        {
            // The signal is set to 1 and back to 0 without stepping the simulation, so it always
            // ends low and can be pulsed again.
            sc.IOSignals[signal].Value = 1;
            sc.IOSignals[signal].Value = 0;
        }

        private static GraphicComponentGroup Container(SmartComponent conveyor)
        {
            // LINQ's First throws InvalidOperationException when the conveyor has no group named
            // MotionContainer.
            return conveyor.GraphicComponents.OfType<GraphicComponentGroup>().First(g => g.Name == "MotionContainer");
        }

        private static List<SmartComponent> Items(GraphicComponentGroup belt)
        {
            // ToList gives a snapshot, so the counts taken before and after a pulse are separate
            // lists.
            return belt.GraphicComponents.OfType<SmartComponent>().ToList();
        }

        /// <summary>Where a component is in the conveyor's frame (x along the belt).</summary>
        private static Vector3 BeltPoint(SmartComponent conveyor, GraphicComponent gc)
        {
            // Multiplying the conveyor's inverse global transform by the component's global
            // transform gives the component's pose in the conveyor frame. For example, a conveyor
            // at (0, 0.8, 0) with no rotation and an item at (0.5, 0.8, 0.1) give (0.5, 0, 0.1).
            return (conveyor.Transform.GlobalMatrix.Inverse() * gc.Transform.GlobalMatrix).Translation;
        }

        private static IEnumerable<string> SceneFiles(string project)
        {
            // The project path is already absolute, so the returned paths are full paths and stay
            // comparable as keys in known.
            return Directory.GetFiles(project, "scene_*.xml");
        }

        /// <summary>Prints each scene file the service stored since the last call; returns how many.</summary>
        private static int ReportScenes(string project, HashSet<string> known, string t)
        {
            int count = 0;
            // Files are ordered by name so that scenes found in the same call print in a stable
            // order.
            foreach (var file in SceneFiles(project).Where(f => !known.Contains(f)).OrderBy(f => f))
            {
                XDocument doc;
                try
                {
                    doc = XDocument.Parse(File.ReadAllText(file));
                }
                catch (Exception)
                {
                    continue; // still being written; read it next time
                }
                known.Add(file);
                count++;
                // Position elements are counted at any depth in the scene document.
                Console.WriteLine("{0}scene {1} stored by the service: {2} position(s)",
                    t, Path.GetFileName(file), doc.Descendants("Position").Count());
            }
            return count;
        }
    }
}
