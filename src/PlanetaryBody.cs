using System;

/// <summary>
/// A body placed in a galactic sector by the galaxy editor.
/// </summary>
[Serializable]
public class PlanetaryBody
{
}
