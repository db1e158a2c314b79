/*
 * Moves items by attaching them to the tool. A positive GripIn finds the closest item from the
 * registered pick conveyors, or failing that the pick indexed work areas, and reparents it under
 * the tool. A positive ReleaseIn reparents the held item onto the closest place target or, if none
 * is found, into the tool's own parent. All run state lives in the component's StateCache: the
 * held attachment, the tool state, and four arrays of conveyors and indexed work areas that the
 * internal Add methods fill. OnSimulationStart must seed that cache before grip or release do
 * anything.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace PickMasterSimulation.Modeling
{
    public class PMPickPlaceTool : SmartComponentCodeBehind
    {
        #region Definitions
        #region SmartComponent

        /// <summary>
        /// Name of the SmartComponent
        /// </summary>
        public const string TypeName = "PMPickPlaceTool";

        #region IOSignals

        /// <summary>
        /// Name of IO signal that commands grip
        /// </summary>
        public const string GripIn = "GripIn";

        /// <summary>
        /// Name of IO signal that commands release
        /// </summary>
        public const string ReleaseIn = "ReleaseIn";

        #endregion

        #endregion
        
        private enum ToolState
        {
            Idle,
            Grip,
            Release
        }
       #endregion

        #region Overrides

        /// <summary>
        /// Only a value above zero acts, so resetting either signal to 0 does nothing, and any
        /// other signal name is ignored.
        /// </summary>
        public override void OnIOSignalValueChanged(SmartComponent scTool, IOSignal changedSignal)
        {
            if (Convert.ToInt32(changedSignal.Value) > 0)
            {
                if (changedSignal.Name == GripIn)
                {
                    SetGripState(scTool);
                }
                else if (changedSignal.Name == ReleaseIn)
                {
                    SetReleaseState(scTool);
                }
            }
        }

        public override void OnSimulationStart(SmartComponent scTool)
        {
            // The Add calls below need their keys to be absent, and clearing first ensures that on
            // every run.
            ResetStateCache(scTool);

            // Both signals are zeroed after the cache is cleared; if this raises
            // OnIOSignalValueChanged, a zero value is ignored there and the cache is not touched.
            scTool.IOSignals[GripIn].Value = 0;
            scTool.IOSignals[ReleaseIn].Value = 0;

            // Only the first direct child whose type is PMItem or PMContainer is detached, so the
            // tool starts the run empty-handed to match the null Attachment set below.
            var itemToRemove = scTool.GraphicComponents
                .OfType<SmartComponent>()
                .FirstOrDefault(s => ComponentHelper.GetTypeName(s) == "PMItem" || ComponentHelper.GetTypeName(s) == "PMContainer");

            if (itemToRemove != null)
            {
                (itemToRemove.Parent as IHasGraphicComponents).GraphicComponents.Remove(itemToRemove);
            }

            // Six entries are seeded here; SetGripState and SetReleaseState use a cache count
            // above one as the sign that this setup has run.
            scTool.StateCache.Add("Attachment", null);
            scTool.StateCache.Add("ToolState", ToolState.Idle);
            scTool.StateCache.Add("PickConveyors", new SmartComponent[0]);
            scTool.StateCache.Add("PlaceConveyors", new SmartComponent[0]);
            scTool.StateCache.Add("PickIndexedWorkAreas", new SmartComponent[0]);
            scTool.StateCache.Add("PlaceIndexedWorkAreas", new SmartComponent[0]);

            ComponentHelper.SetupPickPlaceLogic(scTool);
        }

        #endregion

        #region Public Methods

        #region Get/Set Properties

        /// <summary>
        /// Location and orientation are in the tool's own frame; TryGrip and TryRelease build a
        /// local matrix from them and multiply it by the tool's global matrix to get the attach
        /// frame in world coordinates.
        /// </summary>
        public static Vector3 GetAttachLocation(SmartComponent scTool)
        {
            return (Vector3)scTool.Properties["AttachLocation"].Value;
        }

        public static Vector3 GetAttachOrientation(SmartComponent scTool)
        {
            return (Vector3)scTool.Properties["AttachOrientation"].Value;
        }

        public static double GetPickLimit(SmartComponent scTool)
        {
            return (double)scTool.Properties["PickLimit"].Value;
        }

        public static double GetPlaceLimit(SmartComponent scTool)
        {
            return (double)scTool.Properties["PlaceLimit"].Value;
        }

        public static void SetAttachLocation(SmartComponent scTool, Vector3 location)
        {
            scTool.Properties["AttachLocation"].Value = location;
        }

        public static void SetAttachOrientation(SmartComponent scTool, Vector3 orientation)
        {
            scTool.Properties["AttachOrientation"].Value = orientation;
        }

        public static void SetPickLimit(SmartComponent scTool, double limit)
        {
            scTool.Properties["PickLimit"].Value = limit;
        }

        public static void SetPlaceLimit(SmartComponent scTool, double limit)
        {
            scTool.Properties["PlaceLimit"].Value = limit;
        }
        #endregion
        #endregion     

        #region Internal Methods

        /// <summary>
        /// Records the conveyor that owns the work area (its parent), not the work area itself; a
        /// duplicate is ignored, and an Invalid type logs an error and leaves both lists
        /// unchanged.
        /// </summary>
        internal static void AddWorkAreaConveyorToStateCache(SmartComponent scTool, SmartComponent scWorkArea)
        {
            PMWorkAreaBase.WorkAreaType workAreaType = PMWorkAreaBase.GetWorkAreaType(scWorkArea);
            if (workAreaType == PMWorkAreaBase.WorkAreaType.Invalid)
            {
                ComponentHelper.LogError("The type for workarea '{0}' is invalid", scWorkArea.DisplayName);
                return;
            }

            // Any valid type other than Pick goes to the place list.
            string listName = (workAreaType == PMWorkAreaBase.WorkAreaType.Pick) ? "PickConveyors" : "PlaceConveyors";

            // The cast throws InvalidCastException if the work area's parent is not a
            // SmartComponent.
            var sc = (SmartComponent)scWorkArea.Parent;

            // The cache holds fixed arrays, so the array is copied into a list to test and append.
            // A new array replaces the entry only when the conveyor is not yet present, so two
            // work areas on one conveyor leave a single entry.
            List<SmartComponent> list = new List<SmartComponent>((SmartComponent[])scTool.StateCache[listName]);

            if (!list.Contains(sc))
            {
                list.Add(sc);
                scTool.StateCache[listName] = list.ToArray();
            }
        }

        /// <summary>
        /// Uses the same type filtering as AddWorkAreaConveyorToStateCache, but stores the work
        /// area itself in the indexed lists, deduplicated with List.Contains.
        /// </summary>
        internal static void AddWorkAreaIndexedToStateCache(SmartComponent scTool, SmartComponent scWorkArea)
        {
            PMWorkAreaBase.WorkAreaType workAreaType = PMWorkAreaBase.GetWorkAreaType(scWorkArea);
            if (workAreaType == PMWorkAreaBase.WorkAreaType.Invalid)
            {
                ComponentHelper.LogError("The type for workarea '{0}' is invalid", scWorkArea.DisplayName);
                return;
            }

            string listName = (workAreaType == PMWorkAreaBase.WorkAreaType.Pick) ? "PickIndexedWorkAreas" : "PlaceIndexedWorkAreas";

            List<SmartComponent> list = new List<SmartComponent>((SmartComponent[])scTool.StateCache[listName]);

            if (!list.Contains(scWorkArea))
            {
                list.Add(scWorkArea);
                scTool.StateCache[listName] = list.ToArray();
            }
        }

        /// <summary>
        /// Detaches the item from its current parent's graphic components before adding it to the
        /// new parent; it does not adjust the item's transform, so callers capture the global
        /// matrix first and apply a pose afterwards.
        /// </summary>
        private void ChangeParent(SmartComponent childItem, IHasGraphicComponents newParent)
        {
            var oldParent = ((IHasGraphicComponents)childItem.Parent);
            oldParent.GraphicComponents.Remove(childItem);
            newParent.GraphicComponents.Add(childItem);
        }

        #endregion

        #region Private Methods

        private static void ResetStateCache(SmartComponent scTool)
        {
            scTool.StateCache.Clear();
        }

        private void SetGripState(SmartComponent scTool)
        {
            // The state is recorded even when the grip below is skipped.
            scTool.StateCache["ToolState"] = ToolState.Grip;

            // Skips the grip before OnSimulationStart has filled the cache, as release does.
            if (scTool.StateCache.Count > 1)
            {
                TryGrip(scTool);
            }
        }

        private void SetReleaseState(SmartComponent scTool)
        {
            scTool.StateCache["ToolState"] = ToolState.Release;

            // The count is 1 when only ToolState was just written into a cleared cache; after
            // OnSimulationStart it is at least six, so the release proceeds.
            if (scTool.StateCache.Count > 1)
            {
                TryRelease(scTool);
            }
        }

        private void TryGrip(SmartComponent scTool)
        {
            if (scTool.StateCache["Attachment"] is SmartComponent)
            {
                // Item grip is restricted to only one item at a time
                return;
            }
            Matrix4 attachMatrix = new Matrix4(GetAttachLocation(scTool), GetAttachOrientation(scTool));
            // Tool global times the attach local matrix gives the attach frame in world
            // coordinates, which is the reference point for the closest-item search.
            Matrix4 attachLocationAbsolute = scTool.Transform.GlobalMatrix * attachMatrix;

            // Conveyors are searched first, and indexed work areas only when no conveyor item is
            // returned; null is passed where TryRelease passes the held item.
            var item = ComponentHelper.FindClosestItemConveyor(
                 scTool, attachLocationAbsolute, null,
                 (SmartComponent[])scTool.StateCache["PickConveyors"],
                 PMWorkAreaBase.WorkAreaType.Pick);

            if (item.Item == null)
            {
                item = ComponentHelper.FindClosestItemIndexedWA(
                    scTool, attachLocationAbsolute, null,
                    (SmartComponent[])scTool.StateCache["PickIndexedWorkAreas"],
                    PMWorkAreaBase.WorkAreaType.Pick);
            }

            // On failure the error is logged, Attachment stays null and ToolState remains Grip.
            if (item.Item == null)
            {
                ComponentHelper.LogError("Failed to grip item by tool '{0}'. Ignoring...", scTool.DisplayName);
                return;
            }

            // Captured before reparenting, because the new local orientation is derived from the
            // item's world orientation at the moment of the grip.
            var itemGlobalMatrix = item.Item.Transform.GlobalMatrix;

            // Reparenting makes the item follow the tool's motion from now on.
            ChangeParent(item.Item, scTool);

            scTool.StateCache["Attachment"] = item.Item;
            // The translation puts the item so that its OffsetPosition frame coincides with the
            // attach frame: with identity orientation, AttachLocation (0,0,100) and an offset that
            // is a pure translation (0,0,20) give a local translation of (0,0,80). The orientation
            // is the item's world rotation expressed in the tool frame, so the item keeps the
            // world orientation it had when gripped.
            item.Item.Transform.Matrix = new Matrix4(
                (attachMatrix * item.OffsetPosition.Inverse()).Translation,
                (scTool.Transform.GlobalMatrix.Inverse() * itemGlobalMatrix).EulerZYX);
        }

        private void TryRelease(SmartComponent scTool)
        {
            // The as cast yields null both when nothing is held and when the entry is not a
            // SmartComponent.
            SmartComponent attachment = scTool.StateCache["Attachment"] as SmartComponent;
            if (attachment == null)
            {
                // Item release can only be done after an item has been gripped
                return;
            }

            Matrix4 attachMatrix = new Matrix4(GetAttachLocation(scTool), GetAttachOrientation(scTool));
            Matrix4 attachLocationAbsolute = scTool.Transform.GlobalMatrix * attachMatrix;

            // Uses the same search order as TryGrip but against the place lists, and passes in the
            // held item.
            var item = ComponentHelper.FindClosestItemConveyor(
                scTool, attachLocationAbsolute, attachment,
                 (SmartComponent[])scTool.StateCache["PlaceConveyors"],
                 PMWorkAreaBase.WorkAreaType.Place);

            if (item.Item == null)
            {
                item = ComponentHelper.FindClosestItemIndexedWA(
                    scTool, attachLocationAbsolute, attachment,
                    (SmartComponent[])scTool.StateCache["PlaceIndexedWorkAreas"],
                    PMWorkAreaBase.WorkAreaType.Place);
            }

            if (item.Item != null)
            {
                // Saved before ChangeParent so the world pose can be restored or related to the
                // new parent.
                Matrix4 savedAttachmentMatrix = attachment.Transform.GlobalMatrix;

                // A conveyor result means the item is dropped in place: it joins the conveyor's
                // motion container and its saved world pose is reapplied after reparenting.
                if (ComponentHelper.GetTypeName(item.Item) == "PMConveyor")
                {
                    ChangeParent(attachment, PMConveyor.GetMotionContainer(item.Item));
                    attachment.Transform.GlobalMatrix = savedAttachmentMatrix;
                }
                else
                {
                    // For indexed workarea or single workareas
                    ChangeParent(attachment, item.Item);
                    // Under an indexed or single work area, the item takes the returned offset as
                    // its local translation, and its world orientation is kept, expressed relative
                    // to the target.
                    attachment.Transform.Matrix = new Matrix4(item.OffsetPosition.Translation,
                        (item.Item.Transform.GlobalMatrix.Inverse() * savedAttachmentMatrix).EulerZYX);

                    // Flag only items, not containers, as Placed
                    if (ComponentHelper.GetTypeName(item.Item) == "PMItem")
                    {
                        // This marks the target returned by the search; the held item itself is
                        // flagged after the branches.
                        PMItemBase.SetPlaced(item.Item, true);
                    }
                }
            }
            else
            {
                // No place position available; place item at tool's location
                // Convert hand position and orientation to world position and orientation
                Matrix4 savedAttachmentMatrix = attachment.Transform.GlobalMatrix;

                // With no target, the item goes into the tool's parent and its world pose is
                // restored, so it stays where the tool let go.
                ChangeParent(attachment, (IHasGraphicComponents)scTool.Parent);
                attachment.Transform.GlobalMatrix = savedAttachmentMatrix;
            }

            // Runs for every branch, including the fallback drop, so every released item is
            // flagged Placed.
            PMItemBase.SetPlaced(attachment, true);

            // Clearing the attachment lets the next grip proceed.
            scTool.StateCache["Attachment"] = null;
        }
        #endregion
    }
}
