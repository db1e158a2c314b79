/*
 * Pairs a name with a Guid identifier, both set by the public constructor.
 */
using System;

namespace PickMasterSimulation.Modeling.RIS2
{
	public class PositionSource
	{
		private PositionSource() { }

		public PositionSource(string name, Guid id) : this()
		{
			Name = name;
			Id = id;
		}

		public string Name { get; set; }
		public Guid Id { get; set; }
	}
}
