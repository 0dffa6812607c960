/*
 * Pulses a material's _TintColor between its starting color and black, and fades it to black while
 * the nearby TakeDamage unit is disabled.
 */
using System;
using UnityEngine;

[Serializable]
public class Pulsate : MonoBehaviour
{
    public float fadeSpeed = 5;
    TakeDamage td;
    Material material;
    public Color originalColor;
    public int materialIndex = -1;

    public virtual void Start()
    {
        ResetStates();
    }

    public virtual void ResetStates()
    {
        MeshRenderer mr = GetComponent<MeshRenderer>();
        // By default the second-to-last material is used; with fewer than two materials, or no
        // _TintColor, the component removes itself.
        if (mr && materialIndex == -1) materialIndex = mr.materials.Length - 2;
        if (mr && materialIndex >= 0 && mr.materials.Length > materialIndex) material = mr.materials[materialIndex];
        if (!material) Destroy(this);
        else if (!material.HasProperty("_TintColor")) Destroy(this);
        else {
            originalColor = material.GetColor("_TintColor");
            td = GetComponent<TakeDamage>();
            // TakeDamage is looked for on this object, then the parent, then the grandparent;
            // without one the pulse still runs.
            if (td == null && transform.parent != null) td = transform.parent.GetComponent<TakeDamage>();
            if (td == null && transform.parent != null && transform.parent.parent != null)
                td = transform.parent.parent.GetComponent<TakeDamage>();
        }
    }

    public virtual void Update()
    {
        if (!material) return;
        if (!material.HasProperty("_TintColor")) Destroy(this);
        else {
            if (td) td.AnimateShields();
            Color fadeToColor;
            if (td && td.IsUnitDisabled()) fadeToColor = Color.black;
            else if (Time.time % fadeSpeed < fadeSpeed * 0.5f) fadeToColor = originalColor;
            else fadeToColor = Color.black;
            material.SetColor("_TintColor", Color.Lerp(material.GetColor("_TintColor"), fadeToColor, Time.deltaTime));
        }
    }

    public virtual void Main()
    {
    }
}
