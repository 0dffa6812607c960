using UnityEngine;
using System;

// Distinct because the shockwave is double-expanding
[Serializable]
public class Shockwave : MonoBehaviour
{
    public float ttl = 10f;
    public float speed = 1.0f;
    public float fadeSpeed = 5.0f;
    // The time at which we will self-destruct
    private float destroyTimer;
    private Color wantColor;

    // When true, just deactivate instead of doing Destroy(), for recycling
    public bool justDeactivate;

    #region State Flags
    private Vector3 originalScale;
    private Color originalColor;
    #endregion

    private Transform _transform;

    public void Awake()
    {
        _transform = transform;
    }

    public void Start()
    {
        destroyTimer = Time.time + ttl;

        // The tint eases toward transparent black. With fadeSpeed 5 at 60 fps, each frame closes
        // about 8% of the remaining gap.
        wantColor = Color.black;
        wantColor.a = 0;

        // Scale and tint are captured once in Start. A deactivated object is not started again, so
        // ResetStates restores from these values.
        originalScale = _transform.localScale;
        // Reading .material gives this renderer its own material instance, so tint changes do not
        // reach other objects using the same material.
        if (GetComponent<Renderer>() && GetComponent<Renderer>().material.HasProperty("_TintColor"))
            originalColor = GetComponent<Renderer>().material.GetColor("_TintColor");
    }

    public void ResetStates()
    {
        destroyTimer = Time.time + ttl;
        _transform.localScale = originalScale;
        // Assume this isn't going to toggle mid-execution
        if (GetComponent<Renderer>() && GetComponent<Renderer>().material.HasProperty("_TintColor"))
        {
            // Restore the original color
            GetComponent<Renderer>().material.SetColor("_TintColor", originalColor);
        }
    }

    public void Update()
    {
        // Assume this isn't going to toggle mid-execution
        // Fade it out
        if (GetComponent<Renderer>() && GetComponent<Renderer>().material.HasProperty("_TintColor"))
            GetComponent<Renderer>().material.SetColor("_TintColor", Color.Lerp(GetComponent<Renderer>().material.GetColor("_TintColor"), wantColor, Time.deltaTime * fadeSpeed));

        if (Time.time > destroyTimer)
        {
            // A deactivated shockwave needs ResetStates before reuse, or its old timer expires it
            // at once.
            if (justDeactivate)
                gameObject.SetActive(false);
            else
                Destroy(gameObject);
        }
        else
        {
            // Since the parent has been scaled, we have to compensate so we appear visually uniform.
            float xScale = _transform.localScale.x + speed * Time.deltaTime * 25;
            // y grows at one fifth the rate of x and z. At speed 1, one second adds 25 to x and z
            // but only 5 to y.
            Vector3 newScale = _transform.localScale;
            newScale.x = xScale;
            _transform.localScale = newScale;
            float yScale = _transform.localScale.y + speed * Time.deltaTime * 5;
            newScale = _transform.localScale;
            newScale.y = yScale;
            _transform.localScale = newScale;
            float zScale = _transform.localScale.z + speed * Time.deltaTime * 25;
            newScale = _transform.localScale;
            newScale.z = zScale;
            _transform.localScale = newScale;
        }
    }
}
