/*
 * Carries one item's identifier, pose and extra tag, level and value fields; Scene.CreateXMLBody
 * writes each property as an XML element.
 */
using ABB.Robotics.Math;
using PickMasterPP.Common;

using System;

namespace PickMasterSimulation.Modeling.RIS2
{
	public class ItemPosition
	{
		/// <summary>
		/// Location and Rotation start as zero vectors, so a position built from only an id still
		/// has a pose.
		/// </summary>
		private ItemPosition()
		{
			Location = new Vector3();
			Rotation = new Vector3();
		}

		public ItemPosition(Guid id) : this()
		{
			Id = id;
		}

		public Guid Id { get; set; }
		public Vector3 Location { get; set; }
		public Vector3 Rotation { get; set; }
		public int Level { get; set; }
		public int Tag { get; set; }
		public double Val1 { get; set; }
		public double Val2 { get; set; }
		public double Val3 { get; set; }
		public double Val4 { get; set; }
		public double Val5 { get; set; }
	}
}
