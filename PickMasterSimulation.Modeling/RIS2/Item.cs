/*
 * Holds a name and a Guid identifier, both set by the public constructor.
 */
using System;

namespace PickMasterSimulation.Modeling.RIS2
{
	public class Item
	{
		private Item() { }

		public Item(string name, Guid id) : this()
		{
			Name = name;
			Id = id;
		}

		public Guid Id { get; set; }

		public string Name { get; set; }
	}
}
