/*
 * Checks a PMItemGenerator that copies a template item onto a moving belt each time the belt's
 * position passes another trigger distance, placing the products of the current scene relative to
 * a calibration frame. Build wires a turned conveyor with a work area, a camera and the generator,
 * and binds the conveyor's Position to the generator's ConveyorPosition; Run starts the simulator
 * and the belt. The tests then step in 125 ms steps and inspect the smart components in the belt
 * group, while Placed and Same rebuild an item's world pose and compare it with the expected pose
 * in the calibration frame.
 */
namespace PickMaster.Tests.Simulation
{
    using System.Linq;
    using ABB.Robotics.Math;
    using ABB.Robotics.RobotStudio.Stations;
    using PickMasterSimulation.Modeling;
    using Xunit;

    public class ItemGeneratorTests : Cell
    {
        const int Digits = 9;

        SmartComponent conveyor, generator;
        GraphicComponentGroup belt;
        /// <summary>
        /// World frame of the calibration point: the conveyor's global frame moved by
        /// CalibrationLocation (0.1, 0.2, 0); expected poses are built on it.
        /// </summary>
        Matrix4 calibration;

        /// <summary>
        /// A belt turned about z with a calibration frame along it, a camera on it, and a generator fed by the
        /// belt's position that copies a template item onto the belt, products relative to the
        /// calibration frame (the Offset the host writes). The belt runs 0.125 m per 125 ms step.
        /// </summary>
        void Build(string products, double triggerDistance)
        {
            var line = Add(Station, "PMLine");
            var template = Add(Station, "PMItem", "Box");
            var camera = Add(line, "PMPredefined", "Camera");
            conveyor = Add(line, "PMConveyor");
            // A turned, offset conveyor makes the frame that products are placed in matter for the
            // asserted poses.
            conveyor.Transform.Matrix = new Matrix4(new Vector3(1, 2, 0.5), new Vector3(0, 0, System.Math.PI / 2));
            Set(conveyor, "CalibrationLocation", new Vector3(0.1, 0.2, 0));
            Set(conveyor, "Speed", 1.0);
            // Acc 1000 reaches Speed 1.0 in the first step, so the belt then advances 0.125 m per
            // 125 ms step.
            Set(conveyor, "Acc", 1000.0);
            Set(Add(conveyor, "PMConveyorWorkArea"), "PositionSource", "Camera");
            // The belt's moving group: generated items land in it and ride with it.
            belt = (GraphicComponentGroup)conveyor.Children.Single(c => c.Name == "MotionContainer");
            calibration = conveyor.Transform.GlobalMatrix * new Matrix4(new Vector3(0.1, 0.2, 0));

            generator = Add(line, "PMItemGenerator");
            Set(generator, "PositionSource", camera);
            Set(generator, "ItemSource", template);
            Set(generator, "ItemContainer", belt);
            Set(generator, "TriggerDistance", triggerDistance);
            // Product coordinates are given relative to this frame, passed as the text of the
            // matrix.
            Set(generator, "Offset", calibration.ToString());
            Set(generator, "ProductInfos", products);
            // The generator learns how far the belt has gone only through this binding.
            line.Bindings.Add(new PropertyBinding(conveyor, "Position", generator, "ConveyorPosition"));
        }

        void Run()
        {
            Simulator.Start(Station);
            Signal(conveyor, "CnvStartStopIn", 1);
        }

        SmartComponent[] Items()
        {
            // Only smart components directly in the belt group count as items.
            return belt.GraphicComponents.OfType<SmartComponent>().ToArray();
        }

        /// <summary>Where the item was put: the belt has moved on by one step since the conveyor reported its position.</summary>
        Matrix4 Placed(SmartComponent item)
        {
            // Rebuilds the world pose from the conveyor frame, a shift along x by the reported
            // Position and the item's local transform.
            return conveyor.Transform.GlobalMatrix * new Matrix4(new Vector3((double)Get(conveyor, "Position"), 0, 0)) * item.Transform.Matrix;
        }

        static void Same(Matrix4 expected, Matrix4 actual)
        {
            // Pairs expected and actual translation, then expected and actual XYZ Euler angles,
            // and compares each coordinate to Digits places.
            foreach (var pair in new[] { expected.Translation, expected.EulerXYZ }.Zip(new[] { actual.Translation, actual.EulerXYZ }, (e, a) => new[] { e, a }))
            {
                Assert.Equal(pair[0].x, pair[1].x, Digits);
                Assert.Equal(pair[0].y, pair[1].y, Digits);
                Assert.Equal(pair[0].z, pair[1].z, Digits);
            }
        }

        [Fact]
        public void EachTriggerDistanceMakesTheNextSceneAtTheCalibratedPlaces()
        {
            // Scenes: {B, A} at once; the upstream C (x -0.3) two trigger distances later, at x 0.2.
            Build("1 True 0.1 0.05 0.01 0 0 0.5;2 False 0.2 -0.05 0.01 0 0 0;3 True -0.3 0 0 0 0 1;", 0.25);
            Run();

            // Positions after the steps are 0, 0.125 and 0.25, so the first trigger at 0.25 is
            // reached only by the third step.
            Steps(2, 125);
            Assert.Empty(Items());
            Simulator.Step(125);
            Assert.Equal(0.25, (double)Get(conveyor, "Position"), Digits);
            var first = Items();
            Assert.Equal(2, first.Length);
            // The product at x 0.2 comes first: first[0] is the one with Accepted False, first[1]
            // the one turned 0.5 about z.
            Same(calibration * new Matrix4(new Vector3(0.2, -0.05, 0.01), new Vector3()), Placed(first[0]));
            Same(calibration * new Matrix4(new Vector3(0.1, 0.05, 0.01), new Vector3(0, 0, 0.5)), Placed(first[1]));
            Assert.Equal(new object[] { false, true }, first.Select(i => Get(i, "Accepted")));
            // Copies keep the template's name.
            Assert.Equal(new[] { "Box", "Box" }, first.Select(i => i.Name));

            Steps(2, 125);
            Assert.Equal(2, Items().Length);
            // At 0.5 the second trigger makes nothing; at 0.75 the third makes C, at -0.3 + 2 x
            // 0.25 = 0.2.
            Steps(2, 125);
            Assert.Equal(3, Items().Length);
            Same(calibration * new Matrix4(new Vector3(0.2, 0, 0), new Vector3(0, 0, 1)), Placed(Items()[2]));

            // All scenes made, no Repeat: nothing more.
            Steps(8, 125);
            Assert.Equal(3, Items().Length);
        }

        [Fact]
        public void RepeatCyclesTheScenesEmptyOnesIncluded()
        {
            // With trigger 0.25 the scenes are {x 0}, an empty one and {x -0.3}, cycled by Repeat.
            Build("1 True 0 0 0 0 0 0;1 True -0.3 0 0 0 0 0;", 0.25);
            Set(generator, "Repeat", true);
            Run();

            // The Select is lazy: Assert.Equal runs the steps as it enumerates, each element 250
            // ms further on.
            var counts = Enumerable.Range(0, 8).Select(i => { Steps(2, 125); return Items().Length; });
            // Positions 0.125, 0.375 up to 1.875 pass triggers 0.25 to 1.75, and the items per
            // trigger go 1, 0, 1, 1, 0, 1, 1: the three-scene cycle repeated.
            Assert.Equal(new[] { 0, 1, 1, 2, 3, 3, 4, 5 }, counts);
        }

        [Fact]
        public void MalformedProductStringIsLoggedAndTheProductsBeforeItAreKept()
        {
            // The second product's 'yes' is no boolean, so reading stops there: the first product
            // is kept and the third is lost.
            Build("1 True 0.1 0 0 0 0 0;1 yes 0.1 0 0 0 0 0;1 True 0.2 0 0 0 0 0;", 0.25);
            var log = Log(Run);
            Assert.Contains("Error [Pickmaster Simulation] Wrong format of product string for 'PMItemGenerator'!", log);

            Steps(10, 125);
            // Without Repeat the one product kept gives a single item over ten steps.
            Assert.Single(Items());
        }

        [Fact]
        public void ItemsMadeBetweenStepsAreShiftedByTheTravelPastTheTriggerAndTheRestCarriesOver()
        {
            // Trigger 0.3 with 0.125 m steps: made at 0.375 and 0.625, yet 0.3 apart on the belt.
            Build("1 True 0.1 0 0 0 0 0;", 0.3);
            Set(generator, "Repeat", true);
            Run();

            Steps(4, 125);
            // Made at 0.375, 0.075 past the trigger at 0.3, so the item sits 0.075 further along
            // than its 0.1.
            Same(calibration * new Matrix4(new Vector3(0.1 + 0.075, 0, 0)), Placed(Items().Single()));
            // The next trigger is 0.6, not 0.375 + 0.3, and it is passed at 0.625 in the sixth
            // step.
            Steps(2, 125);
            var items = Items();
            Assert.Equal(2, items.Length);
            var gap = items[0].Transform.GlobalMatrix.Translation - items[1].Transform.GlobalMatrix.Translation;
            // The world distance between the two items equals the trigger distance.
            Assert.Equal(0.3, gap.Length(), Digits);
        }

        [Fact]
        public void DeviationsShiftAndTurnTheItemAndTheRejectionRatioOverridesTheProduct()
        {
            // Stabilities of 0 always deviate; equal bounds give exactly that deviation (mm, degrees).
            Build("1 True 0.1 0 0 0 0 0.2;", 0.25);
            Set(generator, "PositionStability", 0);
            // Bounds are in mm and degrees: 5 mm and -3 mm become 0.005 and -0.003, and 90 degrees
            // adds pi/2 to the product's 0.2 turn.
            Set(generator, "XPosDevMin", 5);
            Set(generator, "XPosDevMax", 5);
            Set(generator, "YPosDevMin", -3);
            Set(generator, "YPosDevMax", -3);
            Set(generator, "OrientationStability", 0);
            Set(generator, "ZOriDevMin", 90);
            Set(generator, "ZOriDevMax", 90);
            // A ratio of 100 rejects the item, turning the product's True into Accepted false.
            Set(generator, "RejectionRatio", 100);
            Run();

            // Position 0.25 after three steps: the first trigger.
            Steps(3, 125);
            var item = Items().Single();
            Same(calibration * new Matrix4(new Vector3(0.105, -0.003, 0), new Vector3(0, 0, 0.2 + System.Math.PI / 2)), Placed(item));
            Assert.Equal(false, Get(item, "Accepted"));
        }

        [Fact]
        public void WithStabilityZeroNoItemIsMadeAndTheProductsAreDropped()
        {
            Build("1 True 0.1 0 0 0 0 0;", 0.25);
            // With Stability 0 the triggers passed at 0.25 and 0.5 make no items.
            Set(generator, "Stability", 0);
            Set(generator, "Repeat", true);
            Run();
            Steps(6, 125);
            Assert.Empty(Items());

            // Made stable again, each trigger gives one item: nothing dropped was kept back.
            Set(generator, "Stability", 100);
            // Two more steps reach 0.875, passing only the trigger at 0.75.
            Steps(2, 125);
            Assert.Single(Items());
        }
    }
}
