using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PickMasterSimulation.Modeling
{
	//Implements the simulation code behind of the smart component PMItemGenerator
	public class PMItemGenerator : SmartComponentCodeBehind
	{
		/// <summary>
		/// Stability, rejection ratio and the chance checks work as percentages:
		/// RandomStability(100) returns 0 to 99.
		/// </summary>
		private const int MaxStabilityNumber = 100;
		private const int MinStabilityNumber = 0;
		private static Random random = new Random();
		public const string TypeName = "PMItemGenerator";

		public const string Active = "ActiveIn";
		public const string ConveyorPosition = "ConveyorPosition";
		public const string GenerateItems = "GenerateItemsIn";

		/// <summary>
		/// Only rising edges matter: a signal value of zero or below returns before any name is
		/// checked.
		/// </summary>
		public override void OnIOSignalValueChanged(SmartComponent scConfiguration, IOSignal changedSignal)
		{
			// Filter deactivation.
			if (Convert.ToInt32(changedSignal.Value) <= 0)
			{
				return;
			}

			// Copy new item from ItemCopier.
			if (changedSignal.Name == "ItemCopied")
			{
				HandleNewItem(scConfiguration);
			}

			// Initialize new list of ItemInfos and generate new items.
			if (changedSignal.Name == "GenerateMultipleItemsIn")
			{
				SetProductInfoList(scConfiguration);
				GenerateNewItems(scConfiguration);
			}
		}

		/// <summary>
		/// OnSimulationStart fills the state cache, so an empty cache means no simulation is
		/// running and there is nothing to track yet.
		/// </summary>
		public override void OnPropertyValueChanged(SmartComponent component,
			DynamicProperty changedProperty, object oldValue)
		{
			// Ignore if state cache is empty.
			if (component.StateCache.Count == 0)
			{
				return;
			}

			// Check for conveyor movement
			if (changedProperty.Name == ConveyorPosition)
			{
				var newConveyorPosition = (double)changedProperty.Value;
				var lastConveyorPosition = (double)component.StateCache["LastConveyorPosition"];
				// A negative stored position marks "not yet synchronised": the first reading is
				// taken as the baseline and no item is generated for it.
				if ((double)component.StateCache["LastConveyorPosition"] < 0)
				{
					component.StateCache["LastConveyorPosition"] = newConveyorPosition;
					return;
				}

				// Check for enough movement to trigger new item.
				if (newConveyorPosition - lastConveyorPosition >= GetTriggerDistance(component))
				{
					// The baseline advances by exactly one trigger distance, not to the new
					// position, so leftover travel carries over. Example: baseline 0.0, trigger
					// 0.2, new 0.25 gives a baseline of 0.2 with 0.05 carried.
					component.StateCache["LastConveyorPosition"] = lastConveyorPosition + GetTriggerDistance(component);

					// Initialize new list of ItemInfos and generate new items.
					SetProductInfoList(component);
					GenerateNewItems(component);
				}
			}
		}

		/// <summary>
		/// The calibration frame and the baseline position are stored before the product string is
		/// parsed, and ProductInfos starts empty so SetProductInfoList can append to it.
		/// </summary>
		public override void OnSimulationStart(SmartComponent scConfiguration)
		{
			// Clean state cache and variables.
			ResetStateCache(scConfiguration);

			// Add Fixed Variables to the State Cache.
			scConfiguration.StateCache.Add("ReferenceCalibrationFrame", ComponentHelper.GetWorkAreaGroupCalibrationFrame(GetPositionSource(scConfiguration)));

			// Add changing Variables to the State Cache.
			scConfiguration.StateCache.Add("LastConveyorPosition", GetConveyorPosition(scConfiguration));
			scConfiguration.StateCache.Add("ProductInfos", new List<ProductInfo>());

			// Parse item info string.
			UpdateSceneInfoCache(scConfiguration);
		}

		public override void OnSimulationStop(SmartComponent scConfiguration)
		{
			ResetStateCache(scConfiguration);
		}

		public override SimulationActorState QuerySimulationState(SmartComponent scItemGenerator)
		{
			return SimulationActorState.Driving;
		}

		public static Matrix4 GetObjectGenerationTransform(SmartComponent scConfiguration)
		{
			return new Matrix4(
				(Vector3)scConfiguration.Properties["ObjectLocation"].Value,
				(Vector3)scConfiguration.Properties["ObjectOrientation"].Value);
		}


		public static SmartComponent GetItemSource(SmartComponent scConfiguration)
		{
			return scConfiguration.Properties["ItemSource"].Value as SmartComponent;
		}

		public static SmartComponent GetPositionSource(SmartComponent scConfiguration)
		{
			return scConfiguration.Properties["PositionSource"].Value as SmartComponent;
		}

		public static double GetTriggerDistance(SmartComponent scConfiguration)
		{
			return (double)scConfiguration.Properties["TriggerDistance"].Value;
		}

		public static IHasGraphicComponents GetItemContainer(SmartComponent scConfiguration)
		{
			return scConfiguration.Properties["ItemContainer"].Value as IHasGraphicComponents;
		}

		public static bool GetRepeat(SmartComponent scConfiguration)
		{
			return (bool) scConfiguration.Properties["Repeat"].Value;
		}

		public static int GetStability(SmartComponent scConfiguration)
		{
			return (int) scConfiguration.Properties["Stability"].Value;
		}

		public static int GetOrientationStability(SmartComponent scConfiguration)
		{
			return (int) scConfiguration.Properties["OrientationStability"].Value;
		}

		public static int GetZOriDevMin(SmartComponent scConfiguration)
		{
			return (int) scConfiguration.Properties["ZOriDevMin"].Value;
		}

		public static int GetZOriDevMax(SmartComponent scConfiguration)
		{
			return (int) scConfiguration.Properties["ZOriDevMax"].Value;
		}

		public static int GetRejectionRatio(SmartComponent scConfiguration)
		{
			return (int) scConfiguration.Properties["RejectionRatio"].Value;
		}

		public static int GetPositionStability(SmartComponent scConfiguration)
		{
			return (int) scConfiguration.Properties["PositionStability"].Value;
		}

		public static int GetXPosDevMin(SmartComponent scConfiguration)
		{
			return (int) scConfiguration.Properties["XPosDevMin"].Value;
		}

		public static int GetXPosDevMax(SmartComponent scConfiguration)
		{
			return (int) scConfiguration.Properties["XPosDevMax"].Value;
		}

		public static int GetYPosDevMin(SmartComponent scConfiguration)
		{
			return (int) scConfiguration.Properties["YPosDevMin"].Value;
		}

		public static int GetYPosDevMax(SmartComponent scConfiguration)
		{
			return (int) scConfiguration.Properties["YPosDevMax"].Value;
		}

		public static void SetItemSource(SmartComponent scConfiguration, SmartComponent scItemSource)
		{
			scConfiguration.Properties["ItemSource"].Value = scItemSource;
		}

		public static void SetPositionSource(SmartComponent scConfiguration, SmartComponent scPositionSource)
		{
			scConfiguration.Properties["PositionSource"].Value = scPositionSource;
		}

		public static void SetTriggerDistance(SmartComponent scConfiguration, double distance)
		{
			scConfiguration.Properties["TriggerDistance"].Value = distance;
		}

		public static void SetItemContainer(SmartComponent scConfiguration, IHasGraphicComponents scItemContainer)
		{
			scConfiguration.Properties["ItemContainer"].Value = scItemContainer;
		}

		public static void SetRepeat(SmartComponent scConfiguration, bool bRepeat)
		{
			scConfiguration.Properties["Repeat"].Value = bRepeat;
		}

		internal static Matrix4 GetOffset(SmartComponent scConfiguration)
		{
			var offset = Matrix4.Identity;
			Matrix4.TryParse(scConfiguration.Properties["Offset"].Value.ToString(), out offset);
			return offset;
		}

		internal static void SetOffset(SmartComponent scConfiguration, Matrix4 offset)
		{
			scConfiguration.Properties["Offset"].Value = offset.ToString();
		}

		private double GetConveyorPosition(SmartComponent scConfiguration)
		{
			return (double) scConfiguration.Properties[ConveyorPosition].Value;
		}

		/// <summary>
		/// Parses the product string on first use when no simulation start has cached the scenes.
		/// </summary>
		private static List<SceneInfo> GetSceneInfoList(SmartComponent scConfiguration)
		{
			if (!scConfiguration.StateCache.ContainsKey("SceneInfos"))
			{
				UpdateSceneInfoCache(scConfiguration);
			}
			return (List<SceneInfo>)scConfiguration.StateCache["SceneInfos"];
		}

		private static List<ProductInfo> GetProductInfoList(SmartComponent scConfiguration)
		{
			if (!scConfiguration.StateCache.ContainsKey("ProductInfos"))
			{
				return null;
			}
			return (List<ProductInfo>)scConfiguration.StateCache["ProductInfos"];
		}

		// Creates a new list of ItemInfos, copies items from list of SceneInfos with right movement start position
		// to the new list and removes it from the list of SceneInfos.
		// Furthermore the recursive product arrival may cause several SceneInfo messages.
		private static void SetProductInfoList(SmartComponent component)
		{
			// Each call moves only the first scene's products into the pending list; when Repeat
			// is set that scene goes back to the end, so the list cycles and never runs out.
			var sceneInfoList = GetSceneInfoList(component);
			if (sceneInfoList.Count == 0)
			{
				return;
			}

			var productInfoList = component.StateCache["ProductInfos"] != null ? (List<ProductInfo>)component.StateCache["ProductInfos"] : new List<ProductInfo>();
			var nextSceneInfo = sceneInfoList[0];
			for (var i = 0; i < nextSceneInfo.ProductList.Count; i++)
			{
				productInfoList.Add(nextSceneInfo.ProductList[i]);
			}

			sceneInfoList.RemoveAt(0);
			if (GetRepeat(component))
			{
				sceneInfoList.Add(nextSceneInfo);
			}
		}

		private static void HandleNewItem(SmartComponent scConfiguration)
		{
			if (scConfiguration.StateCache.Count == 0)
			{
				return;
			}

			// Adjust ObjectLocation using product info list
			var productInfoList = GetProductInfoList(scConfiguration);
			// Items are taken in FIFO order from the pending product list, and each copied item
			// consumes one entry.
			if (productInfoList.Count == 0)
			{
				return;
			}
			scConfiguration.Properties["ObjectLocation"].Value = productInfoList[0].Location;
			AdjustPosition(scConfiguration, productInfoList[0].Location);

			// Adjust ObjectOrientation using product info list
			scConfiguration.Properties["ObjectOrientation"].Value = productInfoList[0].Orientation;
			AdjustOrientation(scConfiguration, productInfoList[0].Orientation);

			// Determine wether item is rejected. Product info list overrides random rejection.
			var isAccepted = productInfoList[0].Accepted;
			// A rejection ratio above zero replaces the product's own Accepted flag with a random
			// draw.
			if (GetRejectionRatio(scConfiguration) > 0)
			{
				isAccepted = !RandomRejected(scConfiguration);
			}
			productInfoList.RemoveAt(0);

			// Get most recently copied item and set transformation (default: item of ItemSource).
			var newItem = ComponentHelper.FindSmartComponentByType(scConfiguration, "RobotStudio.Services.Modeling.BuiltIn.Source")
				.FirstOrDefault(c => c.Name == "ItemCopier").Properties["Copy"].Value as GraphicComponent;
			var calibrationFrame = (Matrix4)scConfiguration.StateCache["ReferenceCalibrationFrame"];
			// The tests use the WorkArea Frame reference (BPCS Sensor/Sensor Reference world locations 
			// are based on this frame) instead of the ItemContainer in the Product String, so we use it directly here.
			var relativeToCalibrationFrameTransform = calibrationFrame.Inverse() * GetOffset(scConfiguration);
			var objectGenerationTransform = GetObjectGenerationTransform(scConfiguration);
			newItem.Transform.GlobalMatrix = calibrationFrame * relativeToCalibrationFrameTransform * objectGenerationTransform;
			// In V6 we must also set accepted property directly on Smart component item!
			PMItemBase.SetAccepted((SmartComponent)newItem, isAccepted);

			// Hide the reject symbol of the item: in principle facility has to be provided in the item, directly in the source or
			// indirectly from the container even if item not copied in source as in the default PMItem case.
			// If the item is a  default PMItem: the RejectSymbol belongs to the hidden graphic component of PMItem.
			// If the item is another custom smart component called PMItem featuring the PMItem component as an embedded
			// one then the RejectSymbol belongs to the PMItemBase smart component, hence the more complex enumeration
			// code...
			foreach (var graphicComponent in ((SmartComponent)newItem).GraphicComponents)
			{
				if (graphicComponent is GraphicComponentGroup)
				{
					foreach (var graphicComponent2 in (graphicComponent as GraphicComponentGroup).GraphicComponents)
					{
						if (graphicComponent2 is GraphicComponent)
						{
							if ((graphicComponent2 as GraphicComponent).Name == "RejectSymbol")
							{
								(graphicComponent2 as GraphicComponent).Visible = false;
							}
							else if (graphicComponent2 is GraphicComponentGroup)
							{
								//Custom PMItem...
								foreach (var component in (graphicComponent2 as GraphicComponentGroup).GraphicComponents)
								{
									if (component is SmartComponent)
									{
										foreach (var graphicComponent3 in (component as SmartComponent).GraphicComponents)
										{
											if (graphicComponent3 is GraphicComponentGroup)
											{
												foreach (var graphicComponent4 in (graphicComponent3 as GraphicComponentGroup).GraphicComponents)
												{
													if (graphicComponent4 is GraphicComponent)
													{
														if ((graphicComponent4 as GraphicComponent).Name == "RejectSymbol")
														{
															(graphicComponent4 as GraphicComponent).Visible = false;
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
				else if (graphicComponent is SmartComponent)
				{
					//V6 hidden PMItem
					if (ComponentHelper.GetTypeName(graphicComponent as SmartComponent) == "PMItem")
					{
						PMItemBase.SetAccepted(graphicComponent as SmartComponent, isAccepted);
						foreach (var graphicComponent2 in (graphicComponent as SmartComponent).GraphicComponents)
						{
							if (graphicComponent2 is GraphicComponentGroup)
							{
								foreach (var graphicComponent3 in (graphicComponent2 as GraphicComponentGroup).GraphicComponents)
								{
									if (graphicComponent3 is GraphicComponent)
									{
										if ((graphicComponent3 as GraphicComponent).Name == "RejectSymbol")
										{
											(graphicComponent3 as GraphicComponent).Visible = false;
										}
										else if (graphicComponent3 is GraphicComponentGroup)
										{
											//Custom PMItem...
											foreach (var component in (graphicComponent3 as GraphicComponentGroup).GraphicComponents)
											{
												if (component is SmartComponent)
												{
													foreach (var graphicComponent4 in (component as SmartComponent).GraphicComponents)
													{
														if (graphicComponent4 is GraphicComponentGroup)
														{
															foreach (var graphicComponent5 in (graphicComponent4 as GraphicComponentGroup).GraphicComponents)
															{
																if (graphicComponent5 is GraphicComponent)
																{
																	if ((graphicComponent5 as GraphicComponent).Name == "RejectSymbol")
																	{
																		(graphicComponent5 as GraphicComponent).Visible = false;
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		// Calculates a new orientation for the item, considering the orientation deviations.
		private static void AdjustOrientation(SmartComponent scConfiguration, Vector3 defaultOrientation)
		{
			// With stability S the deviation applies when a draw from 0 to 99 is at least S: S =
			// 100 never deviates, S = 0 always does.
			if (RandomStability(MaxStabilityNumber) >= GetOrientationStability(scConfiguration))
			{
				var deviation = RandomDeviation(GetZOriDevMin(scConfiguration), GetZOriDevMax(scConfiguration));
				var orientation = defaultOrientation;
				// The deviation is configured in degrees and added to the Z Euler angle in
				// radians; 90 gives about 1.5708.
				var deltaAngle = Math.PI * deviation / 180;
				var quaternion = new Quaternion(orientation.x, orientation.y, orientation.z + deltaAngle);
				scConfiguration.Properties["ObjectOrientation"].Value = quaternion.EulerXYZ;
			}
		}

		// Calculates a new position for the item, considering the movement and position deviations.
		private static void AdjustPosition(SmartComponent scConfiguration, Vector3 defaultPosition)
		{
			var position = defaultPosition;
			// Shifts the item by the conveyor travel since the last trigger baseline, so an item
			// created late still lands where it would have been.
			position.x += (double)scConfiguration.Properties[ConveyorPosition].Value - (double)scConfiguration.StateCache["LastConveyorPosition"];
			if (RandomStability(MaxStabilityNumber) >= GetPositionStability(scConfiguration))
			{
				var offsetX = RandomDeviation(GetXPosDevMin(scConfiguration), GetXPosDevMax(scConfiguration));
				var offsetY = RandomDeviation(GetYPosDevMin(scConfiguration), GetYPosDevMax(scConfiguration));
				// Position deviations are configured in millimetres and converted to metres: 5
				// becomes 0.005.
				position.x += offsetX / 1000f;
				position.y += offsetY / 1000f;
			}

			scConfiguration.Properties["ObjectLocation"].Value = position;
		}

		private static bool RandomRejected(SmartComponent scConfiguration)
		{
			// A ratio of 30 rejects draws 0 to 29, about 30 percent of items.
			return RandomStability(MaxStabilityNumber) < GetRejectionRatio(scConfiguration);
		}

		private void ResetStateCache(SmartComponent scConfiguration)
		{
			scConfiguration.StateCache.Clear();
		}

		// Reads the products from the Product string and inserts missing empty scenes
		// In V6 does not any longer generate SceneInfo message.
		private static void UpdateSceneInfoCache(SmartComponent scConfiguration)
		{
			if (!scConfiguration.StateCache.ContainsKey("SceneInfos"))
			{
				scConfiguration.StateCache.Add("SceneInfos", new List<SceneInfo>());
			}

			// Products are separated by ';', and empty entries are dropped, so a trailing
			// separator is harmless.
			var productStringList = ((string)scConfiguration.Properties["ProductInfos"].Value).Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			var productInfoList = new List<ProductInfo>();
			try
			{
				foreach (var productString in productStringList)
				{
					var productInfo = new ProductInfo(productString);
					productInfoList.Add(productInfo);
				}
			}
			catch
			{
				// On a parse error, products read before the bad entry are kept, and the rest are
				// skipped.
				ComponentHelper.LogError("Wrong format of product string for '{0}'!", scConfiguration.DisplayName);
			}
			var sceneInfoList = GetSceneInfoList(scConfiguration);
			var triggerDistance = GetTriggerDistance(scConfiguration);
			// Sorting ensures enough lead time even if the start arrival times are not set by starting from the nearest item.
			// In some cases the order of items may not be increasing anymore due to the additional empty scene query
			// that guarantees minimum lead time, but a sorting is still a better, more robust solution:
			productInfoList.Sort();
			var lastEmptyScene = 0;
			while (productInfoList.Count > 0)
			{
				var nextEmptyScene = 0;
				var sceneInfo = new SceneInfo();
				//'downward' sorting
				for (var k = productInfoList.Count - 1; k >= 0; k--)
				{
					// Products at x of zero or more fit the current scene; negative x lies
					// upstream and needs empty scenes in front of it.
					if (productInfoList[k].Location.x >= 0)
					{
						sceneInfo.AddProductInfo(productInfoList[k]);
						productInfoList.RemoveAt(k);
					}
					else if (-productInfoList[k].Location.x <= triggerDistance)
					{
						//Located into the starting hole
						//Next calculations should be made with trigger distance instead of step length
						nextEmptyScene = (int)(-productInfoList[k].Location.x / GetTriggerDistance(scConfiguration)) + 1;
						//Create empty scenes as needed if they were not already generated in previous loop
						for (var l = 1; l < (nextEmptyScene - lastEmptyScene); l++)
						{
							sceneInfoList.Add(new SceneInfo());
						}
						lastEmptyScene = nextEmptyScene;
						//Edit V6 relative x displacement to create the correct one without the state cache anymore
						//x correspond to a displacement of nexEmptyScene * trigger distance since the generator generates an
						//empty scene message at conveyor start if no other message is received by this instant
						double xVal = nextEmptyScene * GetTriggerDistance(scConfiguration) + productInfoList[k].Location.x;
						double yVal = productInfoList[k].Location.y;
						double zVal = productInfoList[k].Location.z;
						productInfoList[k].Location = new Vector3(xVal, yVal, zVal);
						sceneInfo.AddProductInfo(productInfoList[k]);
						productInfoList.RemoveAt(k);
					}
					else
					{
						// A product beyond the current window widens the window by one trigger
						// distance and restarts the scan on the next pass of the while loop.
						triggerDistance += GetTriggerDistance(scConfiguration);
						break;
					}
				}
				if (sceneInfo.ProductList.Count != 0)
				{
					sceneInfoList.Add(sceneInfo);
				}
			}
		}

		private void GenerateNewItems(SmartComponent component)
		{
			// Generate items depending on amount of stability.
			var stability = GetStability(component);
			// The count is captured before the loop; each rejected draw removes the first pending
			// product, and accepted draws leave theirs for HandleNewItem.
			var count = GetProductInfoList(component).Count;
			for(var i = 0; i < count; i++)
			{
				if (random.Next(MaxStabilityNumber) < stability)
				{
					component.IOSignals[GenerateItems].Value = 1;
				}
				else
				{
					GetProductInfoList(component).RemoveAt(0);
				}
			}
		}

		private static int RandomStability(int max)
		{
            if (max >= MinStabilityNumber)
            {
               // Random.Next(max) excludes max; a max of 0 returns 0.
               return random.Next(max);
            }
            return 0;
        }
        
        private static int RandomDeviation(int min, int max)
		{
            if (min <= max)
            {
               // Random.Next(min, max) excludes max, so a range of -5 to 5 yields -5 to 4, and
               // equal bounds always yield min.
               return random.Next(min, max);
            }
            return 0;
        }
    }
}
