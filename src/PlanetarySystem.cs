/*
 * Builds planets from a property-list text asset in which each key names a location and each value
 * holds a position string. PopulateSystem creates one planetPrefab per entry under this transform,
 * scales its position down, and points its Nameplate at this object's name.
 */
using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class PlanetarySystem : MonoBehaviour
{
	public TextAsset systemListFile;

	public Transform planetPrefab;

	public virtual void PopulateSystem()
	{
		// Without a list file the method does nothing.
		if (systemListFile)
		{
			Hashtable locationList = new Boo.Lang.Hash();
			var component = (Nameplate)((Component)((Component)this).transform).GetComponent(typeof(Nameplate));
			if (PropertyListSerializer.LoadPlistFromText(systemListFile.text, locationList))
			{
				var enumerator =  UnityRuntimeServices.GetEnumerator(locationList.Keys);
				while (enumerator.MoveNext())
				{
					object item = enumerator.Current;
					// Keys that are not strings are coerced to text before they name the new
					// planet.
					var locationName = (string)((!(item is string)) ? ((string)RuntimeServices.Coerce(item, typeof(string))) : item);
					Transform locationPrefab = UnityEngine.Object.Instantiate<Transform>(planetPrefab, Vector3.zero, Quaternion.identity);
					((UnityEngine.Object)locationPrefab).name = locationName;
					UnityRuntimeServices.Update(enumerator, locationName);
					locationPrefab.parent = ((Component)this).transform;
					Transform planetTransform = locationPrefab;
			        string positionText = (string) ((!(locationList[locationName] is string)) ? ((string)RuntimeServices.Coerce(locationList[locationName], typeof(string))) : locationList[locationName]);
					// Positions are divided by 1000, so a parsed (5000, 0, -2000) becomes the
					// local position (5, 0, -2).
					planetTransform.localPosition = (Vector3)(PropertyListSerializer.Vector3FromString(positionText) / 1000f);
					UnityRuntimeServices.Update(enumerator, locationName);
					var nameplate = (Nameplate)((Component)locationPrefab).GetComponent(typeof(Nameplate));
					// Every planet's nameplate takes this system's object name as its level to
					// load, and uses zoom level 4.
					nameplate.loadLevelName = (string)((UnityEngine.Object)((Component)this).transform).name;
					nameplate.zoomLevel = 4;
				}
				return;
			}
			else
			{
				// A parse failure is only logged, and no planets are created.
				Debug.LogWarning("Could not load system list file " + ((UnityEngine.Object)systemListFile).name);
			}
		}
	}

	public virtual void Main()
	{
	}
}
