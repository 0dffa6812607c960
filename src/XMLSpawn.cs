/*
 * Reads an XML file at Start and, for each coords element, spawns the prefab as a child of this
 * object at the position in its x, y and z attributes.
 */
using System;
using System.Xml;
using UnityEngine;

[Serializable]
public class XMLSpawn : MonoBehaviour
{
	public string xmlPath;
	public Transform prefab;

	public XMLSpawn() { xmlPath = "Assets/YourFile.xml"; }

	public virtual void Start()
	{
		XmlTextReader reader = new XmlTextReader(xmlPath);
		while (reader.Read())
		{
			if (reader.NodeType == XmlNodeType.Element && reader.Name == "coords") // Node name
			{
				string x = reader.GetAttribute("x"); // Attributes
				string y = reader.GetAttribute("y");
				string z = reader.GetAttribute("z");

				// A missing attribute yields null, which Convert.ToSingle turns into 0.
				Vector3 coordinates = new Vector3(Convert.ToSingle(x), Convert.ToSingle(y), Convert.ToSingle(z));

				Transform instance = Instantiate(this.prefab, Vector3.zero, Quaternion.identity) as Transform;
				instance.parent = this.transform;
				instance.localPosition = coordinates;
				instance.gameObject.layer = 8;
			}
		}
	}
}
