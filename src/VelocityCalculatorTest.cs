/*
 * Holds bullet force and mass settings and, on Awake, takes the player transform as its source.
 */
using UnityEngine;
using Vectrosity;

[System.Serializable]
public class VelocityCalculatorTest : MonoBehaviour
{
    private Transform source;
    private Transform target;

    public float bulletForce;
    public float bulletMass;

    public void Awake()
    {
        source = Zigfrak.player;
    }
}
