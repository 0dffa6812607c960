/*
 * Renames every PotentialNames object under this one using the splat map pixel beneath its world
 * XZ position. The pixel's dominant channel, or a forced color, selects one of four name lists.
 * Suffixes and ordinal descriptors keep names apart from each other and from every scene object
 * name. The nameHistory table lives only for one Generate call.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityScript.Lang;
using Boo.Lang;
using Boo.Lang.Runtime;

[System.Serializable]
public class SplatObjectNamer : MonoBehaviour
{
	public Texture2D splatMap;
	public Hashtable nameHistory;
	public float radius;
	
	public SplatObjectNamer ()
	{
		// radius is the half-width of the square world area that is stretched over the splat map.
		this.radius = 32000f;
	}

	public virtual void Generate ()
	{
		nameHistory = new Hash();
		
		var gameObjectsArr = (GameObject[])FindObjectsOfType(typeof(GameObject));
		var i = 0;
		var len = gameObjectsArr.Length;
		while (i < len)
		{
			// Every existing scene name is seeded as true, so drawing an existing name triggers a
			// suffix below.
			nameHistory[gameObjectsArr[i].name] = true;
			i = i + 1;
		}
		
		GameObject go;
		Transform trans;
		var arr = (PotentialNames[])GetComponentsInChildren(typeof(PotentialNames));
		int u = 0, v = arr.Length;
		while (u < v)
		{
			trans = arr[u].transform;
			if (!arr[u])
			{
				u = u + 1;
				continue;
			}
			
			// The world range -radius..radius maps to 0..width. With radius 32000 and width 512, x
			// = 16000 gives (48000/64000) × 512 = 384.
			var mX = (int)((trans.position.x + radius) / (radius * 2) * splatMap.width);
			var mY = (int)((trans.position.z + radius) / (radius * 2) * splatMap.height);
			var pixelColor = splatMap.GetPixel(mX, mY);
			string[] names = null;
			
			// useColor picks a list outright; otherwise the strictly dominant channel does. Ties,
			// and forced colors that match none, fall through to blackNames.
			if (arr[u].useColor == Color.red || 
			   (!arr[u].forceColor && pixelColor.r > pixelColor.b && pixelColor.r > pixelColor.g))
				names = arr[u].redNames;
			else if (arr[u].useColor == Color.green || 
			   (!arr[u].forceColor && pixelColor.g > pixelColor.b && pixelColor.g > pixelColor.r))
				names = arr[u].greenNames;
			else if (arr[u].useColor == Color.blue ||
			   (!arr[u].forceColor && pixelColor.b > pixelColor.g && pixelColor.b > pixelColor.r))
				names = arr[u].blueNames;
			else
				names = arr[u].blackNames;
			
			var histI = 0;
			var newName = names[UnityEngine.Random.Range(0, names.Length)];
			
			// A suffix is added when forced or when the drawn name was already seen.
			if (arr[u].forceSuffix || RuntimeServices.ToBool(nameHistory[newName]))
				if (arr[u].suffixes != null && arr[u].suffixes.Length > 0)
					newName += arr[u].joinString + arr[u].suffixes[UnityEngine.Random.Range(0, arr[u].suffixes.Length)];
			
			if (RuntimeServices.ToBool(nameHistory[newName]))
			{
				if (RuntimeServices.ToBool(nameHistory[newName]))
					histI = RuntimeServices.UnboxInt32(nameHistory[newName]);
				
				// On a name's second use, the earlier object found by that name gets
				// ordinalDescriptors[0], the new one gets ordinalDescriptors[1], and the count
				// becomes 2.
				if (histI > 0)
				{
					if (histI == 1)
					{
						go = GameObject.Find(newName);
						if (go) 
							go.transform.name = go.transform.name + " " + arr[u].ordinalDescriptors[0];
					}
					
					nameHistory[newName] = histI + 1;
					newName += " " + arr[u].ordinalDescriptors[histI];
				}
			}
			else
			{
				// A first use records a count of 1.
				nameHistory[newName] = histI + 1;
			}

			trans.name = newName;
			u = u + 1;
		}
		
		// The table is dropped, so the next Generate rebuilds it from the scene.
		nameHistory = null;
	}

	public void Main ()
	{
	}

}
