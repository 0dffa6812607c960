/*
 * Scatters star prefabs over a square of side 2*radius centred on this object, using splatMap
 * brightness as the spawn chance for each grid cell, then gives each star its stations, planets
 * and moons. Generate walks the grid, instantiates one star per accepted cell under this transform
 * and hands it to SpawnPotentialPlanets, which recurses into each new planet to add moons. The
 * factionMap colour at the cell, matched against colors, picks the PlanetSet that stations come
 * from. The counters stationIndex and x feed object names, and Generate resets only stationIndex.
 */
using UnityEngine;

public class GalaxyMaker : MonoBehaviour {

    public Texture2D splatMap;
    public Texture2D densityMap;
    public Transform[] redSet;
    public Transform[] greenSet;
    public Transform[] blueSet;
    public float radius = 4000.0f;
    public float spacing = 0.05f;
    public int zoomLevel;
    public float thickness = 0.05f;
    public bool isDebris;
    
    /// <summary>
    /// Running count of planets and moons made across all calls, appended to their names; Generate
    /// never resets it.
    /// </summary>
    private int x;
    
    public StationaryUnitSpawner stationSpawner;
    public int stationIndex;
    public float stationChance = 0.05f;
    public Texture2D factionMap;
    public Color[] colors;
    public PlanetSet[] stationSets;
    
    /// <summary>
    /// The grid step is gap = radius*spacing, so with the defaults 4000*0.05 = 200, and tx and ty
    /// run -3800, -3600 … 3800, giving 39 cells per axis. Each cell maps to a texel by scaling
    /// (t+radius)/(2*radius) to the texture size: tx = -3800 on a 512-wide map gives 0.025*512 =
    /// 12.8, floored to column 12.
    /// </summary>
    public void Generate () {
        stationIndex = 0;
        float gap = radius * spacing;
        int index = 0;
        for (float tx = -radius + gap; tx < radius; tx += gap) {
            int rx = Mathf.FloorToInt(((tx + radius) / (radius * 2) * splatMap.width));
            int sx = Mathf.FloorToInt(((tx + radius) / (radius * 2) * factionMap.width));
            for (float ty = -radius + gap; ty < radius; ty += gap) {
                int ry = Mathf.FloorToInt(((ty + radius) / (radius * 2) * splatMap.height));
                Color color = splatMap.GetPixel(rx, ry);
                // Black texels (grayscale 0) never hold a star, and skipping them here also skips
                // the faction lookup.
                if (color.grayscale == 0) continue;
                int sy = Mathf.FloorToInt(((ty + radius) / (radius * 2) * factionMap.height));
                Color factionColor = factionMap.GetPixel(sx, sy);
                PlanetSet stationSet = null;
                // Every entry is checked, so if two entries of colors equal the texel, the later
                // index wins. No match leaves stationSet null, and the cell then gets no station.
                // stationSets must be at least as long as colors.
                for (int pi = 0; pi < colors.Length; pi++) {
                    Color c = colors[pi];
                    if (c == factionColor) stationSet = stationSets[pi];
                }
                float chance = 0.0f;
                Transform[] planets = null;
                planets = redSet;
                // Brightness is the spawn probability: a texel of grayscale 0.3 keeps about 30% of
                // its cells.
                chance = color.grayscale;
                if (planets.Length == 0) continue;
                if (Random.value > chance) continue;
                Transform planet = planets[Random.Range(0, planets.Length)];
                // Vertical spread is ±radius*thickness/2, which is ±100 with the defaults.
                // Horizontal jitter of ±gap/3 (about ±66.7) keeps each star inside its own cell.
                float y = Random.Range(-radius * (thickness / 2), radius * (thickness / 2));
                float zOffset = Random.Range(-gap / 3, gap / 3);
                float xOffset = Random.Range(-gap / 3, gap / 3);
                Transform instance = Instantiate(planet, Vector3.zero, Quaternion.identity);
                instance.name = planet.name + " " + index;
                instance.parent = transform;
                // Coordinates are floored to whole units, and the grid's ty axis becomes local z.
                instance.localPosition = new Vector3(Mathf.Floor(tx + zOffset), Mathf.Floor(y), Mathf.Floor(ty + xOffset));
                // Debris gets a random scale from 0.25 to 2.5 and random x and z rotations. Each
                // axis is written by reading back the current euler angles, so the other axes keep
                // their values.
                if (isDebris) {
                    instance.localScale *= Random.Range(0.25f, 2.5f);
                    float euler = Random.value * 360;
                    Quaternion quat = instance.rotation;
                    Vector3 eulerAngles = quat.eulerAngles;
                    eulerAngles.x = euler;
                    quat.eulerAngles = eulerAngles;
                    instance.rotation = quat;
                    euler = Random.value * 360;
                    quat = instance.rotation;
                    eulerAngles = quat.eulerAngles;
                    eulerAngles.z = euler;
                    quat.eulerAngles = eulerAngles;
                    instance.rotation = quat;
                }
                Nameplate nameplate = instance.GetComponent<Nameplate>();
                nameplate.type = NameplateType.Star;
                // About 5% of stars show from zoomLevel, 7.5% from zoomLevel+1 and the other 87.5%
                // from zoomLevel+2.
                if (nameplate) {
                    float val = Random.value;
                    if (val >= 0.95f) nameplate.zoomLevel = zoomLevel;
                    else if (val >= 0.875f) nameplate.zoomLevel = zoomLevel + 1;
                    else nameplate.zoomLevel = zoomLevel + 2;
                }
                // The star passes itself as both instance and star at level 4. The recursion then
                // makes planets at level 4 and moons at level 5, and stops at 6.
                SpawnPotentialPlanets(instance, 4, instance, stationSet);
                index++;
            }
        }
    }
    
    /// <summary>
    /// The zoomLevel parameter hides the field of the same name. instance must carry a Nameplate,
    /// and without a PotentialPlanets component nothing is added. Children are placed in instance's
    /// local space and then reparented to star, which keeps their world position, so moons sit
    /// beside their planet but hang directly under the star.
    /// </summary>
    public void SpawnPotentialPlanets (Transform instance, int zoomLevel, Transform star, PlanetSet stationSet) {
        Nameplate ownPlate = instance.GetComponent<Nameplate>();
        float distance;
        PotentialPlanets potential = instance.GetComponent<PotentialPlanets>();
        if (potential) {
            if (potential.decorations != null && potential.decorations.Length > 0 && Random.value < potential.decorationChance) {
                Nameplate nameplate = instance.GetComponent<Nameplate>();
                nameplate.spawnDecoration = potential.decorations[Random.Range(0, potential.decorations.Length)];
            }
            // Each body, star or planet, gets at most one station, with probability stationChance
            // (5% by default), drawn from the faction's set.
            if (stationSet && stationSet.planets.Length > 0 && Random.value < stationChance) {
                stationIndex++;
                Transform station_ = stationSet.planets[Random.Range(0, stationSet.planets.Length)];
                GameObject station = new GameObject();
                station.transform.parent = instance;
                station.transform.localPosition = Vector3.zero;
                station.name = station_.name + " " + stationIndex;
                station.layer = instance.gameObject.layer;
                // The station's orbit shrinks with its host: 0.35 around a star, 0.035 around a
                // planet, 0.005 otherwise.
                if (ownPlate.type == NameplateType.Star) distance = 0.35f;
                else if (ownPlate.type == NameplateType.Planet) distance = 0.035f;
                else distance = 0.005f;
                // Two non-negative random components, once normalised, give a direction in one
                // quadrant. The two coin flips spread it over all four quadrants, and the scaling
                // sets the radius.
                Vector2 j = new Vector2(Random.value, Random.value);
                j.Normalize();
                j *= distance;
                if (Random.value < 0.5f) j.x *= -1;
                if (Random.value < 0.5f) j.y *= -1;
                Vector3 stationPosition = station.transform.localPosition;
                stationPosition.x = j.x;
                stationPosition.z = j.y;
                if (ownPlate.type == NameplateType.Star) {
                    stationPosition.y = Random.value * 0.25f - 0.125f;
                } else {
                    stationPosition.y = Random.value * 0.025f - 0.0125f;
                }
                station.transform.localPosition = stationPosition;
                station.transform.parent = star;
                Nameplate nameplate = station.AddComponent<Nameplate>();
                nameplate.type = NameplateType.Station;
                nameplate.spawnStation = station_;
                nameplate.loadLevelName = ownPlate.loadLevelName;
                nameplate.zoomLevel = zoomLevel;
                nameplate.parentPlate = ownPlate;
                PotentialNames stationNames = stationSet.GetComponent<PotentialNames>();
                if (stationNames) {
                    PotentialNames copyStationNames = station.AddComponent<PotentialNames>();
                    copyStationNames.redNames = stationNames.redNames;
                    copyStationNames.greenNames = stationNames.greenNames;
                    copyStationNames.blueNames = stationNames.blueNames;
                    copyStationNames.blackNames = stationNames.blackNames;
                    copyStationNames.suffixes = stationNames.suffixes;
                    copyStationNames.ordinalDescriptors = stationNames.ordinalDescriptors;
                    copyStationNames.joinString = stationNames.joinString;
                    copyStationNames.forceSuffix = stationNames.forceSuffix;
                    copyStationNames.forceColor = stationNames.forceColor;
                    copyStationNames.useColor = stationNames.useColor;
                }
            }
            // Level 6 and deeper gets no children, which bounds the recursion, though the station
            // above is still rolled.
            if (zoomLevel >= 6) return;
            if (potential.maxPlanets == 0) return;
            // A float Range over [min, max+1], floored, gives the count: with min 2 and max 4 it
            // draws 2.0–5.0 and yields 2, 3 or 4 except on an exact 5.0.
            float num = Random.Range(potential.minPlanets * 1.0f, potential.maxPlanets * 1.0f + 1.0f);
            num = Mathf.Floor(num);
            for (int i = 0; i < num; i++) {
                x++;
                // setIndex = i/num walks through planetSets in order, so inner bodies come from
                // earlier sets: with num 4 and two sets, ts is 0, 0.5, 1 and 1.5, picking sets 0,
                // 0, 1 and 1.
                float setIndex = i * 1f / (num * 1f);
                float ts = Mathf.Lerp(0, potential.planetSets.Length, setIndex);
                PlanetSet planetSet = potential.planetSets[(int)ts];
                Transform planet = planetSet.planets[Random.Range(0, planetSet.planets.Length)];
                GameObject newPlanet = new GameObject();
                newPlanet.transform.parent = instance;
                newPlanet.transform.localPosition = Vector3.zero;
                newPlanet.name = planet.name + " " + x;
                newPlanet.layer = instance.gameObject.layer;
                // The orbit grows with setIndex: around a star it is 0.5 + setIndex, giving 0.5,
                // 0.75, 1.0 and 1.25 for four planets. Around a planet it is one tenth of that.
                if (ownPlate.type == NameplateType.Star) distance = Mathf.Lerp(0.5f, 1.5f, setIndex);
                else distance = Mathf.Lerp(0.05f, 0.15f, setIndex);
                Vector2 k = new Vector2(Random.value, Random.value);
                k.Normalize();
                k *= distance;
                if (Random.value < 0.5f) k.x *= -1;
                if (Random.value < 0.5f) k.y *= -1;
                Vector3 planetPosition = newPlanet.transform.localPosition;
                planetPosition.x = k.x;
                planetPosition.z = k.y;
                if (instance == star) {
                    planetPosition.y = Random.value * 0.5f - 0.25f;
                } else {
                    planetPosition.y = Random.value * 0.05f - 0.025f;
                }
                newPlanet.transform.localPosition = planetPosition;
                newPlanet.transform.parent = star;
                Nameplate nameplate = newPlanet.AddComponent<Nameplate>();
                if (ownPlate.type == NameplateType.Star) nameplate.type = NameplateType.Planet;
                else nameplate.type = NameplateType.Moon;
                nameplate.loadLevelName = ownPlate.loadLevelName;
                nameplate.zoomLevel = zoomLevel;
                nameplate.spawnPrefab = planet;
                nameplate.parentPlate = ownPlate;
                PotentialNames planetNames = planetSet.GetComponent<PotentialNames>();
                if (planetNames) {
                    PotentialNames copyPlanetNames = newPlanet.AddComponent<PotentialNames>();
                    copyPlanetNames.redNames = planetNames.redNames;
                    copyPlanetNames.greenNames = planetNames.greenNames;
                    copyPlanetNames.blueNames = planetNames.blueNames;
                    copyPlanetNames.blackNames = planetNames.blackNames;
                    copyPlanetNames.suffixes = planetNames.suffixes;
                    copyPlanetNames.ordinalDescriptors = planetNames.ordinalDescriptors;
                    copyPlanetNames.joinString = planetNames.joinString;
                    copyPlanetNames.forceSuffix = planetNames.forceSuffix;
                    copyPlanetNames.forceColor = planetNames.forceColor;
                    copyPlanetNames.useColor = planetNames.useColor;
                }
                // Gives one colour per shared material of the prefab. Materials without _Color get
                // white; the others get their colour with r, g and b each shifted by up to ±0.075
                // and alpha kept.
                var colors = new UnityScript.Lang.Array();
                for (int j = 0; j < planet.GetComponent<Renderer>().sharedMaterials.Length; j++) if (!planet.GetComponent<Renderer>().sharedMaterials[j].HasProperty("_Color")) colors.Add(Color.white);
                else {
                    Color color = default(Color);
                    color.r = planet.GetComponent<Renderer>().sharedMaterials[j].color.r + Random.value * 0.15f - 0.075f;
                    color.g = planet.GetComponent<Renderer>().sharedMaterials[j].color.g + Random.value * 0.15f - 0.075f;
                    color.b = planet.GetComponent<Renderer>().sharedMaterials[j].color.b + Random.value * 0.15f - 0.075f;
                    color.a = planet.GetComponent<Renderer>().sharedMaterials[j].color.a;
                    colors.Add(color);
                }
                nameplate.colors = (Color[])colors.ToBuiltin(typeof(Color));
                // Copying PotentialPlanets onto the new object is what lets the recursive call
                // below find it and add moons; without it the planet stays bare.
                PotentialPlanets potentialPlanets = planetSet.GetComponent<PotentialPlanets>();
                if (potentialPlanets) {
                    PotentialPlanets copyPotentialPlanets = newPlanet.AddComponent<PotentialPlanets>();
                    copyPotentialPlanets.minPlanets = potentialPlanets.minPlanets;
                    copyPotentialPlanets.maxPlanets = potentialPlanets.maxPlanets;
                    copyPotentialPlanets.planetSets = potentialPlanets.planetSets;
                    copyPotentialPlanets.decorations = potentialPlanets.decorations;
                    copyPotentialPlanets.decorationChance = potentialPlanets.decorationChance;
                }
                SpawnPotentialPlanets(newPlanet.transform, zoomLevel + 1, star, stationSet);
            }
        }
    }
    
}
