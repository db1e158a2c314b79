/*
 * Gathers item positions, a position source id and a project path, and turns them into an indented
 * UTF-8 XML document. CreateXMLBody writes a Project element holding the path, the source id and a
 * Scene element with one Position element per item. Lengths are multiplied by 1000 and angles are
 * converted from SI into the first measuring unit of the built-in angle quantity. All numbers are
 * written with the invariant culture, so decimals always use a point.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace PickMasterSimulation.Modeling.RIS2
{
	public class Scene
	{
		public Scene(string projectPath, ItemPosition[] positions, Guid positionSourceId)
		{
			// The list is new, but it holds the same ItemPosition objects as the caller's array,
			// so changes to an object show in both.
			Positions = new List<ItemPosition>(positions);
			PositionSourceId = positionSourceId;
			ProjectPath = projectPath;
		}

		public List<ItemPosition> Positions { get; set; }
		public Guid PositionSourceId { get; set; }
		public string ProjectPath { get; set; }

		internal string CreateXMLBody()
		{
			string body;
			// Exchanges parameters with TCP/IP XML interface
			const double M2MM = 1000;
			var provider = CultureInfo.InvariantCulture;
			var quantity = Quantity.GetBuiltinQuantity(BuiltinQuantity.Angle);
            // The XML is written as UTF-8, the encoding PMHelper sends and the declaration names.
            using (var stream = new MemoryStream())
			{
				// UTF8Encoding(false) writes no byte order mark, so the string decoded below
				// begins with the XML declaration rather than a BOM character.
				using (var xmlWriter = new XmlTextWriter(stream, new UTF8Encoding(false)))
				{
					xmlWriter.Formatting = Formatting.Indented;
					xmlWriter.WriteStartDocument();
					xmlWriter.WriteStartElement("Project");
					xmlWriter.WriteElementString("ProjectPath", ProjectPath);
					xmlWriter.WriteElementString("PositionSource", PositionSourceId.ToString());
					xmlWriter.WriteStartElement("Scene");
					foreach (var position in Positions)
					{
						// Each coordinate is scaled by M2MM, for example an x of 0.25 becomes 250.
						var location = position.Location * M2MM;
						var rotation = new Vector3(
							quantity.MeasuringUnits[0].ConvertFromSI(position.Rotation.x),
							quantity.MeasuringUnits[0].ConvertFromSI(position.Rotation.y),
							quantity.MeasuringUnits[0].ConvertFromSI(position.Rotation.z));
						xmlWriter.WriteStartElement("Position");
						xmlWriter.WriteElementString("Item", position.Id.ToString());
						xmlWriter.WriteElementString("XPos", location.x.ToString(provider));
						xmlWriter.WriteElementString("YPos", location.y.ToString(provider));
						xmlWriter.WriteElementString("ZPos", location.z.ToString(provider));
						xmlWriter.WriteElementString("XAngle", rotation.x.ToString(provider));
						xmlWriter.WriteElementString("YAngle", rotation.y.ToString(provider));
						xmlWriter.WriteElementString("ZAngle", rotation.z.ToString(provider));
						xmlWriter.WriteElementString("Tag", position.Tag.ToString(provider));
						xmlWriter.WriteElementString("Level", position.Level.ToString(provider));
						xmlWriter.WriteElementString("Val1", position.Val1.ToString(provider));
						xmlWriter.WriteElementString("Val2", position.Val2.ToString(provider));
						xmlWriter.WriteElementString("Val3", position.Val3.ToString(provider));
						xmlWriter.WriteElementString("Val4", position.Val4.ToString(provider));
						xmlWriter.WriteElementString("Val5", position.Val5.ToString(provider));
						xmlWriter.WriteEndElement();
					}
					xmlWriter.WriteEndElement();
					xmlWriter.WriteEndElement();
					xmlWriter.WriteEndDocument();
					xmlWriter.Flush();
					// The bytes are read only after Flush, so all buffered output is in the
					// stream, then decoded back into a string for the request body.
					body = Encoding.UTF8.GetString(stream.ToArray());
				}
			}
			return body;
		}
	}

	public enum SimPositionLevel { SimPosAccepted, SimPosRejected }
}
