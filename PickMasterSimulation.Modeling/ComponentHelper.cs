#define PM_LOGMESSAGES
#define PM_LOGBINDINGMESSAGES
#define PM_LOGCONNECTIONMESSAGES

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using ABB.Robotics.Math;
using PickMasterSimulation.Modeling.RIS2;

namespace PickMasterSimulation.Modeling
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public static class ComponentHelper
    {
        /// <summary>
        /// Stripped from the first part of CodeBehindLocation by GetTypeName, so a component whose
        /// code-behind class is PickMasterSimulation.Modeling.PMConveyor reports the type name
        /// PMConveyor.
        /// </summary>
        internal const string CodeBehindPrefix = "PickMasterSimulation.Modeling.";
        /// <summary>
        /// Counterpart of CodeBehindPrefix, used by GetBuiltInTypeName; FindSmartComponentByType
        /// accepts a match under either prefix.
        /// </summary>
        internal const string CodeBehindPrefixBuiltIn = "RobotStudio.Services.Modeling.BuiltIn.";
        public const string LibraryExtension = ".rslib";
        #region Methods for RobotStudio Ribbon

        /// <summary>
        /// Searches the whole station tree, not only its top level, for components of type
        /// PMConveyor; an empty array means none were found.
        /// </summary>
        public static SmartComponent[] GetConveyors(Station station)
        {
            return FindSmartComponentByType(station, "PMConveyor");
        }

        /// <summary>
        /// A selection that is not a smart component casts to null, and GetTypeName(null) gives an
        /// empty string, so the result is null unless the selected component's type name equals
        /// requestedType.
        /// </summary>
        public static SmartComponent GetSelection(string requestedType)
        {
            var curCompo = Selection.SelectedObjects.SingleSelectedObject as SmartComponent;
            return GetTypeName(curCompo) != requestedType ? null : curCompo;
        }
        #endregion
        #region Helper methods
        /// <summary>
        /// Determines the name of the type of the <paramref name="sc"/> based on the CodeBehindLocation property.
        /// If a smart component contains the same type twice in the namespace, the second type will be invalid.
        /// </summary>
        /// <param name="sc">The smart component to check.</param>
        /// <returns>The type name of the specific smart component or an empty string if the <paramref name="sc"/> is no valid smart component.</returns>
        public static string GetTypeName(SmartComponent sc)
        {
            // A null component has no type, which lets callers pass the result of an as-cast
            // straight in, as FindSmartComponentByType and FindClosestItemPick do.
            if (sc == null)
                return string.Empty;

            // Only exactly two non-empty comma-separated parts count as a valid location; a
            // location split into three or more parts gives an empty string.
            string[] s = sc.CodeBehindLocation.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (s.Length != 2)
                return string.Empty;

            // Replace drops every occurrence of the prefix, not only a leading one; for
            // "PickMasterSimulation.Modeling.PMItem, Lib" the result is "PMItem".
            return s[0].Replace(CodeBehindPrefix, string.Empty);
        }
        /// <summary>
        /// Same parsing as GetTypeName but strips CodeBehindPrefixBuiltIn; a modeling component
        /// keeps its full class name here and so does not match short type names such as "PMItem".
        /// </summary>
        public static string GetBuiltInTypeName(SmartComponent sc)
        {
            if (sc == null)
                return string.Empty;

            string[] s = sc.CodeBehindLocation.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (s.Length != 2)
                return string.Empty;

            return s[0].Replace(CodeBehindPrefixBuiltIn, string.Empty);
        }

        /// <summary>
        /// Forwards a null category, which the three-argument overload replaces with "Picking
        /// Simulation". This overload is not conditional itself, but the call it makes is compiled
        /// only while PM_LOGMESSAGES is defined in this file.
        /// </summary>
        internal static void LogMessage(ProjectObject projObject, string message)
        {
            LogMessage(projObject, message, null);
        }

        /// <summary>
        /// The compiler removes calls to this method, including the evaluation of their arguments,
        /// unless PM_LOGMESSAGES is defined where the call is made.
        /// </summary>
        [Conditional("PM_LOGMESSAGES")]
        internal static void LogMessage(ProjectObject projObject, string message, string category)
        {
            // Each entry is prefixed with the object's display name; a null or empty category
            // falls back to the default category.
            Logger.AddMessage(new LogMessage(string.Format("{0}: {1}", projObject.DisplayName, message),
                                             string.IsNullOrEmpty(category) ? "Picking Simulation" : category));
        }
        /// <summary>
        /// Compiled in only where PM_LOGIOCHANGEMESSAGES is defined at the call site; the defines
        /// at the top of this file do not include it.
        /// </summary>
        [Conditional("PM_LOGIOCHANGEMESSAGES")]
        internal static void LogMessageIOChanged(SmartComponent sc, IOSignal changedSignal)
        {
            LogMessage(sc, string.Format("I/O: {0}, Value: {1}", changedSignal.Name, changedSignal.Value));
        }
        /// <summary>
        /// Same rule with PM_LOGDEBUGMESSAGES, which the defines at the top also leave out; the
        /// messages go to the "Picking Debug" category.
        /// </summary>
        [Conditional("PM_LOGDEBUGMESSAGES")]
        internal static void DebugLogMessage(ProjectObject projObject, string message)
        {
            LogMessage(projObject, message, "Picking Debug");
        }

        /// <summary>
        /// Picks the work area nearest to objectTestPosition, then the item in it. It returns that
        /// item with the offset the tool should use: the item's grip frame when picking, or a
        /// pattern slot pose when placing. An ItemPositionInfo with no item set means nothing
        /// qualified.
        /// </summary>
        internal static ItemPositionInfo FindClosestItemIndexedWA(
            SmartComponent scTool, Matrix4 objectTestPosition, SmartComponent scItemToPlace,
            SmartComponent[] waArray, PMWorkAreaBase.WorkAreaType waType)
        {
            SmartComponent closestWA = null;
            // -1 marks that no work area has been accepted yet; every real distance is zero or
            // more.
            double closestWADist = -1;

            foreach (var curWA in waArray)
            {
                var point = new Vector3();
                Part body = null;

                    if (waType == PMWorkAreaBase.WorkAreaType.Pick)
                    {
                        // A negative result from PointDistance is treated as no distance
                        // available, so that work area is skipped.
                        var d = CollisionDetector.PointDistance(objectTestPosition.Translation, curWA, ref point, ref body);

                        if (d >= 0 && (closestWADist < 0 || d < closestWADist))
                        {
                            closestWA = curWA;
                            closestWADist = d;
                        }
                    }
                    else
                    {
                        // For placing, the work area is treated as a box with half its bounds as
                        // extents. The box centre is the work-area origin shifted back by half the
                        // bounds in x and y, so in x and y the box spans from origin minus the
                        // full bounds up to the origin, and in z half the bounds above and below.
                        var curWABounds = PMIndexedWorkAreaGroup.GetBounds(curWA);
                        curWABounds = new Vector3(curWABounds.x / 2, curWABounds.y / 2, curWABounds.z / 2);
                        var vecPos = curWA.Transform.GlobalMatrix.Translation + new Vector3(-curWABounds.x, -curWABounds.y, 0);
                        var vecDistance = objectTestPosition.Translation - vecPos;
                        

                        // Worked case: bounds (0.4, 0.6, 0.2) give half extents (0.2, 0.3, 0.1).
                        // With the origin at (1, 1, 0) the centre is (0.8, 0.7, 0), and the point
                        // (0.9, 0.8, 0.05) lies inside at distance 0.15 from the centre. Points
                        // outside the box are ignored even when no other work area qualifies.
                        if (Math.Abs(vecDistance.x) <= curWABounds.x && Math.Abs(vecDistance.y) <= curWABounds.y && Math.Abs(vecDistance.z) <= curWABounds.z)
                        {
                            var d = vecDistance.Length();

                            if (closestWADist < 0 || d < closestWADist)
                            {
                                closestWA = curWA;
                                closestWADist = d;
                            }
                        }
                    }
                
            }

            // If no WA is close, check if the EndEffector is close to a tray
            if (closestWA == null && waType == PMWorkAreaBase.WorkAreaType.Pick)
            {
                // When picking and no work area qualified, the tool's parent component is searched
                // instead, so items that are direct children of that parent can still be found.
                closestWA = (SmartComponent)scTool.Parent;
            }

            if (closestWA == null)
                return new ItemPositionInfo();

            SmartComponent closestItem = null;
            if (waType == PMWorkAreaBase.WorkAreaType.Pick)
            {
                // The pick and place limits are read from the tool and cap how far the test point
                // may be from an item for that item to count.
                var limit = PMPickPlaceTool.GetPickLimit(scTool);
                closestItem = ComponentHelper.FindClosestItemPick(closestWA, objectTestPosition, limit, false);
            }
            else
            {
                var limit = PMPickPlaceTool.GetPlaceLimit(scTool);
                // FindClosestItemIndexedPlace measures containers without marking any slot;
                // marking happens when the offset is computed below.
                closestItem = ComponentHelper.FindClosestItemIndexedPlace(closestWA, objectTestPosition, scItemToPlace, limit);
            }
            if (closestItem == null)
                return new ItemPositionInfo();

            var pos = new ItemPositionInfo();
            pos.Item = closestItem;
            if (waType == PMWorkAreaBase.WorkAreaType.Pick)
                pos.OffsetPosition = new Matrix4(PMItemBase.GetGripLocation(closestItem), PMItemBase.GetGripOrientation(closestItem));
            else
            {
                var limit = PMPickPlaceTool.GetPlaceLimit(scTool);
                var distance = 0.0;
                // The slot search runs again here with markAsPlaced true, so a container slot
                // chosen at this point is recorded in the container's placed list and is skipped
                // by later searches. The returned location and orientation are in the found item's
                // frame.
                var rowColumn =
                    FindClosestPatternPosition(scItemToPlace, closestItem, limit, true, out distance);
                pos.OffsetPosition = new Matrix4(rowColumn.Location, rowColumn.Orientation);
            }
            return pos;

        }

        /// <summary>
        /// Conveyor counterpart of FindClosestItemIndexedWA: chooses the nearest conveyor, then an
        /// item on it. For placing with no item in reach, it can return the conveyor itself as the
        /// item when the test point is close enough in height over the conveyor's footprint.
        /// </summary>
        internal static ItemPositionInfo FindClosestItemConveyor(
            SmartComponent scTool,
            Matrix4 objectTestPosition,
            SmartComponent scItemToPlace,
            SmartComponent[] conveyorArray,
            PMWorkAreaBase.WorkAreaType waType)
        {
            SmartComponent scClosestConveyor = null;
            double dClosestConveyorDistance = -1;
            // Distance of the test point from the conveyor frame's z = 0 plane, kept only while
            // the point lies over the chosen conveyor's footprint; -1 means it does not.
            var closestConveyorEndDistance = -1.0;

            foreach (var curConveyor in conveyorArray)
            {
                var point = new Vector3();
                Part body = null;
                var d = CollisionDetector.PointDistance(objectTestPosition.Translation, curConveyor, ref point, ref body);
                // Set when this conveyor has just become the nearest one by point distance, so the
                // footprint test below knows whether it may update the end distance.
                var outsideBounds = false;

                if (d >= 0)
                {
                    if (dClosestConveyorDistance < 0 || d < dClosestConveyorDistance)
                    {
                        scClosestConveyor = curConveyor;
                        dClosestConveyorDistance = d;
                        outsideBounds = true;
                    }
                    // The test point expressed in the conveyor's own frame. The footprint is x
                    // from 0 to Length and y within half of Width on either side, both read from
                    // the conveyor's properties.
                    var relPlacePositionToBounds = curConveyor.Transform.GlobalMatrix.Inverse() * objectTestPosition;
                    if (relPlacePositionToBounds.Translation.x <= (double)curConveyor.Properties["Length"].Value &&
                        relPlacePositionToBounds.Translation.x >= 0
                        && relPlacePositionToBounds.Translation.y <= (double)curConveyor.Properties["Width"].Value / 2
                        && relPlacePositionToBounds.Translation.y >= -(double)curConveyor.Properties["Width"].Value / 2)
                    {
                        // Inside the footprint the height |z| becomes this conveyor's distance and
                        // can undercut the point distance of the conveyor chosen so far, switching
                        // the choice. Example: a point distance of 0.2 with |z| = 0.05 makes 0.05
                        // the new best that later conveyors must beat.
                        var distToBound = Math.Abs(relPlacePositionToBounds.Translation.z);
                        if (distToBound < dClosestConveyorDistance)
                        {
                            scClosestConveyor = curConveyor;
                            dClosestConveyorDistance = distToBound;
                            closestConveyorEndDistance = distToBound;
                        }
                        else if (outsideBounds)
                        {
                            closestConveyorEndDistance = distToBound;
                        }
                    }
                    else if (outsideBounds)
                    {
                        // The newly chosen conveyor is not under the point, so an end distance
                        // left over from an earlier conveyor must not carry over.
                        closestConveyorEndDistance = -1.0;
                    }
                }
            }

            if (scClosestConveyor == null)
                return new ItemPositionInfo();

            SmartComponent scClosestItem = null;
            // Place requests measure items and containers on the conveyor; pick requests go
            // through FindClosestItemPick with isConveyor true, so its motion container is
            // searched.
            if (waType == PMWorkAreaBase.WorkAreaType.Place)
            {
                var limit = PMPickPlaceTool.GetPlaceLimit(scTool);
                scClosestItem = ComponentHelper.FindClosestItemConveyorPlace(scClosestConveyor, objectTestPosition, scItemToPlace, limit);
            }
            else
            {
                var limit = PMPickPlaceTool.GetPickLimit(scTool);
                scClosestItem = ComponentHelper.FindClosestItemPick(scClosestConveyor, objectTestPosition, limit, true);
            }

            if (scClosestItem == null)
            {
                var itemPositionInfo = new ItemPositionInfo();
                // For placing with no item in reach, a test point within 0.300 of the conveyor's z
                // plane over its footprint returns the conveyor as the item with a default offset.
                // For example, |z| = 0.25 qualifies; 0.35, or a point off the footprint, does not.
                if (waType == PMWorkAreaBase.WorkAreaType.Place &&
                    closestConveyorEndDistance >= 0 && closestConveyorEndDistance <= 0.300)
                    itemPositionInfo.Item = scClosestConveyor;
                return itemPositionInfo;
            }

            var pos = new ItemPositionInfo();
            pos.Item = scClosestItem;
            if (waType == PMWorkAreaBase.WorkAreaType.Pick)
                pos.OffsetPosition = new Matrix4(PMItemBase.GetGripLocation(scClosestItem), PMItemBase.GetGripOrientation(scClosestItem));
            else
            {
                // As in the work-area case, the slot search runs with markAsPlaced true, so
                // choosing a container slot records it as placed.
                var limit = PMPickPlaceTool.GetPlaceLimit(scTool);
                var distance = 0.0;
                var rowColumn =
                    FindClosestPatternPosition(scItemToPlace, scClosestItem, limit, true, out distance);
                pos.OffsetPosition = new Matrix4(rowColumn.Location, rowColumn.Orientation);
            }
            return pos;
        }

        /// <summary>
        /// Looks among the smart components under the vision component's parent for a PMConveyor
        /// whose work areas name this vision component, by Name, as their position source. Returns
        /// the first such conveyor, or null.
        /// </summary>
        internal static SmartComponent FindConveyor(SmartComponent scVision)
        {
            return FindSmartComponentByType((SmartComponent)scVision.Parent, "PMConveyor")
                .SelectMany(c => PMConveyor.GetWorkAreas(c), (c, w) => new { c, w })
                .Where(a => PMWorkAreaBase.GetPositionSource(a.w) == scVision.Name).Select(a => a.c)
                .FirstOrDefault();
        }

        /// <summary>
        /// Same lookup for a PMIndexedWorkArea whose own position source is this component's Name;
        /// null when none matches.
        /// </summary>
        internal static SmartComponent FindWorkArea(SmartComponent scPositionSource)
        {
            return FindSmartComponentByType((SmartComponent)scPositionSource.Parent, "PMIndexedWorkArea")
                .Where(c => PMWorkAreaBase.GetPositionSource(c) == scPositionSource.Name).FirstOrDefault();
        }

        /// <summary>
        /// Breadth-first walk of the graphic component tree under gcGroup. A component whose type
        /// name matches under either prefix is collected and not descended into, so matches nested
        /// inside a match are not returned; non-matching groups are queued and searched.
        /// </summary>
        internal static SmartComponent[] FindSmartComponentByType(IHasGraphicComponents gcGroup, string scType)
        {
            // A null group yields an empty array rather than null, so callers can chain LINQ on
            // the result.
            if (gcGroup == null)
                return new SmartComponent[0];

            var alComponents = new List<SmartComponent>();

            // Each queued collection is one level of the tree, and dequeuing in order makes the
            // search breadth-first, so shallower matches come first in the result.
            var curParents = new Queue<GraphicComponentCollection>();
            curParents.Enqueue(gcGroup.GraphicComponents);

            while (curParents.Count() > 0)
            {
                foreach (var gc in curParents.Dequeue())
                {
                    if (GetTypeName(gc as SmartComponent) == scType)
                        alComponents.Add((SmartComponent)gc);
                    else if (GetBuiltInTypeName(gc as SmartComponent) == scType)
                        alComponents.Add((SmartComponent)gc);
                    else if (gc is IHasGraphicComponents)
                        curParents.Enqueue(((IHasGraphicComponents)gc).GraphicComponents);
                }
            }

            return alComponents.ToArray();
        }

        /// <summary>
        /// Returns the calibration frame in world coordinates for a position source. A conveyor
        /// linked to the source takes priority: its world matrix times the calibration location and
        /// orientation set on the conveyor. Otherwise a linked indexed work area's world matrix is
        /// the frame; with neither, a frame with zero translation and quaternion (1, 0, 0, 0) is
        /// returned.
        /// </summary>
        internal static Matrix4 GetWorkAreaGroupCalibrationFrame(SmartComponent scPositionSource)
        {
            var scConveyor = FindConveyor(scPositionSource);
            if (scConveyor != null)
                return
                    scConveyor.Transform.GlobalMatrix *
                    new Matrix4(PMWorkAreaGroupBase.GetCalibrationLocation(scConveyor),
                                  PMWorkAreaGroupBase.GetCalibrationOrientation(scConveyor));

            var scWorkArea = FindWorkArea(scPositionSource);

            if (scWorkArea != null)
            {
                return scWorkArea.Transform.GlobalMatrix;
            }

            return new Matrix4(new Vector3(0, 0, 0), new Quaternion(1, 0, 0, 0));
        }

        /// <summary>
        /// Writes an error-level entry in the category "Pickmaster Simulation". The format string
        /// must have exactly one placeholder, {0}, for parameter. Unlike LogMessage, this method is
        /// not conditional.
        /// </summary>
        internal static void LogError(string oneParamFormatString, string parameter)
        {
            Logger.AddMessage(
                    new LogMessage(
                        string.Format(oneParamFormatString, parameter), "Pickmaster Simulation", LogMessageSeverity.Error));
        }

        /// <summary>
        /// Removes every PMItem and PMContainer that is a direct child of the indexed work area;
        /// nested items are not searched.
        /// </summary>
        internal static void DeleteIndexedItems(SmartComponent scIndexedWorkArea)
        {
            // The matches are copied into a list first, so the removals below do not change the
            // collection being enumerated.
            var delItems = new List<SmartComponent>(from i in scIndexedWorkArea.GraphicComponents.OfType<SmartComponent>()
                    where GetTypeName(i) == "PMItem" || GetTypeName(i) == "PMContainer"
                    select i);
            foreach (var delItem in delItems)
            {
                var gcHasCollection = delItem.Parent as IHasGraphicComponents;
                if (gcHasCollection == null)
                    continue;
                // While the simulator is recording, the item is only detached from its parent and
                // Delete is skipped; otherwise it is also deleted.
                gcHasCollection.GraphicComponents.Remove(delItem);

                if (!Simulator.RecordingEnabled)
                {
                    delItem.Delete();
                }
            }
        }

        /// <summary>
        /// Removes PMItem and PMContainer components from the conveyor's motion container when they
        /// lie past the exit handler along the conveyor's calibrated x axis.
        /// </summary>
        internal static void DeleteConveyorItems(SmartComponent scExitHandler, SmartComponent scConveyor)
        {
            var delItems =
                new List<SmartComponent>(
                    from i in PMConveyor.GetMotionContainer(scConveyor).GraphicComponents.OfType<SmartComponent>()
                    where GetTypeName(i) == "PMItem" || GetTypeName(i) == "PMContainer"
                    select i);
            // relCalibFrame maps world poses into the conveyor's calibration frame: first the
            // inverse of the conveyor's world matrix, then the inverse of the calibration offset.
            // Items and the exit handler are compared in that frame.
            var relCalibFrame = new Matrix4(PMWorkAreaGroupBase.GetCalibrationLocation(scConveyor),
                    PMWorkAreaGroupBase.GetCalibrationOrientation(scConveyor)).Inverse()
                    * scConveyor.Transform.GlobalMatrix.Inverse();
            var relExitHandlerPos = relCalibFrame * scExitHandler.Transform.GlobalMatrix;

            foreach (var delItem in delItems)
            {
                var relItemPos = relCalibFrame * delItem.Transform.GlobalMatrix;
                // Only the x coordinate counts. With the exit handler at x = 2.0, an item at 2.1
                // is removed and one at 1.9 stays, whatever their y and z.
                if (relItemPos.t.x > relExitHandlerPos.t.x)
                {
                    var gcHasCollection = delItem.Parent as IHasGraphicComponents;
                    if (gcHasCollection == null)
                        continue;
                    gcHasCollection.GraphicComponents.Remove(delItem);

                    if (!Simulator.RecordingEnabled)
                    {
                        delItem.Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the PMItem and PMContainer components the vision component currently reports. A
        /// linked conveyor is checked first, so if both a conveyor and an indexed work area use
        /// this source, the conveyor wins.
        /// </summary>
        internal static SmartComponent[] RegisterVisionItems(SmartComponent scVision)
        {
            var scConveyor = FindConveyor(scVision);
            if (scConveyor != null)
                return RegisterVisionItemsConveyor(scVision, scConveyor);

            var scWAReportingSource = FindWorkArea(scVision);
            if (scWAReportingSource != null)
            {
                return RegisterVisionItemsIndexedWA(scVision, scWAReportingSource);
            }
            return new SmartComponent[0];
        }

        /// <summary>
        /// Builds one ItemPosition per item in the calibration frame of the position source. It
        /// sends them, with the source's id and the project of the first enabled job on the line,
        /// to PMHelper.SendScene. As a side effect, rejected items have their RejectSymbol made
        /// visible.
        /// </summary>
        internal static async Task SendScene(SmartComponent scPosSource, SmartComponent[] items)
        {
            // Only the first job whose PMJob.GetEnabled is true is used; its item generators and
            // project feed the rest of the method.
            var scJob =
                PMLine.GetJobs((SmartComponent)scPosSource.Parent).Where(j => PMJob.GetEnabled(j)).FirstOrDefault();

            // Calculate target positions relative to calibration frame
            var calibFrameMatrix = GetWorkAreaGroupCalibrationFrame(scPosSource);
            // Stays identity for conveyor sources. For an indexed work area it becomes the item
            // generator's offset relative to the calibration frame, and its inverse is applied to
            // every item pose below.
            var itemGeneratorRelativeMatrix = Matrix4.Identity;
            if (FindWorkArea(scPosSource) != null)
            {
                var scItemGenerator = PMJob.GetItemGenerators(scJob).Where(i => PMItemGenerator.GetPositionSource(i) == scPosSource).FirstOrDefault();
                // This uses the calibration frame before InvertRigid changes it on the next step;
                // swapping the two would give a different matrix.
                itemGeneratorRelativeMatrix = calibFrameMatrix.Inverse().Multiply(PMItemGenerator.GetOffset(scItemGenerator));
            }
            // From here calibFrameMatrix maps world poses into the calibration frame, which the
            // loop needs for relative item positions.
            calibFrameMatrix.InvertRigid();
            var pickPos = new List<ItemPosition>();
            foreach (var curItem in items)
            {

                var itemTarget = curItem.Transform.GlobalMatrix;
                itemTarget = itemGeneratorRelativeMatrix.Inverse().Multiply(itemTarget);
                // PMItemBase.GetId must return a GUID string; the Guid constructor throws
                // otherwise, which ends the whole send.
                var p = new ItemPosition(new Guid(PMItemBase.GetId(curItem)));
                // Order of transforms: the item's world pose, then the inverse generator offset,
                // then the inverse calibration frame. Location is the translation of the result.
                var relative = calibFrameMatrix * itemTarget;
                p.Location = relative.Translation;
                // Items flagged to ignore orientation report a zero rotation; the others report
                // the ZYX Euler angles of the relative pose.
                if (PMItemBase.IgnoreOrientation(curItem))
                {
                    p.Rotation = new Vector3(0, 0, 0);
                }
                else
                    p.Rotation = relative.EulerZYX;
                if (PMItemBase.Accepted(curItem))
                    p.Level = (int)SimPositionLevel.SimPosAccepted;
                else
                {
                    // Rejected items get their RejectSymbol shown. Two places are searched:
                    // components named RejectSymbol inside each direct group of the item, and
                    // inside each group of any direct PMItem child. Deeper nesting is not
                    // searched.
                    p.Level = (int)SimPositionLevel.SimPosRejected;
                    foreach (var groupRootObject in curItem.GraphicComponents)
                    {
                        if (groupRootObject is GraphicComponentGroup)
                        {
                            var rootGroup = groupRootObject as GraphicComponentGroup;
                            if (rootGroup != null)
                                foreach (var graphicComponent in rootGroup.GraphicComponents)
                                {
                                    if (!(graphicComponent is GraphicComponent))
                                        continue;

                                    var gComp = graphicComponent as GraphicComponent;
                                    if (gComp != null)
                                        if (gComp.Name == "RejectSymbol")
                                            gComp.Visible = true;
                                }
                        }
                        else if (groupRootObject is SmartComponent && GetTypeName(groupRootObject as SmartComponent) == "PMItem")
                        {
                            var subComp = groupRootObject as SmartComponent;
                            if (subComp != null)
                                foreach (var subCompObj in subComp.GraphicComponents)
                                {
                                    if (!(subCompObj is GraphicComponentGroup))
                                        continue;
                                    var subCompGroupRoot = subCompObj as GraphicComponentGroup;
                                    if (subCompGroupRoot != null)
                                        foreach (var graphicComponent in subCompGroupRoot.GraphicComponents)
                                        {
                                            if (!(graphicComponent is GraphicComponent))
                                                continue;

                                            var gComp = graphicComponent as GraphicComponent;
                                            if (gComp != null)
                                                if (gComp.Name == "RejectSymbol")
                                                    gComp.Visible = true;
                                        }
                                }
                        }
                    }
                }
                pickPos.Add(p);
            }
            // The send is awaited, so callers that await SendScene resume only after
            // PMHelper.SendScene completes.
            await PMHelper.SendScene(
                    pickPos.ToArray(),
                    new Guid(PMPositionSourceBase.GetId(scPosSource)), PMJob.GetProject(scJob));
        }

        /// <summary>
        /// Connects the tool to the work areas of its robot system. It finds the robot the tool is
        /// attached to and reads that controller's SystemId. It then adds to the tool's state cache
        /// every conveyor work area and indexed work area of the same line whose SystemId matches.
        /// </summary>
        internal static void SetupPickPlaceLogic(SmartComponent scTool)
        {
            // The tool must sit directly under a smart component line, and that line directly
            // under the station. A parent that is not a smart component is logged; a line whose
            // parent is not the station returns without a message.
            var line = scTool.Parent as SmartComponent;
            if (line == null)
            {
                LogError("PickPlaceTool '{0}' is not part of a Line", scTool.DisplayName);
                return;
            }
            var station = line.Parent as Station;
            if (station == null)
                return;
            // The station's attachment list links the tool to what it is mounted on; a tool with
            // no attachment is logged and skipped.
            var att = station.Attachments.FirstOrDefault(a => a.AttachmentChild == scTool);
            if (att == null)
            {
                LogError("There is no attachment for PickPlaceTool '{0}'", scTool.DisplayName);
                return;
            }
            string systemID = string.Empty;
            if (att != null)
                for (var par = att.AttachmentParent; par != null; par = par.Parent)
                {
                    if (par is Mechanism)
                    {
                        var mechanism = ((Mechanism)par);
                        var controller = mechanism.Task == null ? null : mechanism.Task.Parent as RsIrc5Controller;
                        if (controller == null)
                        {
                            LogError("Couldn't setup PickPlaceTool '{0}'. Controller not found",
                                     scTool.DisplayName);
                            return;
                        }

                        systemID = controller.SystemId;
                        break;
                    }
                }

            // No system found means nothing is registered, and no message is logged for that case.
            if (string.IsNullOrEmpty(systemID))
                return;

            // Setup state change delegates of all conveyors or WorkAreas that belong to the same system as the claw
            foreach (var conveyor in PMLine.GetConveyors(line))
            {
                // Conveyor work areas and indexed work areas go into the cache through separate
                // methods; work areas of other systems are left out.
                foreach (var w in
                        PMConveyor.GetWorkAreas(conveyor).Where(w => PMWorkAreaBase.GetSystemId(w) == systemID))
                    PMPickPlaceTool.AddWorkAreaConveyorToStateCache(scTool, w);
            }

            foreach (var w in PMLine.GetIndexedWorkAreas(line).Where(w => PMWorkAreaBase.GetSystemId(w) == systemID))
                PMPickPlaceTool.AddWorkAreaIndexedToStateCache(scTool, w);
        }

        #endregion
        #region Private helper methods
        /// <summary>
        /// Returns the conveyor items that the vision window currently covers and that
        /// PMItemBase.Detect allows. Positions are compared in the conveyor's calibration frame,
        /// with the window given as offsets from the vision component's own position in that frame.
        /// </summary>
        private static SmartComponent[] RegisterVisionItemsConveyor(SmartComponent scVision, SmartComponent scConveyor)
        {
            var items = new List<SmartComponent>(from i in PMConveyor.GetMotionContainer(scConveyor).GraphicComponents.OfType<SmartComponent>()
                                                 where GetTypeName(i) == "PMItem" || GetTypeName(i) == "PMContainer"
                                                 select i);
            if (items.Count == 0)
                return new SmartComponent[0];

            // Calculate target positions relative to calibration frame
            var relCalibFrame = new Matrix4(PMWorkAreaGroupBase.GetCalibrationLocation(scConveyor),
                    PMWorkAreaGroupBase.GetCalibrationOrientation(scConveyor)).Inverse()
                    * scConveyor.Transform.GlobalMatrix.Inverse();
            var m4Vision = relCalibFrame * scVision.Transform.GlobalMatrix;
            // Example: a vision component at x = 1.0 in the calibration frame, with window start
            // -0.2 and end 0.3, accepts items with 0.8 < x < 1.3; both bounds are exclusive.
            var winStart = m4Vision.t.x + PMVision.GetWindowStart(scVision);
            var winEnd = m4Vision.t.x + PMVision.GetWindowEnd(scVision);
            var winLeft = m4Vision.t.y + PMVision.GetWindowLeft(scVision);
            var winRight = m4Vision.t.y + PMVision.GetWindowRight(scVision);

            var posList = new List<SmartComponent>();

            foreach (var curItem in items)
            {
                var itemTarget = relCalibFrame * curItem.Transform.GlobalMatrix;
                if (itemTarget.t.x < winEnd && itemTarget.t.x > winStart && PMItemBase.Detect(curItem))
                {
                    // The y limits between winLeft and winRight apply only when LimitVisionWidth
                    // is set; otherwise any y inside the x window passes.
                    if (PMVision.LimitVisionWidth(scVision))
                    {
                        if (itemTarget.t.y < winRight && itemTarget.t.y > winLeft)
                        {
                            posList.Add(curItem);
                        }
                    }
                    else
                        posList.Add(curItem);
                }
            }
            return posList.ToArray();
        }
        /// <summary>
        /// Returns every PMItem and PMContainer that is a direct child of the work area, in
        /// collection order, with no window or Detect test; returns an empty array when there are
        /// none.
        /// </summary>
        private static SmartComponent[] RegisterVisionItemsIndexedWA(SmartComponent scVision, SmartComponent scIndexedWA)
        {
            var items = new List<SmartComponent>(from i in scIndexedWA.GraphicComponents.OfType<SmartComponent>()
                                                 where GetTypeName(i) == "PMItem" || GetTypeName(i) == "PMContainer"
                                                 select i);
            if (items.Count == 0)
                return new SmartComponent[0];
            var filteredItems = new List<SmartComponent>();
            foreach (var curItem in items)
            {
                filteredItems.Add(curItem);
            }
            var posList = new List<SmartComponent>();
            foreach (var curItem in filteredItems)
            {
                {
                    posList.Add(curItem);
                }
            }
            return posList.ToArray();
        }

        /// <summary>
        /// Finds where scItemToPlace should go in or on scObjectToPlaceIn and returns that pose
        /// relative to scObjectToPlaceIn. distance gets the fit distance, or -1 when nothing is
        /// within limit. When markAsPlaced is true and the target is not a PMItem, the chosen slot
        /// is recorded as placed, which changes later results.
        /// </summary>
        private static PatternPosition FindClosestPatternPosition(
            SmartComponent scItemToPlace, SmartComponent scObjectToPlaceIn, double limit, bool markAsPlaced, out double distance)
        {
            var tpos = scItemToPlace.Transform.GlobalMatrix;
            var itemToPlacePos = scObjectToPlaceIn.Transform.GlobalMatrix;
            itemToPlacePos = itemToPlacePos.Inverse();
            // tpos is the item to place expressed in the target's frame; all distances below are
            // measured in that frame.
            tpos = itemToPlacePos.Multiply(tpos);

            // PMPattern children of the item to place decide the mode. Without one, the item's
            // origin is matched to target slots; with one, the positions of its first pattern are
            // matched instead.
            var valveList = new List<SmartComponent>(from i in scItemToPlace.GraphicComponents.OfType<SmartComponent>()
                                                     where GetTypeName(i) == "PMPattern"
                                                     select i);
            var rowCol = new PatternPosition();
            rowCol.Location = new Vector3(0, 0, 0);
            rowCol.Orientation = new Vector3(0, 0, 0);
            var rowColDist = -1.0;
            if (valveList.Count == 0)
            {
                if (GetTypeName(scObjectToPlaceIn) == "PMItem")
                {
                    var patterns = new List<SmartComponent>(from i in scObjectToPlaceIn.GraphicComponents.OfType<SmartComponent>()
                                                            where GetTypeName(i) == "PMPattern"
                                                            select i);

                    // A PMItem target uses only its first PMPattern child. The slot nearest to
                    // tpos and strictly closer than limit wins, and nothing is marked even when
                    // markAsPlaced is true.
                    if (patterns.Count > 0)
                    {
                        foreach (var c in PMPattern.GetPositions(patterns[0]))
                        {
                            var pos = c.Location;
                            var vec = tpos.Translation - pos;
                            var vecLength = vec.Length();

                            if (rowColDist < 0 || vecLength < rowColDist)
                            {
                                if (vecLength < limit)
                                {
                                    rowCol = new PatternPosition(c);
                                    rowCol.Location = pos;
                                    rowCol.Orientation = c.Orientation;
                                    rowCol.RotPosZ = c.RotPosZ;
                                    rowColDist = vecLength;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Container target: the slots of each layer are searched in layer order,
                    // skipping slots already placed. Each slot's z is raised by its layer's local
                    // z, so all layers share the container frame.
                    PatternPosition prevRowCol = null;
                    var prevYDist = -1.0;
                    var layerNumber = -1;
                    var currLayerNum = 0;

                    var alreadyPlaced = PMContainer.GetPlacedPositions(scObjectToPlaceIn);
                    var layers = PMContainer.GetLayers(scObjectToPlaceIn);
                    foreach (var l in layers)
                    {
                        itemToPlacePos = l.Transform.Matrix;
                        var height = itemToPlacePos.Translation.z;
                        currLayerNum++;

                        foreach (var c in PMPattern.GetPositions(PMLayer.GetPattern(l)))
                        {
                            if (!alreadyPlaced.Contains(c))
                            {
                                var newPos = c.Location;
                                newPos.z += height;
                                var vec = tpos.Translation - newPos;
                                var vecLength = vec.Length();
                                // yDist is the distance in the x-y plane only, ignoring height.
                                var yDist = Math.Sqrt(Math.Pow(tpos.Translation.x-newPos.x,2) + Math.Pow(tpos.Translation.y-newPos.y,2));

                                if (rowColDist < 0 || vecLength < rowColDist)
                                {
                                    if (vecLength < limit)
                                    {
                                        // A slot on a different layer than the current best
                                        // replaces it only if it is also more than 0.020 closer in
                                        // the plane than prevYDist. Example: with the best on
                                        // layer 1 at yDist 0.05, a nearer layer-2 slot at yDist
                                        // 0.04 fails (0.04 is not below 0.03), but one at yDist
                                        // 0.01 succeeds.
                                        if (currLayerNum == layerNumber || prevYDist < 0 || yDist < prevYDist-0.020)
                                        {
                                            rowCol = new PatternPosition(c);
                                            rowCol.Location = newPos;
                                            rowCol.Orientation = c.Orientation;
                                            rowCol.RotPosZ = c.RotPosZ;
                                            rowColDist = vecLength;

                                            prevYDist = yDist;
                                            layerNumber = currLayerNum;
                                            prevRowCol = c;
                                            continue;
                                        }
                                    }
                                }

                                // Slots that were not accepted still lower prevYDist when they are
                                // closer in the plane, which tightens the test. Continuing the
                                // example, after the 0.04 slot is rejected, a later slot on
                                // another layer must have yDist below 0.02.
                                if (prevYDist < 0 || yDist < prevYDist)
                                {
                                    prevYDist = yDist;
                                }
                            }
                        }
                        
                    }
                    // Only the finally chosen slot is marked, and only when markAsPlaced is set.
                    if(prevRowCol != null)
                    {
                        if (markAsPlaced)
                            PMContainer.SetPlacedPosition(scObjectToPlaceIn, prevRowCol);
                    }


                }


            }
            else
            {
                // Pattern mode: each position of the item's first pattern is brought into the
                // target's frame and the nearest target slot to it is found. The item pose is then
                // shifted by the gap between them so the two coincide.
                var valveDist = -1.0;
                foreach (var c in PMPattern.GetPositions(valveList[0]))
                {
                    var valvePos = new Matrix4(c.Location, c.Orientation);
                    var tPosVal = valveList[0].Transform.GlobalMatrix;
                    itemToPlacePos = scObjectToPlaceIn.Transform.GlobalMatrix;
                    itemToPlacePos = itemToPlacePos.Inverse();
                    itemToPlacePos = itemToPlacePos.Multiply(tPosVal);
                    // valvePos2 is pattern position c in the target's frame: the target's inverse,
                    // times the pattern's world matrix, times c's local pose.
                    var valvePos2 = itemToPlacePos.Multiply(valvePos);
                    Vector3 finalValvePos = new Vector3();
                    var currValveDist = -1.0;
                    if (GetTypeName(scObjectToPlaceIn) == "PMItem")
                    {
                        var patterns = new List<SmartComponent>(from i in scObjectToPlaceIn.GraphicComponents.OfType<SmartComponent>()
                                                                where GetTypeName(i) == "PMPattern"
                                                                select i);

                        if (patterns.Count > 0)
                        {
                            foreach (var c3 in PMPattern.GetPositions(patterns[0]))
                            {
                                var pos = c3.Location;
                                var vec = valvePos2.Translation - pos;

                                var vecLength = vec.Length();
                                if (currValveDist < 0 || vecLength < currValveDist)
                                {
                                    // finalValvePos keeps the gap vector to the nearest target
                                    // slot and is later used to shift tpos.
                                    currValveDist = vecLength;
                                    finalValvePos = valvePos2.Translation - pos;
                                }
                            }
                            // Across the item's pattern positions, rowCol is replaced when the new
                            // nearest-slot distance is larger, so the position whose nearest slot
                            // is farthest is kept. The pose is tpos moved by minus the gap, with
                            // tpos's XYZ Euler angles and RotPosZ 0.
                            if ((valveDist < 0 || currValveDist > valveDist))
                            {
                                rowCol = new PatternPosition(); 
                                rowCol.Location = tpos.Translation - finalValvePos;
                                rowCol.Orientation = tpos.EulerXYZ;
                                rowCol.RotPosZ = 0;
                                valveDist = currValveDist;
                            }
                        }
                    }
                    else
                    {
                        PatternPosition prevRowCol = null;
                        

                        // Same slot walk as the container case above, without the layer
                        // preference. The nearest unplaced slot to this pattern position is taken,
                        // and prevRowCol records it for marking.
                        var alreadyPlaced = PMContainer.GetPlacedPositions(scObjectToPlaceIn);
                        var layers = PMContainer.GetLayers(scObjectToPlaceIn);
                        foreach (var l in layers)
                        {
                            itemToPlacePos = l.Transform.Matrix;
                            var height = itemToPlacePos.Translation.z;

                            foreach (var c3 in PMPattern.GetPositions(PMLayer.GetPattern(l)))
                            {
                                if (!alreadyPlaced.Contains(c3))
                                {
                                    var newPos = c3.Location;
                                    newPos.z += height;
                                    var vec = valvePos2.Translation - newPos;
                                    var vecLength = vec.Length();
                                    if (currValveDist < 0 || vecLength < currValveDist)
                                    {
                                        currValveDist = vecLength;
                                        prevRowCol = c3;
                                        finalValvePos = valvePos2.Translation - newPos;
                                    }
                                }

                            }
                        }

                        if ((valveDist < 0 || currValveDist > valveDist))
                        {
                            rowCol = new PatternPosition();
                            rowCol.Location = tpos.Translation - finalValvePos;
                            rowCol.Orientation = tpos.EulerXYZ;
                            rowCol.RotPosZ = 0;
                            valveDist = currValveDist;
                        }

                        // The break leaves the outer pattern loop after the first pattern position
                        // that finds a free slot, with its fit and distance, so only the first
                        // pattern position of the item to place is matched against the container.
                        if(prevRowCol != null)
                        {
                            if (valveDist < limit)
                                rowColDist = valveDist;
                            if (!markAsPlaced)
                                break;

                            PMContainer.SetPlacedPosition(scObjectToPlaceIn, prevRowCol);
                            break;
                        }
                    }



                    // distance is reported only when the kept fit is below limit; otherwise it
                    // stays -1, which the place searches treat as no fit.
                    if (valveDist < limit)
                    {
                        rowColDist = valveDist;
                    }
                }
            }
            distance = rowColDist;
            return rowCol;
        }           

        /// <summary>
        /// Chooses the closest item on the conveyor to place onto or into. PMItems already marked
        /// as placed are skipped. Other PMItems are measured from the item origin implied by the
        /// grip offset at the test point, and containers by the fit from
        /// FindClosestPatternPosition, without marking a slot.
        /// </summary>
        private static SmartComponent FindClosestItemConveyorPlace(SmartComponent scClosestConveyor, Matrix4 objectTestPosition, SmartComponent itemToPlace, double limit)
        {
            SmartComponent scClosestItem = null;
            double dClosestItemDistance = -1;

            var closestItems = new List<SmartComponent>(from i in PMConveyor.GetMotionContainer(scClosestConveyor).GraphicComponents.OfType<SmartComponent>()
                                                        where GetTypeName(i) == "PMItem" || GetTypeName(i) == "PMContainer"
                                                        select i);

            foreach (var scCurItem in closestItems)
            {
                var itemTestPosition = objectTestPosition;
                var curDist = 0.0;

                if (GetTypeName(scCurItem) == "PMItem")
                {
                    if (PMItemBase.IsPlaced(scCurItem))
                    {
                        curDist = -1;
                    }
                    else
                    {
                        var mItemGripPositionOffset = new Matrix4(PMItemBase.GetGripLocation(scCurItem), PMItemBase.GetGripOrientation(scCurItem));
                        // objectTestPosition times the inverse grip offset gives where this item's
                        // origin would be if the tool held it at the test point. Example with
                        // identity orientations: grip location (0, 0, 0.05) and test point (1, 2,
                        // 0.55) give (1, 2, 0.50), so an item there has distance 0.
                        itemTestPosition = objectTestPosition.Multiply(mItemGripPositionOffset.Inverse());
                        curDist = (itemTestPosition.Translation - scCurItem.Transform.GlobalMatrix.Translation).Length();
                    }
                }
                else
                {
                    FindClosestPatternPosition(itemToPlace, scCurItem, limit, false, out curDist);
                }
                // Negative distances mean skipped or no fit. The nearest remaining candidate
                // strictly under limit is kept, with ties going to the first one found.
                if (curDist >= 0 && (dClosestItemDistance < 0 || curDist < dClosestItemDistance))
                {
                    if (curDist < limit)
                    {
                        scClosestItem = scCurItem;
                        dClosestItemDistance = curDist;
                    }
                }
            }
            return scClosestItem;
        }

        /// <summary>
        /// Chooses what to pick near the test point, from a work area's direct children or, when
        /// isConveyor is true, from a conveyor's motion container. Unassembled PMItems are searched
        /// for sub-items two group levels down. When the best hit is a container, the result is the
        /// nearest item inside that container, or null.
        /// </summary>
        private static SmartComponent FindClosestItemPick(SmartComponent scClosestWAGroup, Matrix4 objectTestPosition, double limit, bool isConveyor)
        {
            SmartComponent scClosestItem = null;
            double dClosestItemDistance = -1;
            List<SmartComponent> closestItems;

            if (isConveyor)
            {
                closestItems = new List<SmartComponent>(from i in PMConveyor.GetMotionContainer(scClosestWAGroup).GraphicComponents.OfType<SmartComponent>()
                                                        where GetTypeName(i) == "PMItem" || GetTypeName(i) == "PMContainer"
                                                        select i);
            }
            else
            {
                closestItems = new List<SmartComponent>(from i in scClosestWAGroup.GraphicComponents.OfType<SmartComponent>()
                                                        where GetTypeName(i) == "PMItem" || GetTypeName(i) == "PMContainer"
                                                        select i);
            }


            foreach (var scCurItem in closestItems)
            {
                var itemTestPosition = objectTestPosition;
                var itemIsGroup = false;
                // For an unassembled PMItem, PMItem sub-items in groups nested inside its
                // top-level groups are the candidates instead of the item itself. If none are
                // found, the item itself is measured below.
                if (GetTypeName(scCurItem) == "PMItem" && !PMItemBase.Assembled(scCurItem))
                {
                    foreach (var groupRootObject in scCurItem.GraphicComponents)
                    {
                        if (groupRootObject is GraphicComponentGroup)
                        {
                            foreach (var subObject in ((GraphicComponentGroup)groupRootObject).GraphicComponents)
                            {

                                if (subObject is GraphicComponentGroup)
                                {
                                    foreach (var intItems in new List<SmartComponent>(from i in ((GraphicComponentGroup)subObject).GraphicComponents.OfType<SmartComponent>()
                                                                                      where GetTypeName(i) == "PMItem"
                                                                                      select i))
                                    {
                                        var itemGripPositionOffset = new Matrix4(PMItemBase.GetGripLocation(intItems), PMItemBase.GetGripOrientation(intItems));
                                        itemTestPosition = objectTestPosition.Multiply(itemGripPositionOffset.Inverse());
                                        var valvePosInWorld = itemTestPosition.Translation;
                                        var valveInWorld = intItems.Transform.GlobalMatrix.Translation;
                                        var vec = valvePosInWorld - valveInWorld;
                                        var vecLength = vec.Length();
                                        if (dClosestItemDistance < 0 || vecLength < dClosestItemDistance)
                                        {
                                            if (vecLength < limit)
                                            {
                                                scClosestItem = intItems;
                                                dClosestItemDistance = vecLength;
                                            }
                                        }
                                        // Set for every nested PMItem found, even one outside
                                        // limit, so the parent item is then never measured itself.
                                        itemIsGroup = true;
                                    }
                                }
                            }
                        }
                    }
                }
                if (!itemIsGroup)
                {
                    var itemGripPositionOffset = new Matrix4(PMItemBase.GetGripLocation(scCurItem), PMItemBase.GetGripOrientation(scCurItem));
                    itemTestPosition = objectTestPosition.Multiply(itemGripPositionOffset.Inverse());
                    var valvePosInWorld = itemTestPosition.Translation;
                    var valveInWorld = scCurItem.Transform.GlobalMatrix.Translation;
                    var vec = valvePosInWorld - valveInWorld;
                    var vecLength = vec.Length();
                    if (dClosestItemDistance < 0 || vecLength < dClosestItemDistance)
                    {
                        // A container is accepted at any distance as long as it is the nearest so
                        // far; a plain item must also be strictly within limit.
                        if (vecLength < limit || GetTypeName(scCurItem) == "PMContainer")
                        {
                            scClosestItem = scCurItem;
                            dClosestItemDistance = vecLength;
                        }
                    }
                }
            }
            SmartComponent scClosestItemContainer = null;
            // GetTypeName accepts null, so when nothing was found this test fails and null is
            // returned below.
            if (GetTypeName(scClosestItem) == "PMContainer")
            {
                // The distance is reset so the items inside the container compete only with each
                // other, not with the container's own distance.
                dClosestItemDistance = -1;
                var containerItems = new List<SmartComponent>(from i in scClosestItem.GraphicComponents.OfType<SmartComponent>()
                                                              select i);
                foreach (var containerItem in containerItems)
                {
                    var itemTestPosition = objectTestPosition;
                    if (GetTypeName(containerItem) == "PMItem")
                    {
                        if (!PMItemBase.Assembled(containerItem))
                        {
                            foreach (var grp in containerItem.GraphicComponents)
                            {
                                if (grp is GraphicComponentGroup)
                                {
                                    foreach (var subObject in ((GraphicComponentGroup)grp).GraphicComponents)
                                    {
                                        if (subObject is GraphicComponentGroup)
                                        {
                                            foreach (var intItems in new List<SmartComponent>(from i in ((GraphicComponentGroup)subObject).GraphicComponents.OfType<SmartComponent>()
                                                                                              where GetTypeName(i) == "PMItem"
                                                                                              select i))
                                            {
                                                var itemGripPositionOffset = new Matrix4(PMItemBase.GetGripLocation(intItems), PMItemBase.GetGripOrientation(intItems));
                                                // Inside a container, the grip offset is extended by
                                                // -0.010 along its own z before inverting. With grip
                                                // location (0, 0, 0.05) and identity orientation
                                                // this gives an offset of (0, 0, 0.04), so the
                                                // expected item origin is 0.04 below the test point
                                                // instead of 0.05.
                                                var extendGripPositionOffset = new Matrix4(new Vector3(0, 0, -0.010));
                                                itemGripPositionOffset = itemGripPositionOffset.Multiply(extendGripPositionOffset);
                                                itemTestPosition = objectTestPosition.Multiply(itemGripPositionOffset.Inverse());
                                                var valvePosInWorld = itemTestPosition.Translation;
                                                var valveInWorld = intItems.Transform.GlobalMatrix.Translation;
                                                var vec = valvePosInWorld - valveInWorld;
                                                var vecLength = vec.Length();
                                                if (dClosestItemDistance < 0 || vecLength < dClosestItemDistance)
                                                {
                                                    if (vecLength < limit)
                                                    {
                                                        scClosestItemContainer = intItems;
                                                        dClosestItemDistance = vecLength;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Assembled PMItems in the container are measured directly with the
                            // same extended grip offset; unassembled ones count only through their
                            // nested sub-items.
                            var itemGripPositionOffset = new Matrix4(PMItemBase.GetGripLocation(containerItem), PMItemBase.GetGripOrientation(containerItem));
                            var extendGripPositionOffset = new Matrix4(new Vector3(0, 0, -0.010));
                            itemGripPositionOffset = itemGripPositionOffset.Multiply(extendGripPositionOffset);
                            itemTestPosition = objectTestPosition.Multiply(itemGripPositionOffset.Inverse());
                            var valvePosInWorld = itemTestPosition.Translation;
                            var valveInWorld = containerItem.Transform.GlobalMatrix.Translation;
                            var vec = valvePosInWorld - valveInWorld;
                            var vecLength = vec.Length();
                            if (dClosestItemDistance < 0 || vecLength < dClosestItemDistance)
                            {
                                if (vecLength < limit)
                                {
                                    scClosestItemContainer = containerItem;
                                    dClosestItemDistance = vecLength;
                                }
                            }
                        }
                    }
                };
                // The container itself is never returned: if no item inside is within limit, the
                // result is null.
                return scClosestItemContainer;
            }
            return scClosestItem;
        }

        /// <summary>
        /// Indexed work-area counterpart of FindClosestItemConveyorPlace, for direct children of
        /// the work area. Unlike the conveyor version, a PMItem is not skipped when already placed
        /// and is always measured from its grip-implied origin. Containers are measured by
        /// FindClosestPatternPosition without marking.
        /// </summary>
        private static SmartComponent FindClosestItemIndexedPlace(SmartComponent scClosestWA, Matrix4 objectTestPosition, SmartComponent itemToPlace, double limit)
        {
            SmartComponent scClosestItem = null;
            double dClosestItemDistance = -1;

            var closestItems = new List<SmartComponent>(from i in scClosestWA.GraphicComponents.OfType<SmartComponent>()
                                                        where GetTypeName(i) == "PMItem" || GetTypeName(i) == "PMContainer"
                                                        select i);


            foreach (var scCurItem in closestItems)
            {
                var itemTestPosition = objectTestPosition;
                var curDist = 0.0;

                if (GetTypeName(scCurItem) == "PMItem")
                {
                    var itemGripPositionOffset = new Matrix4(PMItemBase.GetGripLocation(scCurItem), PMItemBase.GetGripOrientation(scCurItem));
                    itemTestPosition = objectTestPosition.Multiply(itemGripPositionOffset.Inverse());
                    var valvePosInWorld = itemTestPosition.Translation;
                    var valveInWorld = scCurItem.Transform.GlobalMatrix.Translation;
                    var vec = valvePosInWorld - valveInWorld;
                    curDist = vec.Length();
                }
                else
                {
                    FindClosestPatternPosition(itemToPlace, scCurItem, limit, false, out curDist);
                }
                // Same rule as on the conveyor: a non-negative distance strictly below limit that
                // beats the current best.
                if (curDist >= 0 && (dClosestItemDistance < 0 || curDist < dClosestItemDistance))
                {
                    if (curDist < limit)
                    {
                        scClosestItem = scCurItem;
                        dClosestItemDistance = curDist;
                    }
                }
            }
            return scClosestItem;
        }
        /// <summary>
        /// Adds a property binding to the owner and logs it. Any ArgumentException from Add is
        /// caught and turned into a warning entry instead of reaching the caller.
        /// </summary>
        private static void AddBinding(IHasPropertyBindings hasBindings, ProjectObject sourceObject, string sourceProperty, ProjectObject targetObject, string targetProperty)
        {
            var pb = new PropertyBinding(sourceObject, sourceProperty, targetObject, targetProperty);
            try
            {
                hasBindings.Bindings.Add(pb);
                LogBindingMessage("{0}: Added binding {1}/{2} - {3}/{4}", pb, LogMessageSeverity.Information);
            }
            catch (ArgumentException)
            {
                LogBindingMessage("{0}: Failed to bind {1}/{2} - {3}/{4}. Binding exists already?", pb, LogMessageSeverity.Warning);
            }
        }
        /// <summary>
        /// Same pattern for I/O connections: an ArgumentException from Add becomes a warning entry.
        /// Unlike AddBinding, this method is public.
        /// </summary>
        public static void AddConnection(IHasIOConnections hasConnections, ProjectObject sourceObject, string sourceSignal, ProjectObject targetObject, string targetSignal)
        {
            var c = new IOConnection(sourceObject, sourceSignal, targetObject, targetSignal);
            try
            {
                hasConnections.Connections.Add(c);
                LogConnectionMessage("{0}: Added connection {1}/{2} - {3}/{4}", c, LogMessageSeverity.Information);
            }
            catch (ArgumentException)
            {
                LogConnectionMessage("{0}: Failed to connect {1}/{2} - {3}/{4}. Connection exists already?", c, LogMessageSeverity.Warning);
            }
        }

        /// <summary>
        /// Calls compile only with PM_LOGBINDINGMESSAGES defined, as it is at the top. The format
        /// string receives five values in order: the binding's parent name, source display name,
        /// source property, target display name and target property, with placeholder text for null
        /// objects.
        /// </summary>
        [Conditional("PM_LOGBINDINGMESSAGES")]
        private static void LogBindingMessage(string fiveParamsFormatString, PropertyBinding binding, LogMessageSeverity severity)
        {
            Logger.AddMessage(
                    new LogMessage(
                        string.Format(fiveParamsFormatString,
                                        binding.Parent != null ? binding.Parent.Name : "<No Parent!>",
                                        binding.SourceObject != null ? binding.SourceObject.DisplayName : "<null!>",
                                        binding.SourceProperty,
                                        binding.TargetObject != null ? binding.TargetObject.DisplayName : "<null!>",
                                        binding.TargetProperty), "Pickmaster Simulation", severity));
        }
        /// <summary>
        /// Compiled only with PM_LOGCONNECTIONMESSAGES defined. Fills the five values the same way
        /// as the binding log, using the connection's source and target signals.
        /// </summary>
        [Conditional("PM_LOGCONNECTIONMESSAGES")]
        private static void LogConnectionMessage(string fiveParamsFormatString, IOConnection connection, LogMessageSeverity severity)
        {
            Logger.AddMessage(
                    new LogMessage(
                        string.Format(fiveParamsFormatString,
                                        connection.Parent != null ? connection.Parent.Name : "<No Parent!>",
                                        connection.SourceObject != null ? connection.SourceObject.DisplayName : "<null!>",
                                        connection.SourceSignal,
                                        connection.TargetObject != null ? connection.TargetObject.DisplayName : "<null!>",
                                        connection.TargetSignal), "Pickmaster Simulation", severity));
        }

        /// <summary>
        /// Removes every binding on the owner whose source is propObject, or whose target is when
        /// objectAsSource is false. Matches are copied to a list first so the removals do not alter
        /// the sequence being enumerated; each removal is logged as a warning.
        /// </summary>
        private static void RemoveBindings(IHasPropertyBindings bindingOwner, IHasDynamicProperties propObject, bool objectAsSource)
        {
            var bindDel = new List<PropertyBinding>(bindingOwner.Bindings.Where(b =>
                                                                                objectAsSource
                                                                                    ? b.SourceObject == propObject
                                                                                    : b.TargetObject == propObject));
            foreach (var b in bindDel)
            {
                LogBindingMessage("{0}: Removing binding {1}/{2} - {3}/{4}", b, LogMessageSeverity.Warning);
                bindingOwner.Bindings.Remove(b);
            }
        }
        /// <summary>
        /// Connection counterpart of RemoveBindings, matching on the source or target object in the
        /// same way and logging each removal.
        /// </summary>
        public static void RemoveConnections(IHasIOConnections ioConnectionOwner, ProjectObject ioObject, bool objectAsSource)
        {
            var connDel = new List<IOConnection>(ioConnectionOwner.Connections.Where(c =>
                                                                                      objectAsSource
                                                                                      ? c.SourceObject == ioObject
                                                                                      : c.TargetObject == ioObject));
            foreach (var c in connDel)
            {
                LogConnectionMessage("{0}: Removing connection {1}/{2} - {3}/{4}", c, LogMessageSeverity.Warning);
                ioConnectionOwner.Connections.Remove(c);
            }
        }
        /// <summary>
        /// Removes connections that have no parent, lack a source or target, or whose source or
        /// target object has no parent; each is logged as a warning before removal.
        /// </summary>
        private static void RemoveInvalidConnections(IHasIOConnections ioConnectionOwner)
        {
            //remove invalid connections

            var connDel = new List<IOConnection>(ioConnectionOwner.Connections.Where(c => c.Parent == null
                                                                                          || c.SourceObject == null
                                                                                          || c.TargetObject == null
                                                                                          || c.SourceObject.Parent == null
                                                                                          || c.TargetObject.Parent == null));
            foreach (var c in connDel)
            {
                LogConnectionMessage("{0}: Removing connection {1}/{2} - {3}/{4}", c, LogMessageSeverity.Warning);
                ioConnectionOwner.Connections.Remove(c);
            }
        }

        /// <summary>
        /// Only remove the PMItems and PMContainers which are probably created by the picking and placing itself and not by the user
        /// </summary>
        private static void RemoveItems(SmartComponent scPickPlaceTool)
        {

            // ToArray takes a snapshot, so removing from GraphicComponents inside the loop does
            // not disturb enumeration; only direct children of the tool are considered.
            foreach (var item in scPickPlaceTool.GraphicComponents.OfType<SmartComponent>().Where(i => GetTypeName(i) == "PMItem" || GetTypeName(i) == "PMContainer").ToArray())
            {
                scPickPlaceTool.GraphicComponents.Remove(item, true);
            }
        }

        #endregion
    }
}
