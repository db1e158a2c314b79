/*
 * SceneInfo pairs a scene number with a list of ProductInfo entries. Each ProductInfo parses one
 * space-separated text record into an accepted flag, a location and an orientation, and compares
 * by location x so a list can be sorted along that axis.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.Math;

namespace PickMasterSimulation.Modeling
{
	class SceneInfo
	{
		public int SceneNumber { get; set; }

		public List<ProductInfo> ProductList{
            get { return m_productList; }
            set { m_productList = value; }
        }

		internal void AddProductInfo( ProductInfo productInfo )
		{
			m_productList.Add(productInfo);
		}

		List<ProductInfo> m_productList = new List<ProductInfo>();
	}

	class ProductInfo : IComparable
	{
		internal const string PositionSeparator = ";";
		const string ElementSeparator = " ";

		internal ABB.Robotics.Math.Vector3 Location { get; set; }
		internal ABB.Robotics.Math.Vector3 Orientation { get; set; }
		internal bool Accepted { get; set; }

		internal ProductInfo( string productString )
		{
			CultureInfo info = System.Globalization.CultureInfo.InvariantCulture;
			NumberStyles style = System.Globalization.NumberStyles.Float;

			int i = 0;
			// Doubled spaces yield empty tokens that fail to parse, and fewer than eight tokens
			// throws IndexOutOfRangeException.
			string[] productInfo = productString.Split(ElementSeparator.ToCharArray());
            // The leading integer is checked but discarded, so "3 True 1.5 2 0 0 0 90" gives
            // Location (1.5, 2, 0) and Orientation (0, 0, 90).
            int.Parse(productInfo[i++], NumberStyles.Integer, info);
            Accepted = bool.Parse(productInfo[i++]);
            Location = new Vector3(double.Parse(productInfo[i++], style, info), double.Parse(productInfo[i++], style, info), double.Parse(productInfo[i++], style, info));
            Orientation = new Vector3(double.Parse(productInfo[i++], style, info), double.Parse(productInfo[i++], style, info), double.Parse(productInfo[i++], style, info));
		}

        public int CompareTo(object obj)
        {
            // A non-ProductInfo argument throws InvalidCastException.
            var to = (ProductInfo)obj;

            return Location.x.CompareTo(to.Location.x);
        }
    }
}
